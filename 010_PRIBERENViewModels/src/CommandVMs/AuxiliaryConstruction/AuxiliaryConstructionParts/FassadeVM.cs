/*
 * Models a facade as an auxiliary construction part: a picked base line, its orientation, an eaves
 * height and a gradient that shifts the wall top sideways. The commands fill these values
 * interactively through GetDistance, GetAngle and GetBaseLine, and each setter raises a change
 * notification only when the value differs. GetGeometry turns the current values into a wire frame
 * of base segments, offset top segments and rising edges. CalculateMaxHeight reports the eaves
 * height, and NotifyPropertyChanged invalidates it whenever EavesHeight changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using DalreLor;
using Main = DalreLor.Main;

using PRIBEREN.ViewModels.Core;


namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
    public class FassadeVM : AuxiliaryConstrPartVM
    {
        // Felder
        VertexArray _BaseLine;

        /// <summary>
        /// Undefined until a base line is picked or the property is set; GetGeometry returns an
        /// empty array while it stays Undefined.
        /// </summary>
        Orientation _Orientation = Orientation.Undefined;
        /// <summary>
        /// Defaults to 10 degrees, held as Radians; GetGeometry passes Value to Math.Tan, which
        /// expects radians.
        /// </summary>
        DalreLor.Radians _Gradient = new Degrees(10.0);

        // Commands
        ICommand _CmdGetDistance;
        ICommand _CmdGetAngle;
        ICommand _CmdGetBaseLine;

        // Gridkonstanten
        static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>()
        {
            typeof(FassadeVM).GetProperty("EavesHeight"),
            typeof(FassadeVM).GetProperty("Gradient"),
            typeof(FassadeVM).GetProperty("Orientation"),
        };

        /// <summary>
        /// Prompt that CmdGetAngle passes to GetAngle, looked up once when the instance is created.
        /// </summary>
        string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

        // Konstruktor
        public FassadeVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_Fassade_001", "Fassade"], owner)
        { }
        /// <summary>
        /// Reflection list of EavesHeight, Gradient and Orientation, shared by all instances;
        /// Type.GetProperty returns null for a name that no longer matches, so renaming one of
        /// these properties means updating its string too.
        /// </summary>
        public override IReadOnlyList<PropertyInfo> GenProperties { get { return _GenProperties; } }

        public VertexArray BaseLine
        {
            get { return _BaseLine; }
            set
            {
                if (_BaseLine != value)
                {
                    _BaseLine = value;
                    NotifyPropertyChanged("BaseLine");
                }
            }
        }

        public Orientation Orientation
        {
            get { return _Orientation; }
            set
            {
                if (_Orientation != value)
                {
                    _Orientation = value;
                    NotifyPropertyChanged("Orientation");
                }
            }
        }

        public DalreLor.Radians Gradient
        {
            get { return _Gradient; }
            set
            {
                if (_Gradient != value)
                {
                    _Gradient = value; 
                    NotifyPropertyChanged("Gradient");
                }
            }
        }

        /// <summary>
        /// Forwards every notification to the base first, then invalidates the maximum height for
        /// EavesHeight, the only input of CalculateMaxHeight here; a new input to that calculation
        /// must be added to this check.
        /// </summary>
        public override void NotifyPropertyChanged(string PropName)
        {
            base.NotifyPropertyChanged(PropName);

            if (PropName == "EavesHeight")
            {
                InvalidateMaxHeight();
            }
        }

        public ICommand CmdGetDistance
        {
            get
            {
                // Created on first access and reused afterwards, so every binding gets the same
                // command instance.
                if (_CmdGetDistance == null)
                {
                    _CmdGetDistance = new RelayCommand(o =>
                    {
                        double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyEavesHeight", "Traufhöhe angeben"]);
                        // A negative result from GetDistance leaves EavesHeight unchanged.
                        if (dist >= 0) EavesHeight = dist;
                    });
                }
                return _CmdGetDistance;
            }
        }
        public ICommand CmdGetAngle
        {
            get
            {
                if (_CmdGetAngle == null)
                {
                    _CmdGetAngle = new RelayCommand(o =>
                    {
                        // Any exception from GetAngle or the setter is logged, and Gradient keeps
                        // its old value.
                        try
                        {
                            Gradient = GetAngle(_GetAngleMessage);
                        }
                        catch (Exception ex) { DalreLor.ExceptionLogger.logException(ex); }
                    });
                }
                return _CmdGetAngle;
            }
        }
        public ICommand CmdGetBaseLine
        {
            get
            {
                if (_CmdGetBaseLine == null)
                {
                    _CmdGetBaseLine = new RelayCommand(o =>
                    {
                        var result = GetBaseLine();
                        // A null result leaves both values untouched; BaseLine is assigned before
                        // Orientation, and each raises its own notification.
                        if (result != null)
                        {
                            BaseLine = result.Item1;
                            Orientation = result.Item2;
                        }
                    });
                }
                return _CmdGetBaseLine;
            }
        }

        protected override double CalculateMaxHeight()
        {
            return EavesHeight;
        }

        public override VertexArray GetGeometry()
        {
            var uppVertices = new VertexArray();
            // Without a base line that has segments and a known orientation there is nothing to
            // build, so the empty array is returned.
            if (BaseLine == null || Orientation == Orientation.Undefined || BaseLine.len() <= 0) return uppVertices;

            Vector3d up = new Vector3d(0.0, 0.0, EavesHeight);

            bool closed = BaseLine.isClosed();

            List<Vertex> rootLineArray = new List<Vertex>();
            for (int i = 0; i < BaseLine.len();i++)
            {
                var vtx = BaseLine.getVertex(i);
                // Each base segment gets an offset: the segment direction combined with up,
                // flipped for counter-clockwise orientation, normalized and scaled to
                // EavesHeight·tan(Gradient). Example: EavesHeight 3000 and 10° give 3000·0.1763 ≈
                // 529, so the top segment is the base segment moved by up plus a 529-long offset.
                Vector3d vec = vtx.p2.subtract(vtx.p1).multiply(up);
                if (Orientation == Orientation.CCW) vec = vec.scale(-1.0);
                vec = vec.normalize();
                double scale = EavesHeight * Math.Tan(Gradient.Value);
                vec = vec.scale(scale);
                Vector3d vt = up.sum(vec);
                rootLineArray.Add(vtx.move(vt));
            }

            for (int i = 0; i < rootLineArray.Count; i++)
            {
                // An open line has no joint after its last segment, so the wrap-around to the
                // first segment is skipped.
                if (!closed && rootLineArray.Count - 1 == i) break;

                Vertex vtx1 = rootLineArray[i];
                Vertex vtx2 = rootLineArray[(i + 1) % rootLineArray.Count];

                // Segments that already meet only share their point; otherwise both ends move to
                // the intersection of the two offset segments, so neighbouring top segments meet
                // at the corners.
                if (vtx1.p2.Equals(vtx2.p1))
                {
                    vtx2.p1 = vtx1.p2;
                    continue;
                }

                Point3d p = new Point3d();
                Main.inters(vtx1.p1, vtx1.p2, vtx2.p1, vtx2.p2, false, ref p);
                vtx1.p2 = p;
                vtx2.p1 = p;
            }

            // One rising edge runs from each base segment's start to its top start; an open line
            // needs one more edge at its last end point.
            for (int i = 0; i < BaseLine.len(); i++)
            {
                Point3d pn1 = BaseLine.getVertex(i).p1;
                Point3d pu1 = rootLineArray[i].p1;
                uppVertices.append(new Vertex(pn1, pu1));
            }

            if (!closed)
            {
                int last = BaseLine.len() - 1;
                Point3d pn1 = BaseLine.getVertex(last).p2;
                Point3d pu1 = rootLineArray[last].p2;
                uppVertices.append(new Vertex(pn1, pu1));
            }

            // The result is ordered as rising edges, then base segments, then top segments.
            uppVertices.append(BaseLine);
            foreach (Vertex vtx in rootLineArray)
            {
                uppVertices.append(vtx);
            }

            return uppVertices;
        }
    }
}
