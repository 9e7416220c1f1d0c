/*
 * Holds an Inventor work plane for the cut-plane and split tools. It converts the plane to model
 * geometry and clears the plane's attribute set on release. FindPlanes lazily yields those work
 * planes of a platform object's native definition that pass a predicate.
 */
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.PlatformObjects;
using System;
using System.Collections.Generic;

namespace Model.Impl.Inventor.Bar.WorkTools
{
    using PRIBEREN.NetMath;
    using WorkPlane = global::Inventor.WorkPlane;

    using IPlatformGroupObject = PRIBEREN.Model.PlatformObjects.IPlatformGroupObject;

    internal class InvPlaneTool
    {
        #region Конструкторы
        /// <summary>
        /// Iterator method: the native definition is resolved and the planes tested only when the
        /// result is enumerated, and again on each enumeration.
        /// </summary>
        internal static IEnumerable<WorkPlane> FindPlanes (IPlatformGroupObject platformObject,
                                                           Func<WorkPlane, bool> comparer)
        {
            var platformObjectInv = InvOccurrenceHelper.NativeDefinition (platformObject);

            foreach (WorkPlane workPlane in platformObjectInv.WorkPlanes)
            {
                if (comparer (workPlane))
                {
                    yield return workPlane;
                }
            }
        }

        internal InvPlaneTool (WorkPlane workPlane)
        {
            _WorkPlane = workPlane;
        }
        #endregion

        #region Свойства
        /// <summary>
        /// After Release the field is null, so null is passed to the factory instead of a plane.
        /// </summary>
        internal Plane Geometry => GeometryFactory.Create (_WorkPlane?.Plane);
        internal WorkPlane WorkPlane => _WorkPlane;
        #endregion

        #region Закрытые поля данных
        private WorkPlane _WorkPlane;
        #endregion
        /// <summary>
        /// Deleting the attribute set also drops any ID that the tools' GetId saved on the plane;
        /// after this the wrapper holds no plane.
        /// </summary>
        internal void Release ()
        {
            AttributeHelper.DeleteAttributeSet (_WorkPlane);
            _WorkPlane = null;
        }
    }
}
