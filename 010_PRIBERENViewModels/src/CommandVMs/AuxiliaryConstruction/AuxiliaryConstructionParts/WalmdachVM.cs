/*
 * Models a hip roof over a Length by Width rectangle at the origin, with Length along X and Width
 * along Y. The long sides rise at Gradient1 to a ridge at mid-width, and CalculateMaxHeight
 * derives its height from Width and Gradient1. The hipped ends rise at Gradient2, which fixes how
 * far the ridge ends stay in from the gables. The commands fill the dimensions and gradients
 * interactively from a string parameter, and GetGeometry places the ridge at MaxHeight.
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
    public class WalmdachVM : AuxiliaryConstrPartVM
    {
        // Gridkonstanten
        static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>()
        {
            typeof(WalmdachVM).GetProperty("EavesHeight"),
            typeof(WalmdachVM).GetProperty("Length"),
            typeof(WalmdachVM).GetProperty("Width"),
            typeof(WalmdachVM).GetProperty("Gradient1"),
            typeof(WalmdachVM).GetProperty("Gradient2"),
        };

        public enum ActiveParamType { None, Length, Width, Gradient1, Gradient2 }
        // Parameterfelder
        ActiveParamType _ActiveParam;
        double _Length = 4000.0;
        double _Width = 3000.0;
        Radians _Gradient1 = new Degrees(10.0);
        Radians _Gradient2 = new Degrees(20.0);

        // Variablen
        string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

        // Commands
        ICommand _CmdGetDistance;
        ICommand _CmdGetAngle;

        // Konstruktor
        public WalmdachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_Walmdach_001", "Walmdach"], owner)
        {
        }
        /// <summary>
        /// Names must match the properties exactly, since Type.GetProperty returns null for an
        /// unknown name.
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
                // Width and both gradients go through the base CanSetValue check; Length uses
                // plain inequality.
                if (CanSetValue(_Width, value))
                {
                    _Width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }
        public Radians Gradient1
        {
            get { return _Gradient1; }
            set
            {
                if (CanSetValue(_Gradient1, value))
                {
                    _Gradient1 = value;
                    NotifyPropertyChanged("Gradient1");
                }
            }
        }
        public Radians Gradient2
        {
            get { return _Gradient2; }
            set
            {
                if (CanSetValue(_Gradient2, value))
                {
                    _Gradient2 = value;
                    NotifyPropertyChanged("Gradient2");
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
                        // The string parameter names the property; unknown names do nothing, and a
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
        public ICommand CmdGetAngle
        {
            get
            {
                if (_CmdGetAngle == null)
                {
                    _CmdGetAngle = new RelayCommand(o =>
                    {
                        // Exceptions from GetAngle or the setters are logged, and the gradient
                        // keeps its old value.
                        try
                        {
                            if ((string)o == "Gradient1")
                            {
                                Gradient1 = GetAngle(_GetAngleMessage);
                            }
                            else if ((string)o == "Gradient2")
                            {
                                Gradient2 = GetAngle(_GetAngleMessage);
                            }
                        }
                        catch (Exception ex) { ExceptionLogger.logException(ex); }
                    });
                }
                return _CmdGetAngle;
            }
        }

        public override void NotifyPropertyChanged(string PropName)
        {
            base.NotifyPropertyChanged(PropName);

            // Gradient2 affects only the ridge length, not its height, so it does not invalidate
            // the maximum height.
            if (PropName == "EavesHeight" || PropName == "Width" || PropName == "Gradient1")
            {
                InvalidateMaxHeight();
            }
        }
        protected override double CalculateMaxHeight()
        {
            // Ridge height is half the width times tan(Gradient1) over the eaves; Width 3000 and
            // 10° give 1500·0.1763 ≈ 264.5, so the result is EavesHeight + 264.5.
            return 0.5 * Width * Math.Tan(Gradient1.Value) + EavesHeight;
        }

        public override VertexArray GetGeometry()
        {
            VertexArray result = new VertexArray();

            // Gradient2 sets the hip slope: the ridge rise (MaxHeight − EavesHeight) divided by
            // tan(Gradient2) is the horizontal inset of each ridge end from its gable. Example:
            // 264.5 / tan 20° ≈ 727, so with Length 4000 the ridge runs from x ≈ 727 to x ≈ 3273
            // at y = 1500.
            double gradient2 = Gradient2.Value;

            // stets am Ursprung
            // Länge in X, Breite in Y
            Point3d startP = new Point3d(0, 0, 0);

            // Höhen für untere Ansicht
            double zeltHeight = (MaxHeight - EavesHeight) / Math.Tan(gradient2);

            // Base corners: endP and ortho end the X and Y edges, and widthDir lies opposite the
            // origin.
            Point3d endP = startP.move(new Vector3d(Length, 0, 0));
            Point3d ortho = startP.move(new Vector3d(0, Width, 0));
            Point3d widthDir = startP.move(new Vector3d(Length, Width, 0));

            // Eaves corners p1 to p4 run around the rectangle; p5 and p6 are the ridge ends.
            Point3d p1 = startP.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d p2 = endP.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d p3 = widthDir.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d p4 = ortho.move(new Vector3d(0, 0, (EavesHeight)));

            Point3d p5 = startP.move(new Vector3d(zeltHeight, Width * 0.5, (MaxHeight)));
            Point3d p6 = endP.move(new Vector3d(-zeltHeight, Width * 0.5, (MaxHeight)));

            // The base rectangle and posts are drawn only for a positive eaves height.
            if (EavesHeight > 0)
            {
                result.append(new Vertex(startP, endP));
                result.append(new Vertex(endP, widthDir));
                result.append(new Vertex(widthDir, ortho));
                result.append(new Vertex(ortho, startP));

                result.append(new Vertex(startP, p1));
                result.append(new Vertex(endP, p2));
                result.append(new Vertex(widthDir, p3));
                result.append(new Vertex(ortho, p4));
            }
            // Four eaves lines plus the four hips from the corners up to the ridge ends.
            result.append(new Vertex(p1, p2));
            result.append(new Vertex(p2, p6));
            result.append(new Vertex(p6, p3));
            result.append(new Vertex(p2, p3));
            result.append(new Vertex(p3, p4));
            result.append(new Vertex(p4, p5));
            result.append(new Vertex(p5, p1));
            result.append(new Vertex(p4, p1));
            // When both ridge ends coincide the ridge has zero length and is left out, which
            // leaves a pyramid.
            if (p6.distanceTo(p5) != 0)
            {
                result.append(new Vertex(p6, p5));
            }
            // If the insets exceed half the length, the ridge ends cross: Length 1000 with the
            // values above gives p5.x ≈ 727 and p6.x ≈ 273. A message is shown on each such call,
            // but the geometry is still returned.
            if (p6.x < p5.x)
            {
                MessageBox.Show(Text.DB["PLT_AuxiliaryConstruction_GradientLow", "Neigung zu flach"]);
            }
            return result;
        }

        public void ZeltdachGeom()
        {
        }
    }
}
