using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    public class LogiElementImportVM : CommandVM
    {
        //Position definition coming from LogiKal
        protected IReadOnlyCollection<Matrix3D> SelectedElements { get; set; } = new List<Matrix3D>();

        /// <summary>
        /// Normalised on set to at most Radian.RPi2.
        /// </summary>
        Radian _Rotation = new Radian(0.0);
        public LogiElementImportVM(IElement element, int count, IFacadeRef facade)
        {
            Element = element;
            ElementCount = count;
            Facade = facade;
        }

        //Metric data coming from LogiKal
        protected int ElementCount { get; set; }
        protected int AppliedElementCount { get; set; }
        /// <summary>
        /// Counts both pending and already applied placements against the element count.
        /// </summary>
        protected bool IsMaximumElementCount
        {
            get
            {
                return (SelectedElements.Count + AppliedElementCount) >= ElementCount;
            }
        }

        //Entity used for selection and creation of elements to be sent
        protected IElement Element { get; set; }
        protected IFacadeRef Facade { get; }

        public Radian Rotation
        {
            get { return _Rotation; }
            set
            {
                if (_Rotation != value)
                {
                    // Only a single RPi2 is subtracted, so a value above twice RPi2 still ends up
                    // above RPi2. Negative values are stored unchanged.
                    if (value > Radian.RPi2)
                    {
                        _Rotation = value - Radian.RPi2;
                    } else
                    {
                        _Rotation = value;
                    }
                }
            }
        }

        protected Matrix3D CreateTransformation(Matrix3D positionTransformation)
        {
            if(positionTransformation == null)
            {
                throw new ArgumentNullException(nameof(positionTransformation));
            }

            //Get the 1st and only profile of the Element

            IBar bar = Element.Bars.FirstOrDefault();
            
            if (bar == null)
            {
                // With no bar there is no local frame to map out of, so the placement is used as
                // given, without rotation.
                return positionTransformation.Copy();
            }

            //Get the directions of the coordinate system established in the profile
            UnitVector3D localX = bar.Route.Direction;
            UnitVector3D localZ = bar.Route.Normal;
            // Z cross X gives the right-handed Y axis of the profile frame.
            UnitVector3D localY = localZ.VectorProduct(localX);

            Matrix3D localCoordinateSystem = new Matrix3D(bar.Route.Start, localX.AsVector(), localY.AsVector(), localZ.AsVector());
            Matrix3D rotation = Matrix3D.CreateRotation(Rotation.Value, bar.Route.Start, bar.Route.Normal.AsVector());
            // The profile's local frame is undone first and the rotation about the route normal at
            // its start is applied, followed by the placement; the exact order follows the
            // library's multiplication convention.
            Matrix3D transformation = positionTransformation * localCoordinateSystem.Inverted() * rotation;

            return transformation;
        }


        /// <summary>
        /// The parts of the element's bars that the LogiKal library lacks join it, which is saved:
        /// the item-number manager reads their numbers there, as those of a profile imported for a
        /// bar (BarDefinitionSelectorVM). The import matches the library's parts first.
        /// </summary>
        public static void AddPartsToLibrary(BarDefLibrary logiKalLibrary, IElement element)
        {
            foreach (var part in element.Bars.SelectMany(BarHelper.Segments).Select(segment => segment.Definition))
            {
                if (logiKalLibrary.FindPart(part.Id) == null)
                    logiKalLibrary.Add(part);
            }
            logiKalLibrary.Save("");
        }

        protected override bool CanApply(out string errorMessage)
        {
            if (SelectedElements == null || !SelectedElements.Any())
            {
                errorMessage = Text.DB["PLT_FastenersMain_002", "Keine Position selektiert"];
                return false;
            }

            return base.CanApply(out errorMessage);
        }
        
        protected override bool OnApply()
        {
            //Create sequentially the Elements on the facade being worked.
            Facade.BeginUpdate();
            // All additions fall between BeginUpdate and EndUpdate, so the facade handles them as
            // one batch.
            foreach(Matrix3D position in SelectedElements)
            {
                if(position==null)
                {
                    continue;
                }
                Facade.Source.AddElement(Element, CreateTransformation(position));

            }
            Facade.EndUpdate(null);
            // Null positions that were skipped are still counted toward the applied total.
            AppliedElementCount += SelectedElements.Count;

            return true;

        }
    }
}
