/*
 * Holds one panel: id, name, thickness, edge segments, normal, side, definition and XML hash. All
 * members are read-only except Segments, which can be replaced after construction. panelXmlHash is
 * an empty string when not given.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiPanel : ILogiPanel
    {
        public LogiPanel(Guid guid, string customName, double thickness, List<LineSegment3D> segments, UnitVector3D normal,
                            PanelSide panelSide, IPanelDefinition panelDef, string panelXmlHash = "")
        {
            this.Guid = guid;
            this.CustomName = customName;
            this.Thickness = thickness;
            this.Segments = segments;
            this.Normal = normal;
            this.PanelSide = panelSide;
            this.PanelDefinition = panelDef;
            this.PanelXmlHash = panelXmlHash;
        }

        public Guid Guid { get; }
        public string CustomName { get; }
        public double Thickness { get; }
        /// <summary>
        /// The only settable member, so the segment list can be swapped for another after
        /// construction.
        /// </summary>
        public List<LineSegment3D> Segments { get; set; }
        public UnitVector3D Normal { get; }
        public PanelSide PanelSide { get; }
        public IPanelDefinition PanelDefinition { get; }
        public string PanelXmlHash { get; }

    }
}
