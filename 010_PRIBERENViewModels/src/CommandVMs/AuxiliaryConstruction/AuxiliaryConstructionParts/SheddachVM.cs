/*
 * Models a shed or saw-tooth roof over a Length by Width rectangle at the origin, with Length
 * along X and Width along Y split into Division equal teeth. Each tooth rises at Gradient1 from
 * one valley and falls at Gradient2 to the next. The apex is found by intersecting the two slope
 * lines, and CalculateMaxHeight and GetGeometry do this the same way. The commands fill Length,
 * Width, EavesHeight and both gradients interactively, choosing the target from a string command
 * parameter. Setters raise notifications only on change, and NotifyPropertyChanged invalidates the
 * maximum height for each value that enters the apex calculation.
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
    public class SheddachVM : AuxiliaryConstrPartVM
    {
        public enum ActiveParamType { None, Length, Width, Gradient1, Gradient2 }
        // Gridkonstanten
        static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>()
        {
            typeof(SheddachVM).GetProperty("EavesHeight"),
            typeof(SheddachVM).GetProperty("Length"),
            typeof(SheddachVM).GetProperty("Width"),
            typeof(SheddachVM).GetProperty("Gradient1"),
            typeof(SheddachVM).GetProperty("Gradient2"),
            typeof(SheddachVM).GetProperty("Division"),
        };

        // Parameterfelder
        double _Length = 4000.0;
        double _Width = 3000.0;
        Radians _Gradient1 = new Degrees(10.0);
        Radians _Gradient2 = new Degrees(20.0);
        /// <summary>
        /// Number of teeth; Width / Division gives the width of one tooth.
        /// </summary>
        int _Division = 2;

        // Variablen
        string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

        // Commands
        ICommand _CmdGetDistance;
        ICommand _CmdGetAngle;

        // Konstruktor
        public SheddachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_Sheddach_001", "Shed- oder Sägedach"], owner)
        {
        }
        /// <summary>
        /// Properties are listed by name for reflection; Type.GetProperty yields null for a name
        /// that no longer matches, so these strings must follow any rename.
        /// </summary>
        public override IReadOnlyList<PropertyInfo> GenProperties { get { return _GenProperties; } }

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
                // Width and both gradients go through the base CanSetValue check, whereas Length
                // and Division use plain inequality.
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
                        // The command parameter is cast to string, so it must be a string or null;
                        // a name not listed here does nothing.
                        if ((string)o == "Length")
                        {
                            double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyLength", "Länge angeben"]);
                            // A negative distance leaves the property unchanged.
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
                        // keeps its previous value.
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
                        catch (Exception ex) { DalreLor.ExceptionLogger.logException(ex); }
                    });
                }
                return _CmdGetAngle;
            }
        }

        public override void NotifyPropertyChanged(string PropName)
        {
            base.NotifyPropertyChanged(PropName);

            // These are exactly the inputs of CalculateMaxHeight; Length does not affect the
            // height, so it is left out.
            if (PropName == "Gradient1" || PropName == "Gradient2" || PropName == "Division" ||
                PropName == "Width" || PropName == "EavesHeight")
            {
                InvalidateMaxHeight();
            }
        }
        protected override double CalculateMaxHeight()
        {
            // Width of one tooth: Width 3000 with Division 2 gives 1500.
            double singleWidth = Width / Division;

            // Shedhöhe
            Point3d k1 = new Point3d();
            // k1 is where the line rising from the origin at Gradient1 meets the line from
            // (singleWidth, 0) at π − Gradient2, which is the apex in the tooth's own XY plane.
            // Example: 1500, 10° and 20° give x·0.1763 = (1500 − x)·0.3640, so x ≈ 1010 and y ≈
            // 178.
            Main.inters(Point3d.kOrigin,
                        Main.polar(Point3d.kOrigin, Gradient1.Value, 1.0),
                        new Point3d(singleWidth, 0, 0),
                        Main.polar(new Point3d(singleWidth, 0, 0), Math.PI - Gradient2.Value, 1.0),
                        false,
                        ref k1);
            // The apex y is the tooth height above the eaves, so the example gives EavesHeight +
            // 178.
            double gradientHeight = k1.y;

            return EavesHeight + gradientHeight;
        }

        public override VertexArray GetGeometry()
        {
            VertexArray result = new VertexArray();

            double gradient1 = Gradient1.Value;
            double gradient2 = Gradient2.Value;
            int division = Division;

            // stets am Ursprung
            // Länge in X, Breite in Y
            Point3d startP = new Point3d(0, 0, (0)); // EavesHeight als Offset entfällt
            // endP only fixes the X direction here; it is replaced below by the point at Length
            // along that direction.
            Point3d endP = new Point3d(1, 0, (0));
            Point3d widthDir = new Point3d(0, 1, (0));

            // Shedhöhe
            double singleWidth = Width / division;
            Point3d k1 = new Point3d();
            Main.inters(Point3d.kOrigin,
                        Main.polar(Point3d.kOrigin, gradient1, 1.0),
                        new Point3d(singleWidth, 0, 0),
                        Main.polar(new Point3d(singleWidth, 0, 0), Math.PI - gradient2, 1.0),
                        false,
                        ref k1);
            double gradientHeight = k1.y;
            // widthSingle is the apex offset across the tooth (about 1010 in the example), not the
            // tooth width.
            double widthSingle = k1.x;

             // Rotationswinkel
            double rotAngle = Main.angle(startP, endP) + Math.PI / 2.0;
            // Länge und Breite bestimmen
            endP = Main.polar(startP, Main.angle(startP, endP), Length);
            // ortho is (0, Width, 0) and widthDir becomes the far corner (Length, Width, 0); with
            // endP at (Length, 0, 0) they close the base rectangle.
            Point3d ortho = Main.polar(startP, rotAngle, Width);
            widthDir = Main.polar(endP, rotAngle, Width);


            // p1 and p2 are the eaves points at both ends of the first valley line.
            Point3d p1 = startP.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d p2 = endP.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d p3 = widthDir.move(new Vector3d(0, 0, (EavesHeight)));
            Point3d p4 = ortho.move(new Vector3d(0, 0, (EavesHeight)));

            // The base rectangle and corner posts are drawn only for a positive eaves height; at
            // zero the posts would have no length.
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

            // Each pass draws one tooth between valley p1–p2 and the next valley op1–op2: the
            // gentle slope up to the apex line oop1–oop2 and the steep slope down, at both ends.
            // In the example the valleys lie at y 0, 1500 and 3000, and the apexes at y ≈ 1010 and
            // ≈ 2510.
            for (int i = 0; i < division; i++)
            {
                Point3d op1 = Main.polar(p1, rotAngle, (double)singleWidth);

                Point3d oop1 = Main.polar(p1, rotAngle, (double)widthSingle).
                    move(new Vector3d(0, 0,(gradientHeight)));

                Point3d op2 = Main.polar(p2, rotAngle, (double)singleWidth);
                Point3d oop2 = Main.polar(p2, rotAngle, (double)widthSingle).
                    move(new Vector3d(0, 0, (gradientHeight)));

                result.append(new Vertex(p1, oop1));
                result.append(new Vertex(oop1, op1));
                result.append(new Vertex(p2, oop2));
                result.append(new Vertex(oop2, op2));

                // Only the first valley is added here; each later one was already added as op1–op2
                // in the previous pass.
                if (i == 0)
                {
                    result.append(new Vertex(p1, p2));
                }
                result.append(new Vertex(oop1, oop2));
                result.append(new Vertex(op1, op2));

                // Finalisierung
                p1 = op1;
                p2 = op2;
            }
            return result;
        }
    }
}
