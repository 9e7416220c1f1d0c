using Inventor;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Editors;
using PRIBEREN.ViewModels.Core;

namespace Model.Impl.Inventor.AddIn
{
    /// <summary>
    /// Measuring in the host: the user picks two points (vertices or work points) and gets their
    /// distance. Each measurement ends with its second pick, so Close has nothing left open.
    /// </summary>
    public sealed class InvGeometryEditor : IGeometryEditor
    {
        readonly InvAddinApplication _App;

        public InvGeometryEditor(InvAddinApplication app) => _App = app;

        public Millimeter GetDistance()
        {
            var first = PickPoint(_App, Text.DB["PLT_AddIn_014", "Ersten Punkt wählen"]);
            var second = first == null ? null : PickPoint(_App, Text.DB["PLT_AddIn_015", "Zweiten Punkt wählen"]);
            // The host measures in centimetres.
            return second == null ? Millimeter.Invalid : new Millimeter(first.DistanceTo(second) * 10);
        }

        /// <summary>A vertex or work point the user picks; null when they end the picking.</summary>
        internal static Point PickPoint(InvAddinApplication app, string prompt)
        {
            switch (app.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kAllPointEntities, prompt))
            {
                case Vertex vertex: return vertex.Point;
                case WorkPoint workPoint: return workPoint.Point;
                default: return null;
            }
        }

        public void Close()
        {
        }
    }
}
