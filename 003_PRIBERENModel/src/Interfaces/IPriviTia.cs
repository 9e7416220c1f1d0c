/*
 * Declares the contract for a session with an external program. The environment is set, a proxy is
 * initialised and a login is made, and then profiles and elevations are imported, exported, edited
 * and queried by project and elevation Guids. The interface itself fixes no call order;
 * implementations decide whether those calls need InitializeProxy or LogIn first.
 */
using System;
using System.Collections.Generic;

using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Interfaces
{
	public interface IPriviTia
	{
		string GetEnvironment();
		/// <summary>
		/// Takes a launcher path, a program mode string and an integer handle; nothing here ties
		/// GetEnvironment's returned string to these values.
		/// </summary>
		void SetEnvironment(string launcherPath, string programMode, int handle);
		bool InitializeProxy();
		bool LogIn();
		void LogOut();
		bool IsLoggedIn { get; }
		bool IsCompatibleLogiKalVersion { get; set; }
		void Reset();
		/// <summary>
		/// The three profile imports share one shape: both arguments default to null and the result
		/// is a bar definition.
		/// </summary>
		IBarDefinition ImportSingleProfile(IReadOnlyCollection<BarPartDefinition> existingParts = null, string outputPath = null);
		IBarDefinition ImportWindowGroupProfile(IReadOnlyCollection<BarPartDefinition> existingParts = null, string outputPath = null);
		IBarDefinition ImportFacadeGroupProfile(IReadOnlyCollection<BarPartDefinition> existingParts = null, string outputPath = null);
		Guid NewElevation(IElement element, IPlanarSurface surface, ICollection<BarPartDefinition> existingParts = null);
		string GetNextFreePosition(Guid projGuid);
		bool ExportGroupProfile(IEnumerable<IBar> bars, IEnumerable<IPanel> panels, Guid projGuid,
			Guid phaseGuid, string positionLabel, int itemCount);
		List<ProjectData> GetProjectsList();
		int ImportElevation(IElement elevation, Guid ProjectId, Guid elevationId, ICollection<BarPartDefinition> existingParts = null);
		bool UpdateElevation(IElement elevation, ICollection<BarPartDefinition> existingParts = null);
		EditResult EditElevation(IElement elevation, Geometry.Region3D newBounds = null);
		/// <summary>
		/// Reports success through its bool and returns the chosen project and elevation ids
		/// through out parameters, which the elevation queries below take as input.
		/// </summary>
		bool SelectElevation(out Guid ProjectId, out Guid elevationId);
		int GetElevationAmount(Guid ProjectId, Guid elevationId);
		string GetElevationPosition(Guid ProjectId, Guid elevationId);
		DateTime GetElevationLastChangedDate(Guid ProjectId, Guid elevationId);
		Guid GetElevationVersionGUID(Guid projectId, Guid elevationId);
		void DevelopmentTests();
	}
}
