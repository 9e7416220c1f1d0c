/*
 * Models a barrel roof over a Length by Width rectangle at the origin, with Length along X and
 * Width along Y; its cross-section is a half circle of radius Width/2 standing on the eaves.
 * GetGeometry approximates each quarter of that arc with Division steps and draws a line along X
 * at every step, plus the base, posts and gable base lines. The maximum height is the eaves height
 * plus the radius, so only EavesHeight and Width invalidate it. CmdGetDistance fills Length, Width
 * or EavesHeight depending on its string parameter.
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
    public class TonnendachVM : AuxiliaryConstrPartVM
    {
        // Gridkonstanten
        static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>()
        {
            typeof(TonnendachVM).GetProperty("EavesHeight"),
            typeof(TonnendachVM).GetProperty("Length"),
            typeof(TonnendachVM).GetProperty("Width"),
            typeof(TonnendachVM).GetProperty("Division"),
        };

        public enum ActiveParamType { None, Length, Width }

        // Parameterfelder
        ActiveParamType _ActiveParam;
        double _Length = 4000.0;
        double _Width = 3000.0;
        int _Division = 2;

        // Commands
        ICommand _CmdGetDistance;

        // Konstruktor
        public TonnendachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_Tonnendach_001", "Tonnendach"], owner)
        {
        }
        /// <summary>
        /// Names must match the properties exactly, because Type.GetProperty returns null
        /// otherwise.
        /// </summary>
        public override IReadOnlyList<PropertyInfo> GenProperties { get { return _GenProperties; } }

        public ActiveParamType ActiveParam
        {
            get { return _ActiveParam; }
            set
            {
                if (_ActiveParam != value)
                {
                    _ActiveParam = value;
                    NotifyPropertyChanged("ActiveParam");
                }
            }
        }
        public double Length
        {
            get { return _Length; }
            set
            {
                if (_Length != value)
                {
                    _Length = value;
                    NotifyPropertyChanged("Length");
                }
            }
        }
        public double Width
        {
            get { return _Width; }
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }
        public int Division
        {
            get { return _Division; }
            set
            {
                if (_Division != value)
                {
                    _Division = value;
                    NotifyPropertyChanged("Division");
                }
            }
        }

        public ICommand CmdGetDistance
        {
            get
            {
                if (_CmdGetDistance == null)
                {
                    _CmdGetDistance = new RelayCommand(o =>
                    {
                        // The string parameter selects the property; other names do nothing, and a
                        // negative distance keeps the old value.
                        if ((string)o == "Length")
                        {
                            double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyLength", "Länge angeben"]);
                            if (dist >= 0) Length = dist;
                        }
                        else if ((string)o == "Width")
                        {
                            double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyWidth", "Breite angeben"]);
                            if (dist >= 0) Width = dist;
                        }
                        else if ((string)o == "EavesHeight")
                        {
                            double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyEavesHeight", "Traufhöhe angeben"]);
                            if (dist >= 0) EavesHeight = dist;
                        }
                    });
                }
                return _CmdGetDistance;
            }
        }

        public override void NotifyPropertyChanged(string PropName)
        {
            base.NotifyPropertyChanged(PropName);

            // Length and Division do not change CalculateMaxHeight, so they do not invalidate it.
            if (PropName == "EavesHeight" || PropName == "Width")
            {
                InvalidateMaxHeight();
            }
        }
        protected override double CalculateMaxHeight()
        {
            // Crown height: Width 3000 over eaves 2500 gives 2500 + 1500 = 4000.
            return EavesHeight + 0.5 * Width;
        }

        public override VertexArray GetGeometry()
        {
            string matLayer = "0";
            // Falls back to layer "0" when Main.matLayer reports failure.
            if (!Main.matLayer("SYSTEM", "HILFS", ref matLayer))
            {
                matLayer = "0";
            }

            Color c = new Color();
            Main.layerColor(ref c, matLayer);

            // _Gdx is cleared on every call before the geometry is built.
            _Gdx.clear();

            // Dachgeometrie
            Point3d voll = new Point3d(0, 0, 0);
            double halfWidth = 0.5 * Width;

            // Angle step per segment of a quarter arc; Division 2 gives π/4. For Division 0 or
            // less the loop below does not run.
            double dAngle = (0.5 * Math.PI) / Division;

            // voll to voll4 are the base corners and voll5 to voll8 the same corners at eaves
            // height; p1 to p4 walk up the arc from those eaves corners.
            Point3d voll2 = voll.move(new Vector3d(Length, 0, 0));
            Point3d voll3 = voll.move(new Vector3d(0, Width, 0));
            Point3d voll4 = voll.move(new Vector3d(Length, Width, 0));

            Point3d voll5 = voll.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d voll6 = voll2.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d voll7 = voll4.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d voll8 = voll3.move(new Vector3d(0, 0, (EavesHeight)));

            Point3d p1 = voll5;
            Point3d p2 = voll6;
            Point3d p3 = voll7;
            Point3d p4 = voll8;

            double xa = dAngle;

            var result = new VertexArray();

            // Base lines along X and the four corner posts, drawn only for a positive eaves
            // height.
            if (EavesHeight > 0)
            {
                result.append(new Vertex(voll, voll2));
                result.append(new Vertex(voll4, voll3));
                result.append(new Vertex(voll, voll5));
                result.append(new Vertex(voll2, voll6));
                result.append(new Vertex(voll4, voll7));
                result.append(new Vertex(voll3, voll8));
            }

            for (int i = 0; i < Division; i++)
            {
                // A point on the circle of radius halfWidth centred at mid-width on the eaves.
                // Example: halfWidth 1500 and xa = π/4 give height ≈ 1061 and inset ≈ 439; at xa =
                // π/2 both are 1500, so the two sides meet at the crown.
                double heightOffset = halfWidth * (Math.Sin(xa));
                double widthOffset = halfWidth - (halfWidth * (Math.Cos(xa)));

                Point3d op1 = voll5.move(new Vector3d(0, widthOffset, heightOffset));
                Point3d op2 = voll6.move(new Vector3d(0, widthOffset, heightOffset));
                // The far side mirrors the near side, so its Y offset is negated.
                Point3d op3 = voll7.move(new Vector3d(0, -widthOffset, heightOffset));
                Point3d op4 = voll8.move(new Vector3d(0, -widthOffset, heightOffset));

                // Arc steps at both gable ends on both sides, plus the lines along X at the
                // current level; in the first pass those are the eaves lines.
                result.append(new Vertex(p1, op1));
                result.append(new Vertex(p2, op2));
                result.append(new Vertex(p3, op3));
                result.append(new Vertex(p4, op4));
                result.append(new Vertex(p1, p2));
                result.append(new Vertex(p3, p4));

                p1 = op1;
                p2 = op2;
                p3 = op3;
                p4 = op4;

                xa = xa + dAngle;
            }
            // Base lines across both gable ends, then the crown line, since after a full loop p1
            // and p2 lie at the top of the arc.
            result.append(new Vertex(voll2, voll4));
            result.append(new Vertex(voll3, voll));
            result.append(new Vertex(p1, p2));

            return result;
        }
    }
}
