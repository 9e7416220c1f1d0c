/*
 * Brings the axes collected for a new element to one common glass side. AlignAxes picks a
 * reference alignment from the bar definition type, then inverts, through the element framework,
 * each axis whose recorded alignment differs from it.
 */
using System;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor
{
    public static class FacadeHelper
    {
        internal static void AlignAxes(Dictionary<Axis, GlassAlignment> axesAndAlignments, 
            IElementFramework frame, BarDefinitionType barType)
        {
            // выбираем ось, которая является ребром грани для позиционирования остальных
            GlassAlignment externalGlassAlignment;
            switch (barType)
            {
                case BarDefinitionType.Rectangular:
                    // For rectangular bars the reference is the alignment of the first Left or
                    // Right aligned axis, or of the first entry if there is none. An empty
                    // dictionary makes First throw.
                    var axis = axesAndAlignments.Keys.FirstOrDefault(ax =>
                                   ax.Alignment == AxisAlignment.Right ||
                                   ax.Alignment == AxisAlignment.Left) ?? axesAndAlignments.First().Key;
                    externalGlassAlignment = axesAndAlignments[axis];
                    break;
                case BarDefinitionType.Dxf:
                    externalGlassAlignment = GlassAlignment.EXTERNAL;
                    break;
                case BarDefinitionType.Bridged:
                    externalGlassAlignment = GlassAlignment.INTERNAL;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Example: reference EXTERNAL, axes A→EXTERNAL and B→INTERNAL; only B is passed to
            // InvertAxis.
            foreach (var kv in axesAndAlignments)
            {
                if (kv.Value != externalGlassAlignment)
                    frame.InvertAxis(kv.Key.Id);
            }
        }
    }
}
