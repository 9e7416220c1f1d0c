/*
 * Holds hatch fill settings (pattern, angle, scale, cross flag) and converts them to and from
 * DalreLor.HatchProp, with a default state of an empty pattern, scale 1.0, angle 0 and no cross.
 */
namespace PRIBEREN.ViewModels.GdxFolder;

public class HatchPropGdx
{
    public string pattern;
    public double angle;
    public double scale;
    public bool cross;

    public HatchPropGdx()
    {
        reset();
    }
    
    public HatchPropGdx(string _pattern, double _angle, double _scale, bool _cross)
    {
        pattern = _pattern;
        // A scale of zero or below becomes 1.0, so -2 gives 1.0; the copy constructor does not
        // apply this check.
        scale = _scale > 0 ? _scale : 1.0;
        angle = _angle;
        cross = _cross;
    }
    
    public HatchPropGdx(HatchPropGdx hatch)
    {
        pattern = hatch.pattern;
        scale = hatch.scale;
        angle = hatch.angle;
        cross = hatch.cross;
    }

    public void reset()
    {
        pattern = "";
        scale = 1.0;
        angle = 0;
        cross = false;
    }

    public DalreLor.HatchProp ToInterface()
    {
        return new DalreLor.HatchProp(pattern, angle, scale, cross);
    }

    public void FromInterface(DalreLor.HatchProp hp)
    {
        // All four fields are passed by ref so that hp's get can write into them.
        hp.get(ref pattern, ref angle, ref scale, ref cross);
    }
}
