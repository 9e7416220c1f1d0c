/*
 * Stands in for the real IPriviTia connection without contacting any server: session calls succeed
 * at once, elevation queries return fixed or freshly generated values, and the project lookups
 * other than GetProjectsList throw NotSupportedException. Profile export and import go through
 * XmlParser on XML files picked in Win32 file dialogs. NewElevation, EditElevation and
 * ImportElevation build geometry directly on the given IElement between BeginUpdate and EndUpdate,
 * and keep the bar and panel origin maps in its LogiElementDefinitionData. SetEnvironment has to
 * be called before GetEnvironment.
 */
using Ofcas.Lk.Api.Client.Core;
using PRIBEREN.LogiKal.Utils;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;
using Region3D = PRIBEREN.Model.Geometry.Region3D;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ILogiPhaseInfo = PRIBEREN.LogiKal.Interfaces.ILogiPhaseInfo;
using ILogiProjectInfo = PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Rectangle = System.Drawing.Rectangle;

namespace PRIBEREN.LogiKal.ApiV3
{
	/// <summary>
	/// This is a LogiKal api simulation
	/// This is just a proof of concept implementation and not the way to go
	/// </summary>
	public class PriviTiaV3Simulation : IPriviTia
	{

		#region eav members

		/// <summary>
		/// Created by SetEnvironment and null until then, so GetEnvironment relies on that call
		/// having happened first.
		/// </summary>
		private EnvironmentSettings _Environment;

		private bool _IsCompatibleLogiKalVersion;
		/// <summary>
		/// Passed to XmlParser by ExportGroupProfile, which is the only place this class reads it.
		/// </summary>
		private readonly ModelRequester _ModelRequester;
		#endregion end


		#region constructor

		internal PriviTiaV3Simulation(ModelRequester modelRequester)
		{
			_ModelRequester = modelRequester;
		}
		#endregion end

		#region IPriviTia Members

		public string GetEnvironment()
		{
			return _Environment.LauncherPath;
		}

		public void SetEnvironment(string launcherPath, string programMode, int handle)
		{
			_Environment = new EnvironmentSettings(launcherPath, programMode, handle);
		}

		/// <summary>
		/// The connection and session members do no work and report success, so callers go on as if
		/// a session were open.
		/// </summary>
		public bool InitializeProxy()
		{
			return true;
		}

		public bool LogIn()
		{
			return true;
		}

		public void LogOut()
		{ }

		public bool IsCompatibleLogiKalVersion
		{
			get { return true; }
			set { _IsCompatibleLogiKalVersion = value; }
		}

		public bool IsLoggedIn
		{
			get { return true; }
		}

		public void Reset() { }

		public enum ImportMode
		{
			WindowGroupProfile = 1110015,
			FacadeGroupProfile = 1110016,
			SingleProfile = 1110018
		}


		/// <summary>
		/// Asks for a target file first, and a cancelled dialog returns false before anything is
		/// written; XmlParser.LogiExportXml then receives the bars, the panels and the model
		/// requester.
		/// </summary>
		public bool ExportGroupProfile(IEnumerable<IBar> bars, IEnumerable<IPanel> panel, Guid projGuid, Guid phaseGuid, string positionLabel, int itemCount)
		{
			var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Filter = "LogiKal-Profile(*.xml)|*.xml" };
			string myOutputFileName = saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
			if (myOutputFileName == null)
				return false;

			XmlParser.LogiExportXml(myOutputFileName, bars, panel, _ModelRequester);
			return true;
		}

		/// <summary>
		/// Used by the import methods and by the derived class; it returns the chosen path, or null
		/// when the dialog is cancelled or yields no result, and CheckFileExists stops the dialog
		/// from accepting a path that does not exist.
		/// </summary>
		protected string FileSelectionDialog()
		{
			var openFileDialog = new Microsoft.Win32.OpenFileDialog
			{
				Filter = "LogiKal-Profile(*.xml)|*.xml",
				Multiselect = false,
				CheckFileExists = true
			};

			var showDialog = openFileDialog.ShowDialog();
			if (showDialog != null && showDialog.Value == true)
				return openFileDialog.FileName;

			return null;
		}

		/// <summary>
		/// A caller-supplied outputPath skips the dialog; otherwise a cancelled selection returns
		/// null without parsing anything.
		/// </summary>
		public IBarDefinition ImportSingleProfile(IReadOnlyCollection<BarPartDefinition> existingParts, string outputPath = null)
		{
			if (outputPath == null)
			{
				outputPath = FileSelectionDialog();
				if (outputPath == null)
					return null;
			}

			return  XmlParser.LogiImportSingleProfileXml(existingParts, outputPath);
		}

		public IBarDefinition ImportWindowGroupProfile(IReadOnlyCollection<BarPartDefinition> existingParts, string outputPath = null)
		{
			if (outputPath == null)
			{
				outputPath = FileSelectionDialog();
				if (outputPath == null)
					return null;
			}

			return XmlParser.LogiImportGroupProfileXml(existingParts, outputPath);
		}

		/// <summary>
		/// Window and facade imports share the same dialog flow and both parse through
		/// XmlParser.LogiImportGroupProfileXml.
		/// </summary>
		public IBarDefinition ImportFacadeGroupProfile(IReadOnlyCollection<BarPartDefinition> existingParts, string outputPath = null)
		{
			if (outputPath == null)
			{
				outputPath = FileSelectionDialog();
				if (outputPath == null)
					return null;
			}

			return XmlParser.LogiImportGroupProfileXml(existingParts, outputPath);
		}



		/// <summary>
		/// The elevation queries ignore both ids and return constants, except the last-changed
		/// date, which is the current local time.
		/// </summary>
		public int GetElevationAmount(Guid ProjectId, Guid elevationId)
		{
			return 5;
		}

		public string GetElevationPosition(Guid ProjectId, Guid elevationId)
		{
			return "POS-001";
		}

		public DateTime GetElevationLastChangedDate(Guid ProjectId, Guid elevationId)
		{
			return DateTime.Now;

		}


		/// <summary>
		/// Produces two new random Guids on every call and always reports success.
		/// </summary>
		public bool SelectElevation(out Guid ProjectId, out Guid elevationId)
		{
			ProjectId = Guid.NewGuid();
			elevationId = Guid.NewGuid();
			return true;
		}

		public string GetNextFreePosition(Guid projGuid)
		{
			return "POS-001(Simulation)";
		}

		/// <summary>
		/// Requires element.ExternalData to be LogiElementDefinitionData, and that check runs
		/// before BeginUpdate, so a missing payload throws with no update started. One bar is added
		/// per edge of the surface's outer loop, for example four bars for a rectangle. All bars
		/// use the same dummy definition and the surface normal, and one double-glass panel covers
		/// the whole surface.
		/// </summary>
		public Guid NewElevation(IElement element, IPlanarSurface surface, ICollection<BarPartDefinition> existingParts = null)
		{
			var elementData = element.ExternalData as LogiElementDefinitionData ?? throw new Exception("No meta data");

			element.BeginUpdate();

			var bd = CreateDummyDefinition();
			var axes = surface.Geometry.OuterLoop
				.Select(s => new Axis(s.StartPoint, s.EndPoint, surface.Geometry.Normal))
				.ToList();

			// Each new bar and the panel get a single origin entry made of a fresh Guid and an
			// empty string; these maps replace the old ones, while project, amount, position,
			// bounds flag and last-changed date are carried over.
			var barOriginIds = new Dictionary<BarID, List<Tuple<Guid, string>>>();
			foreach (var axis in axes)
			{
				var bar = element.AddBar(axis, bd);
				barOriginIds.Add(bar.Id, new List<Tuple<Guid, string>> { Tuple.Create(Guid.NewGuid(), string.Empty) });
			}

			var panelOriginIds = new Dictionary<PanelID, Tuple<Guid, string>>();
			var panel = element.AddPanel(surface, PanelDefinition.DefaultDoubleGlass);
			panelOriginIds.Add(panel.Id, Tuple.Create(Guid.NewGuid(), string.Empty));

			element.ExternalData = new LogiElementDefinitionData(elementData.ProjectID, elementData.Amount, elementData.Position, elementData.HasExternalBounds, elementData.LastChangedDate,
				barOriginIds,
				panelOriginIds);

			element.EndUpdate();

			// The returned Guid is newly generated and is not tied to the element or its
			// ExternalData.
			return Guid.NewGuid();
		}

		/// <summary>
		/// Builds a default rectangular parametric profile in aluminium, inserted on the stock
		/// profile axis with zero rotation and empty labels, and wraps it as a bar variant
		/// definition.
		/// </summary>
		private static BarVariantDefinition CreateDummyDefinition()
		{
			var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.Rectangular, ParametricProfileSubType.Default);
			return new BarVariantDefinition(BarDefinition.Create(profile, InsertPosition.InStockProfileAxis, Degree.D0, string.Empty, ProfileItemNumber.Empty, Material.Alu));
		}

		/// <summary>
		/// Geometry is handled in centimetres, so the diameter is converted first: 20 mm becomes 2
		/// cm, which gives r = 1 and endpoints (-1, 0) and (1, 0). The two arcs share these
		/// endpoints and differ only in the sign of their last argument, together forming the
		/// outline passed to MaterialRegion.
		/// </summary>
		private static MaterialRegion CreateDrillGeometry(Millimeter diameter)
		{
			var r = diameter.ToCentimeter().Value / 2;
			return MaterialRegion.ToMaterialRegion(new List<ISegment2D> { new Arc2D(new Point2D(-r, 0), new Point2D(r, 0), 1),
				new Arc2D(new Point2D(-r, 0), new Point2D(r, 0), -1) });
		}

		public Guid GetElevationVersionGUID(Guid projectId, Guid elevationId)
		{
			return Guid.Empty;
		}

		/// <summary>
		/// Rejects null or non-matching elements with false, then clears the element and rebuilds
		/// it through ImportElevation, passing the element's own Id as the elevation id and
		/// ignoring the count that ImportElevation returns.
		/// </summary>
		public bool UpdateElevation(IElement elevation, ICollection<BarPartDefinition> existingParts = null)
		{
			if (elevation == null || !elevation.IsLogiKalElement())
				return false;

			elevation.Clear();

			var elevationData = (elevation.ExternalData as LogiElementDefinitionData);

			// Only a test:
			ImportElevation(elevation, elevationData.ProjectID.Value, elevation.Id.Value, existingParts);

			return true;
		}

		/// <summary>
		/// Returns PositionOrProjectNotFound for null or non-matching elements before any update
		/// starts; when newBounds is null, only ExternalData is rebuilt from the existing values.
		/// </summary>
		public EditResult EditElevation(IElement elevation, Region3D newBounds)
		{
			if (elevation == null || !elevation.IsLogiKalElement())
				return EditResult.PositionOrProjectNotFound;

			elevation.BeginUpdate();

			var data = elevation.ExternalData as LogiElementDefinitionData;

			var currentPanels = data.PanelOriginIds.Copy();

			if (newBounds != null)
			{

				// Bars and boundary segments are paired in order, and the loop stops when either
				// runs out: with five bars and four segments, the fifth bar keeps its old route.
				var segmentEnumerator = newBounds.GetSegments().GetEnumerator();

				// Bars
				foreach (var bar in elevation.Bars)
				{
					if (!segmentEnumerator.MoveNext())
						break;

					var seg = segmentEnumerator.Current;
					var axis = new Axis(seg.StartPoint, seg.EndPoint, newBounds.Normal);
					bar.UpdateRoute(axis);
				}

				// Panels: Remove. Happens as a whole.
				foreach (var panel in elevation.Panels.ToList())
					elevation.Remove(panel);

				// The panel origin map is emptied along with the removed panels, so afterwards it
				// lists only the single replacement panel added over the new bounds, keyed by its
				// id with a fresh Guid.
				currentPanels.Clear();

				//Add new panel
				var surface = new PlanarSurface(newBounds.Normal, newBounds);
				var panelId = elevation.AddPanel(surface, PanelDefinition.DefaultDoubleGlass);

				currentPanels.Add(panelId.Id, Tuple.Create(Guid.NewGuid(), string.Empty));
			}

			elevation.ExternalData = new LogiElementDefinitionData(data.ProjectID, data.Amount, data.Position, data.HasExternalBounds, data.LastChangedDate,
				data.BarOriginIds.Copy(), currentPanels);

			elevation.EndUpdate();

			return EditResult.Success;
		}

		/// <summary>
		/// Ignores its ids and existingParts and builds a fixed test elevation: a 100 by 100 square
		/// in the z = 0 plane with normal +Z, one double-glass panel over it and four dummy bars
		/// along its edges. The first bar, which runs from (0,0,0) to (0,100,0), then gets a cut
		/// plane, a transformation and two drilled notches. The method returns the constant 3.
		/// </summary>
		public virtual int ImportElevation(IElement elevation, Guid ProjectId, Guid elevationId, ICollection<BarPartDefinition> existingParts = null)
		{
			elevation.BeginUpdate();

			var normal = new UnitVector3D(0, 0, 1);

			var threeDBoundsLines = new List<LineSegment3D> { new LineSegment3D(new Point3D(0, 0, 0), new Point3D(0, 100, 0)),
				new LineSegment3D(new Point3D(0, 100, 0), new Point3D(100, 100, 0)),
				new LineSegment3D(new Point3D(100, 100, 0), new Point3D(100, 0, 0)),
				new LineSegment3D(new Point3D(100, 0, 0), new Point3D(0, 0, 0)) };
			// The edges are joined into a loop with a tolerance of 0.0001 before the region is
			// formed.
			var loop3D = Loop3D.Create(threeDBoundsLines, 0.0001);
			var region3D = Region3D.TryCreate(new[] { loop3D }, normal);
			var surfaceAdded = new PlanarSurface(normal, region3D);

			elevation.AddPanel(surfaceAdded, PanelDefinition.DefaultDoubleGlass);

			var bd = CreateDummyDefinition();
			foreach (var bounds in threeDBoundsLines)
				elevation.AddBar(new Axis(bounds.StartPoint, bounds.EndPoint, normal), bd);

			// Set Cutclass
			CutClassList cutClassList = new CutClassList();
			// The cut class of the first bar's first part chain is used for the cut and for both
			// notches, so the bars must already have been added above.
			CutClassData cutClass = elevation.Bars.First().PartChains.First().CutClass;
			cutClassList.Add(cutClass);
			var newCutParams = new BarCutParams(cutClassList);
			var newPartCutParams = new PartCutParams { Kind = BarCutKind.EXTERNAL_CUT, IsMutual = true };
			newCutParams.SetParams(cutClass, newPartCutParams);
			var bar = elevation.Bars.First();

			// Set Cut
			var plane = new Plane(bar.Route.Start, new Vector3D(1, -1, 0).AsUnitVector());
			ICutPlaneTool knife = elevation.CreateCutPlaneTool(plane);
			var cut = new BarCutPlaneData(bar.PartChains.First().CutClass, Millimeter.Null, false);
			bar.SetCutPlane(knife, new List<BarCutPlaneData> { cut });

			// Set Transformation
			var width = 50.Millimeter();
			var height = 50.Millimeter();
			var angle = 15.Degree().ToRadian();
			// Applies both 50 mm offsets and the 15 degree slant in the XY orientation.
			bar.SetTransformation(AxisTransformOrientation.XYPlane, height, width, angle);

			// The same offsets and slant are rebuilt as a matrix so the notch frames follow the
			// transformed bar: 5 cm along the route normal, 5 cm along direction cross normal, and
			// a 15 degree rotation about the reversed route direction through the start point.
			var offset = Matrix3D.CreateTranslation(bar.Route.Normal * width.ToCentimeter().Value);
			var offsetheight = Matrix3D.CreateTranslation(bar.Route.Direction.VectorProduct(bar.Route.Normal) * height.ToCentimeter().Value);
			var slant = Matrix3D.CreateRotation(angle.Value, bar.Route.Start, bar.Route.Direction.Negated().AsVector());
			var transform = offset * offsetheight * slant;
			// First notch frame: origin (0,50,0) and the global axes, all carried through
			// transform, with a 20 mm drill outline and 100 mm as the last argument.
			var offset2 = new Matrix3D(new Point3D(0, 50, 0).Transformed(transform),
				Vector3D.XAxis.Transformed(transform),
				Vector3D.YAxis.Transformed(transform),
				Vector3D.ZAxis.Transformed(transform));

			var notch = new CutClassNotchSimpleParameters(cutClass, offset2, CreateDrillGeometry(Millimeter.Create(20)), 100.Millimeter());
			var parameters = new BarNotchSimpleParameters(new Dictionary<CutClassData, CutClassNotchSimpleParameters> { { cutClass, notch } });
			bar.SetNotch(parameters);

			// Second notch frame: origin (0,25) with axes taken from the route's direction, normal
			// and their cross product, again carried through transform, with 10 mm as the last
			// argument.
			var notchOrigin = new Point3D(0, 25);
			var xDir = bar.Route.Direction.AsVector();
			var yDir = bar.Route.Normal.AsVector();
			var zDir = xDir.VectorProduct(yDir);
			var offsetRot = new Matrix3D(notchOrigin.Transformed(transform), xDir.Transformed(transform), yDir.Transformed(transform), zDir.Transformed(transform));
			var notch2 = new CutClassNotchSimpleParameters(cutClass, offsetRot, CreateDrillGeometry(Millimeter.Create(20)), 10.Millimeter());
			var parameters2 = new BarNotchSimpleParameters(new Dictionary<CutClassData, CutClassNotchSimpleParameters> { { cutClass, notch2 } });
			bar.SetNotch(parameters2);

			elevation.EndUpdate();

			return 3;
		}


		public PRIBEREN.LogiKal.Interfaces.ILogiElevationInfo SelectElevation()
		{
			// not used in logikal 2019/08
			throw new NotSupportedException();
		}

		public ILogiProjectInfo SelectProject()
		{
			// not used in logikal 2019/08
			throw new NotSupportedException();
		}

		public ILogiProjectInfo GetProject(Guid guid)
		{
			// not used in logikal 2019/08
			throw new NotSupportedException();
		}

		public List<ProjectData> GetProjectsList()
		{
			// Returns one placeholder project whose Guid is new on every call.
			var data = new ProjectData("Projektname", "Bestellnr.", "Angebotsnr:", Guid.NewGuid());
			return new List<ProjectData> { data };
		}


		public void DevelopmentTests()
		{
			// only used for developers
			throw new NotSupportedException();
		}
		#endregion
	}
}
