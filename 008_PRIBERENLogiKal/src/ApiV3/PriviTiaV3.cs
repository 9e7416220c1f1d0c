/*
 * Connects the element model to a LogiKal session. It starts a service proxy and logs in, imports
 * profiles and elevations as bars, panels, cut planes and notches, exports bars and panels as new
 * elevations, and opens LogiKal's edit windows. Calls must come in order: SetEnvironment first,
 * then InitializeProxy or LogIn to fill _ServiceProxy, and a successful LogIn fills _LoginScopeUi,
 * which the later calls use; Reset releases both. Data passes through files at the environment's
 * paths, which XmlParser reads or writes. Re-imports keep bar and panel ids stable: the part GUIDs
 * and XML hashes stored in each element's LogiElementDefinitionData are matched against the fresh
 * data, and entries left unmatched are removed.
 */
using DalreLor;
using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Client.Ui;
using Ofcas.Lk.Api.Shared;
using PRIBEREN.LogiKal.Interfaces;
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
using Plane = PRIBEREN.NetMath.Plane;
using Region3D = PRIBEREN.Model.Geometry.Region3D;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIBEREN.LogiKal.ApiV3
{
    /// <summary>
    /// Holds at most one proxy and one login scope at a time. The static ImportElevation and
    /// mapping helpers need no session and work only on already parsed data.
    /// </summary>
    public class PriviTiaV3 : IPriviTia
    {
        /// <summary>
        /// Set by InitializeProxy and cleared by Reset or by a failed Start in LogIn; while it is
        /// non-null, InitializeProxy refuses to build another.
        /// </summary>
        private IServiceProxyAdapter _ServiceProxy = null;
        /// <summary>
        /// The login scope from a successful LogIn; every project, elevation and program lookup
        /// goes through its CoreObject.
        /// </summary>
        private ICoreObjectResult<ILoginScopeUi> _LoginScopeUi = null;
        /// <summary>
        /// Launcher path, program mode, window handle and the file paths used for bounds, profile
        /// and export XML; set only through SetEnvironment.
        /// </summary>
        private EnvironmentSettings _Environment = null;
        private bool _IsCompatibleLogiKalVersion = false;
        /// <summary>
        /// Passed on to XmlParser.LogiExportXml when bars and panels are written out in
        /// ExportGroupProfile.
        /// </summary>
        private readonly ModelRequester _ModelRequester;

        /// <summary>
        /// Added to the X and Y of every elevation bar in NewElevation that matched no surface
        /// segment.
        /// </summary>
        private static readonly double _LOGI_NEW_ELEV_WEATHER_SHIFT_X;
        private static readonly double _LOGI_NEW_ELEV_WEATHER_SHIFT_Y;

        /// <summary>
        /// Declared next to the shift above, but no method in this class reads these two room-side
        /// values.
        /// </summary>
        private static readonly double _LOGI_NEW_ELEV_ROOM_SHIFT_X;
        private static readonly double _LOGI_NEW_ELEV_ROOM_SHIFT_Y;

        /// <summary>
        /// ImportModes for LogiKal
        /// </summary>
        public enum ImportMode
        {
            /// <summary>
            /// Each value is compared with the Id of a runnable program in ImportLogiProfile to
            /// pick which program window is shown.
            /// </summary>
            WindowGroupProfile = 1110015,
            FacadeGroupProfile = 1110016,
            SingleProfile = 1110018
        }

        /// <summary>
        /// Internal, so instances are created only inside this assembly; the requester is kept for
        /// the export path.
        /// </summary>
        internal PriviTiaV3(ModelRequester modelRequester)
        {
            _ModelRequester = modelRequester;
        }

        /// <summary>
        /// Returns true whatever obj is; GetElevation and Reset pass it the results they no longer
        /// hold.
        /// </summary>
        internal static bool Dispose(IResult obj)
        {
            return true;
        }
        /// <summary>
        /// Get the Launcher Path
        /// </summary>
        /// <returns>Path to launcher.prg in users LogiKal installations folder</returns>
        public string GetEnvironment()
        {
            // SetEnvironment must have run first, because _Environment is read here without a
            // check.
            return _Environment.LauncherPath;
        }

        /// <summary>
        /// Specifies the Environment Settings for a LogiKal Session
        /// </summary>
        /// <param name="launcherPath">Path to launcher.prg in users LogiKal installations folder</param>
        /// <param name="programMode">Run in background or foreground</param>
        /// <param name="handle">Handle of current process</param>
        public void SetEnvironment(
            string launcherPath,
            string programMode,
            int handle)
        {
            // Replaces the settings in full. A proxy that already exists keeps the launcher path
            // it was built with, because InitializeProxy will not build a second one.
            _Environment = new EnvironmentSettings(launcherPath, programMode, handle);
        }

        /// <summary>
        /// Initializes the LogiKal-ServiceProxy - sets version in LogiKal
        /// </summary>
        /// <returns>Whether LogiKal ServiceProxy is NULL</returns>
        public bool InitializeProxy()
        {
            // Without settings there is no launcher path to start the proxy from, so nothing is
            // created.
            if (_Environment == null)
            {
                return false;
            }
            // Returns false when a proxy already exists, so a false result here does not mean no
            // proxy is available; LogIn calls this only while the field is null.
            if (_ServiceProxy != null)
            {
                return false;
            }

            // The result is checked for FailedWithException only, so any other operation code goes
            // on to wrap ServiceProxyUi.
            var serviceProxyUiResult = ServiceProxyUiFactory
                                .CreateServiceProxy(_Environment.LauncherPath,
                                                    ""
                                                   );

            // Api can Throw Exception / returns OperationCode.FailedWithException - Should be logged
            if (serviceProxyUiResult.OperationCode == OperationCode.FailedWithException)
            {
                // A failed creation leaves _ServiceProxy null, so a later call can try again.
                return false;
            }

            // The adapter wraps the UI proxy so that Start, Login, Stop and Dispose are reached
            // through IServiceProxyAdapter.
            _ServiceProxy = new ServiceProxyAdapter(serviceProxyUiResult.ServiceProxyUi);
            return true;
        }

        /// <summary>
        /// Login to LogiKal
        /// </summary>
        public bool LogIn()
        {
            // Builds the proxy on demand. An existing proxy, for example one left in place after
            // LogOut, is reused and started again.
            if (_ServiceProxy == null)
            {
                if (!InitializeProxy())
                {
                    return false;
                }
            }

            try
            {
                // If Start throws, the proxy is dropped without Stop or Dispose, so the next LogIn
                // builds a fresh one.
                _ServiceProxy.Start();
            }
            catch (Exception ex)
            {
                // Clearing the field here lets the next LogIn call InitializeProxy again instead
                // of reusing a proxy that did not start.
                _ServiceProxy = null;
                ExceptionLogger.logException(ex);
                return false;
            }

            // Api can Throw Exception/returns OperationCode.FailedWithException - Error Message should be logged
            ICoreObjectResult<ILoginScopeUi> loginScopeUi = null;
            try
            {
                // Program mode and the host window handle come from the environment; the handle
                // int is cast to IntPtr for the API, and default(TimeSpan) is the timeout
                // argument.
                loginScopeUi = _ServiceProxy.Login(_Environment.ProgramMode, (IntPtr)_Environment.Handle, default(TimeSpan));
                if (loginScopeUi.OperationCode != OperationCode.Success)
                {
                    // A non-success login goes through Reset, so the proxy is stopped and disposed
                    // and the next attempt starts over from InitializeProxy.
                    Reset();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Reset();
                ExceptionLogger.logException(ex);
                return false;
            }
            // The scope is stored only after success, so _LoginScopeUi is never left holding a
            // failed login.
            _LoginScopeUi = loginScopeUi;

            // IsLoggedIn is only a flag. It is set here and cleared by LogOut or Reset, while
            // _LoginScopeUi stays until Reset.
            _IsLoggedIn = true;
            return true;
        }

        public bool IsCompatibleLogiKalVersion { get => _IsCompatibleLogiKalVersion; set => _IsCompatibleLogiKalVersion = value; }

        private bool _IsLoggedIn = false;
        public bool IsLoggedIn => _IsLoggedIn;

        /// <summary>
        /// Log out from LogiKal
        /// </summary>
        public void LogOut()
        {
            // Logs out only while the flag is set, so repeated calls are harmless. The scope and
            // the proxy are kept; only Reset releases them.
            if (_IsLoggedIn)
            {
                _LoginScopeUi.CoreObject.Logout();
                _IsLoggedIn = false;
            }
        }

        /// <summary>
        /// Reset PriviTia to Login State
        /// </summary>
        public void Reset()
        {
            // Each release is in its own try block, so a logout that throws still lets the proxy
            // be stopped, and every field is cleared whatever happens.
            if (_LoginScopeUi != null)
            {
                try
                {
                    _LoginScopeUi.CoreObject.Logout();
                    // Logout comes before the result is passed on, and both come before the field
                    // is nulled.
                    Dispose(_LoginScopeUi);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logException(ex);
                }
                _LoginScopeUi = null;
            }
            // The proxy is stopped only after the login scope has been logged out and released.
            if (_ServiceProxy != null)
            {
                try
                {
                    // Stop comes before Dispose. Both are logged and skipped on an exception, and
                    // the field is then nulled anyway.
                    _ServiceProxy.Stop();
                    _ServiceProxy.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logException(ex);
                }
                // With _ServiceProxy null, the next LogIn goes through InitializeProxy again.
                _ServiceProxy = null;
            }
            // The flag is cleared even when no scope existed, so Reset always leaves the instance
            // logged out.
            _IsLoggedIn = false;
        }

        /// <summary>
        /// Open a LogiKal Profile and create PriberenBar with geometry
        /// </summary>
        /// <param name="existingParts"></param>
        /// <param name="outputPath"></param>
        /// <returns>PriberenBar with parts</returns>
        public PRIBEREN.Model.Definitions.IBarDefinition ImportSingleProfile(IReadOnlyCollection<BarPartDefinition> existingParts, string outputPath = null)
        {
            // With no path given, the profile XML path from the environment settings is used; the
            // same path is both shown to the program and parsed afterwards.
            if (outputPath == null)
            {
                outputPath = _Environment.LogiProfFilePath;
            }

            // Shows the single-profile program, which is told to write to outputPath; success only
            // means the program was found and shown.
            var success = ImportLogiProfile(ImportMode.SingleProfile, outputPath);

            PRIBEREN.Model.Definitions.IBarDefinition platBar = null;
            if (success)
            {
                // Parsed only when the program was shown, so the result is null when not logged in
                // or when no program with that Id exists.
                platBar = XmlParser.LogiImportSingleProfileXml(existingParts, outputPath);
            }

            return platBar;
        }

        /// <summary>
        /// Same flow as ImportSingleProfile, but it shows the window group program and parses the
        /// result as a group profile.
        /// </summary>
        public PRIBEREN.Model.Definitions.IBarDefinition ImportWindowGroupProfile(IReadOnlyCollection<BarPartDefinition> existingParts, string outputPath = null)
        {
            if (outputPath == null)
            {
                outputPath = _Environment.LogiProfFilePath;
            }

            // The window group program id is used; the parse below is the same group parser that
            // the facade import uses.
            var success = ImportLogiProfile(ImportMode.WindowGroupProfile, outputPath);

            PRIBEREN.Model.Definitions.IBarDefinition platBar = null;
            if (success)
            {
                platBar = XmlParser.LogiImportGroupProfileXml(existingParts, outputPath);
            }

            return platBar;
        }

        /// <summary>
        /// Differs from ImportWindowGroupProfile only in the program id it shows; both parse with
        /// LogiImportGroupProfileXml.
        /// </summary>
        public PRIBEREN.Model.Definitions.IBarDefinition ImportFacadeGroupProfile(IReadOnlyCollection<BarPartDefinition> existingParts, string outputPath = null)
        {
            if (outputPath == null)
            {
                outputPath = _Environment.LogiProfFilePath;
            }

            var success = ImportLogiProfile(ImportMode.FacadeGroupProfile, outputPath);

            PRIBEREN.Model.Definitions.IBarDefinition platBar = null;
            if (success)
            {
                // Returns null unless ImportLogiProfile found and showed the facade group program.
                platBar = XmlParser.LogiImportGroupProfileXml(existingParts, outputPath);
            }

            return platBar;
        }

        /// <summary>
        /// Exports LogiKal Bars to a new elevation of the specified project
        /// </summary>
        /// <param name="bars"></param>
        /// <param name="panels"></param>
        /// <param name="projGuid"></param>
        /// <param name="phaseGuid"></param>
        /// <param name="positionLabel"></param>
        /// <param name="itemCount"></param>
        /// <returns></returns>
        public bool ExportGroupProfile(IEnumerable<IBar> bars,
                                       IEnumerable<IPanel> panels,
                                       Guid projGuid,
                                       Guid phaseGuid,
                                       string positionLabel,
                                       int itemCount)
        {
            // Becomes true only once the new elevation has been created in the phase; every early
            // exit returns false.
            var operationResult = false;

            // Export needs a login scope to find the project.
            if (_LoginScopeUi == null)
            {
                return operationResult;
            }

            // The project result is not disposed here, unlike the children result below.
            var project = _LoginScopeUi.CoreObject.GetProjectByGuid(projGuid);
            if (project.OperationCode != OperationCode.Success)
            {
                return operationResult;
            }

            // The project's children are taken as phases; the using releases them once the export
            // is done.
            using (var children = project.CoreObject.GetChildren())
            {
                if (children.OperationCode != OperationCode.Success)
                {
                    return operationResult;
                }

                // The phase objects are copied into a list so that getPhaseIndex can search them
                // by index.
                var phases = new List<IPhaseUi>();
                foreach(var phase in children.CoreObjectResults)
                {
                    phases.Add(phase.CoreObject);
                }

                // Returns -1 when no phase has phaseGuid, and then nothing is written.
                var phaseIndex = getPhaseIndex(phaseGuid, phases);
                if (phaseIndex != -1)
                {
                    // The bars and panels are written to the export path before the phase is asked
                    // to create the child, because BeginCreateChild reads that file.
                    var outputPath = _Environment.LogiOutFilePath;
                    // The model requester is handed to the XML writer; a false result skips the
                    // creation and the method returns false.
                    var logiExportSuccesful = XmlParser.LogiExportXml(outputPath, bars, panels, _ModelRequester);

                    if (logiExportSuccesful)
                    {
                        // The option keys are the API's own names: the position label becomes the
                        // user description and itemCount the amount.
                        var options = new Dictionary<string, object>();
                        options.Add("ELEVATION_USERDESCRIPTION", positionLabel);
                        options.Add("ELEVATION_AMOUNT", itemCount);

                        try
                        {
                            // The file is opened for reading so it can be passed as the stream of
                            // the new elevation.
                            var logiFile = System.IO.File.OpenRead(outputPath);

                            // Creation is split into Begin and End calls; the operation handle
                            // from Begin is what End waits on.
                            var syncOperation = phases[phaseIndex].BeginCreateChild(options, logiFile);

                            // The stream is closed only after EndCreateChild returns, so the API
                            // can read it up to the end of the operation.
                            using (var elevResult = phases[phaseIndex].EndCreateChild(syncOperation))
                            {
                                // Only a Success code from EndCreateChild makes the export count
                                // as done; exceptions are logged and give false.
                                logiFile.Close();
                                if (elevResult.OperationCode == OperationCode.Success)
                                {
                                    operationResult = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionLogger.logException(ex);
                        }
                    }
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Get Amount of a Elevation
        /// </summary>
        public int GetElevationAmount(Guid projectId, Guid elevationId)
        {
            // Needs a login, as _LoginScopeUi is used without a check. A missing project or
            // elevation gives 0 rather than an exception.
            using (ICoreObjectHierarchyResult<IProjectUi> project = _LoginScopeUi.CoreObject.GetProjectByGuid(projectId))
            {
                if (project.OperationCode != OperationCode.Success)
                {
                    return 0;
                }
                // GetElevation leaves out elevations in the recycle bin, so a deleted elevation
                // also yields 0.
                using (ICoreObjectResult<IElevationUi> targetElevation = GetElevation(project.CoreObject, elevationId))
                {
                    if (targetElevation == null)
                    {
                        return 0;
                    }
                    // The amount from the elevation info is cast to int.
                    return (int)targetElevation.CoreObject.Info.Amount;
                }
            }
        }

        /// <summary>
        /// Get Position of a Elevation
        /// </summary>
        public string GetElevationPosition(Guid projectId, Guid elevationId)
        {
            // Unlike GetElevationAmount, a missing project or elevation throws ArgumentException
            // here, naming the GUID that was not found.
            using (ICoreObjectHierarchyResult<IProjectUi> project = _LoginScopeUi.CoreObject.GetProjectByGuid(projectId))
            {
                if (project.OperationCode != OperationCode.Success)
                {
                    // Thrown with the project GUID so the caller can tell a missing project from a
                    // missing elevation.
                    throw new ArgumentException(string.Format("No LogiKal Project with GUID {0} found!", projectId));
                }
                using (ICoreObjectResult<IElevationUi> targetElevation = GetElevation(project.CoreObject, elevationId))
                {
                    if (targetElevation == null)
                    {
                        throw new ArgumentException(string.Format("No LogiKal Elevation with GUID {0} found!", elevationId));
                    }
                    // The elevation's name is what this class treats as its position, as in the
                    // ExternalData built in ImportElevation.
                    return targetElevation.CoreObject.Info.Name;
                }
            }
        }

        /// <summary>
        /// Get LastChangedDate of a Elevation
        /// </summary>
        public DateTime GetElevationLastChangedDate(Guid projectId, Guid elevationId)
        {
            // Same lookup and exceptions as GetElevationPosition; a login is needed because
            // _LoginScopeUi is used without a check.
            using (ICoreObjectHierarchyResult<IProjectUi> project = _LoginScopeUi.CoreObject.GetProjectByGuid(projectId))
            {
                if (project.OperationCode != OperationCode.Success)
                {
                    throw new ArgumentException(string.Format("No LogiKal Project with GUID {0} found!", projectId));
                }
                using (ICoreObjectResult<IElevationUi> targetElevation = GetElevation(project.CoreObject, elevationId))
                {
                    if (targetElevation == null)
                    {
                        throw new ArgumentException(string.Format("No LogiKal Elevation with GUID {0} found!", elevationId));
                    }
                    return targetElevation.CoreObject.Info.LastChangedDateTime;
                }
            }
        }

        /// <summary>
        /// Opens LogiKal Elevation Selector and handles the selection of an elevation
        /// </summary>
        /// <param name="ProjectId">The project the selected Elevation belongs to</param>
        /// <param name="elevationId">The selected used elevation</param>
        /// <returns>Whether the selection was made successfully</returns>
        public bool SelectElevation(out Guid ProjectId, out Guid elevationId)
        {
            // Both outputs are set to Guid.Empty first, so every false return leaves them empty.
            ProjectId = Guid.Empty;
            elevationId = Guid.Empty;
            if (_LoginScopeUi == null)
            {
                return false;
            }

            // Opens the selection dialog; any non-success result, such as a cancel, returns false.
            using (var elevation = _LoginScopeUi.CoreObject.SelectElevation())
            {
                if (elevation.OperationCode != OperationCode.Success)
                {
                    return false;
                }

                // The elevation GUID comes straight from the selected object's info.
                elevationId = elevation.CoreObject.Info.Guid;

                // Two levels up from the elevation is the project, past the container level that
                // GetElevation also walks through.
                ProjectId = elevation.CoreObject.Parent.Parent.Info.Guid;
            }

            return true;
        }

        /// <summary>
        /// Searches the project's containers in order, and within each container its elevations.
        /// The first container that holds a match ends the search, and within that container the
        /// last matching elevation wins. Matches in the recycle bin are skipped. The caller owns
        /// the result and disposes it.
        /// </summary>
        private ICoreObjectResult<IElevationUi> GetElevation(IProjectUi project, Guid elevationId)
        {
            ICoreObjectResult<IElevationUi> foundElev = null;
            // A failed child lookup on the project means no elevation, the same result as not
            // found.
            var containers = project.GetChildren();
            if (containers.OperationCode != OperationCode.Success)
            {
                return null;
            }
            // A container whose child lookup fails is skipped and the next one is searched.
            foreach (var container in containers.CoreObjectResults)
            {
                var elevations = container.CoreObject.GetChildren();
                if (elevations.OperationCode == OperationCode.Success)
                {
                    foreach (var elevation in elevations.CoreObjectResults)
                    {
                        // Elevations in the recycle bin are treated like non-matches, so an
                        // elevation in the bin is never returned.
                        if (elevation.CoreObject.Info.IsInRecycleBin || (elevation.CoreObject.Info.Guid != elevationId))
                        {
                            Dispose(elevation);
                        }
                        else
                        {
                            // Kept instead of disposed; it is returned once the loop over this
                            // container ends.
                            foundElev = elevation;
                        }
                    }
                    // Stops at the first container that held the elevation, so later containers
                    // are not searched.
                    if (foundElev != null)
                    {
                        return foundElev;
                    }
                    else
                    {
                        // The children result of a container without a match is passed to Dispose
                        // before the next container.
                        Dispose(elevations);
                    }
                }
            }
            // Reached when no container holds a usable elevation with that GUID.
            return null;
        }

        /// <summary>
        /// Import a Elevation out of LogiKal as LogiElevation - returns null if import didnt succeed
        /// </summary>
        /// <param name="projectId">ProjectGuid to localize the selected ElevationGuid</param>
        /// <param name="elevationId">ElevationGuid to be imported</param>
        /// <param name="existingParts"></param>
        /// <param name="outputPath">Path where the ILogiProfile-file should be imported</param>
        /// <returns>PriberenLogiElevation with its Variants</returns>
        public ILogiElevation ImportElevation(Guid projectId, Guid elevationId, ICollection<BarPartDefinition> existingParts = null, string outputPath = null)
        {
            // Returns null with no login; every failure below also returns null, and exceptions
            // are logged and turned into null.
            if (_LoginScopeUi == null)
            {
                return null;
            }

            try
            {
                // Resolution order: project by GUID, elevation within the project, then a 3D
                // check, then the 3D data.
                using (ICoreObjectHierarchyResult<IProjectUi> project = _LoginScopeUi.CoreObject.GetProjectByGuid(projectId))
                {
                    if (project.OperationCode != OperationCode.Success)
                    {
                        return null;
                    }

                    // Disposed by the using once the stream has been written to the file.
                    using (var elev = GetElevation(project.CoreObject, elevationId))
                    {
                        if (elev == null)
                        {
                            return null;
                        }

                        var customParams = new Dictionary<string, object>();

                        // The same empty parameter dictionary is used for the CanGet3D check and
                        // the Get3D call.
                        using (var canShow = elev.CoreObject.CanGet3D(customParams))
                        {
                            if (canShow.OperationCode != OperationCode.Success)
                            {
                                return null;
                            }
                        }

                        // The 3D stream is requested only after CanGet3D succeeded.
                        using (var elevationData = elev.CoreObject.Get3D(customParams))
                        {
                            if (elevationData.OperationCode != OperationCode.Success)
                            {
                                return null;
                            }

                            // The default path is the same profile XML path that the profile
                            // imports use, so each call overwrites the last file.
                            if (outputPath == null)
                            {
                                outputPath = _Environment.LogiProfFilePath;
                            }
                            // The old file is deleted so that leftover bytes from a longer earlier
                            // file cannot remain after the shorter new data.
                            if (File.Exists(outputPath))
                            {
                                File.Delete(outputPath);
                            }

                            // Written and closed before parsing, so XmlParser reads the complete
                            // data from disk.
                            var profileFile = File.OpenWrite(outputPath);
                            profileFile.Position = 0;
                            // Copies the stream from its current position to the end into the
                            // file.
                            elevationData.Stream.CopyTo(profileFile);

                            profileFile.Flush();
                            profileFile.Close();
                        }
                    }

                    // Parsed with the identity matrix, so the coordinates stay as LogiKal wrote
                    // them; the project GUID is passed on for the elevation's ProjGuid.
                    return XmlParser.LogiImportElevationXml(projectId, existingParts, outputPath, Matrix3D.Identity);
                }
            }
            catch (Exception exc)
            {
                // Any exception from the API, the file work or parsing is logged and null is
                // returned, so callers cannot tell the causes apart.
                ExceptionLogger.logException(exc);
                return null;
            }
        }

        /// <summary>
        /// Turns the machining points, taken as centimetres, into the extrusion depth in
        /// millimetres. Example: P0 (0,0,0) and P1 (0,0,2.5) give 2.5 cm, which is 25 mm for a
        /// drill.
        /// </summary>
        private static Millimeter CreateExtrudeLength(ILogiMachining machining)
        {
            // Notch and rectangle types measure to P2; every other type measures to P1.
            if (machining.Type == "S" || machining.Type == "R")
            {
                // for the notch segment it is measured from the border of the profile to the opposite line of P2
                return Centimeter.ToMillimeter(machining.P0.DistanceTo(machining.P2));
            }
            else
            {
                // for the drill and long hole and other we measure out to P1
                return Centimeter.ToMillimeter(machining.P0.DistanceTo(machining.P1));
            }
        }

        /// <summary>
        /// Builds a circle of the given diameter around the local origin. Example: 8 mm becomes 0.8
        /// cm and a radius of 0.4, with both arcs running between (-0.4,0) and (0.4,0).
        /// </summary>
        private static MaterialRegion CreateDrillGeometry(Millimeter diameter)
        {
            // Converted to centimetres because the 2D profile geometry here is built in centimetre
            // units.
            double radius = diameter.ToCentimeter().Value / 2.0;

            // Two arcs with the same endpoints but opposite last arguments give the two halves of
            // the circle.
            return MaterialRegion
                .ToMaterialRegion(new List<ISegment2D>
                {
                    new Arc2D(new Point2D(-radius, 0), new Point2D(radius, 0), 1),
                    new Arc2D(new Point2D(-radius, 0), new Point2D(radius, 0), -1),
                });
        }

        /// <summary>
        /// Builds a slot centred on the origin: straight edges of length width minus height, with
        /// round ends of radius height/2. Every corner is then rotated by rotAngle.
        /// </summary>
        private static MaterialRegion CreateLongHoleGeometry(Centimeter width, Centimeter height, double rotAngle)
        {
            var rotationMatrix = Matrix2D.CreateRotation(rotAngle);

            // Example: width 3 and height 1 give control X values of -1 and 1, so the straight
            // edges run from -1 to 1 at y = -0.5 and y = 0.5.
            double controlX1 = -width.Value / 2.0 + height.Value / 2.0;
            double controlX2 = width.Value / 2.0 - height.Value / 2.0;

            // The points go around the slot in order: bottom-left, bottom-right, top-right,
            // top-left.
            var p1 = new Point2D(controlX1, -height.Value / 2.0);
            var p2 = new Point2D(controlX2, -height.Value / 2.0);
            var p3 = new Point2D(controlX2, height.Value / 2.0);
            var p4 = new Point2D(controlX1, height.Value / 2.0);

            // Points are rotated one by one before the segments are built, so the arcs join the
            // rotated line ends.
            var segments = new List<ISegment2D>
            {
                new LineSegment2D(p1.Transformed(rotationMatrix), p2.Transformed(rotationMatrix)),
                new Arc2D(p2.Transformed(rotationMatrix), p3.Transformed(rotationMatrix), 1),
                new LineSegment2D(p3.Transformed(rotationMatrix), p4.Transformed(rotationMatrix)),
                new Arc2D(p4.Transformed(rotationMatrix), p1.Transformed(rotationMatrix), 1),
            };

            return MaterialRegion.ToMaterialRegion(segments);
        }

        /// <summary>
        /// Builds a rectangle of width by height centred on the origin, with quarter-arc corners
        /// when cornerRadius is above zero, and then rotates it by rotAngle.
        /// </summary>
        private static MaterialRegion CreateRectangleGeometry(Centimeter width, Centimeter height, double rotAngle, Centimeter cornerRadius)
        {
            // Example: width 4, height 2 and radius 0.5 give xMinCR -1.5, xMaxCR 1.5, yMinCR -0.5
            // and yMaxCR 0.5.
            double xMin = -width.Value / 2.0;
            double xMax = width.Value / 2.0;
            double xMinCR = (-width.Value / 2.0) + cornerRadius.Value;
            double xMaxCR = (width.Value / 2.0) - cornerRadius.Value;

            double yMinCR = (-height.Value / 2.0) + cornerRadius.Value;
            double yMaxCR = (height.Value / 2.0) - cornerRadius.Value;
            double yMax = height.Value / 2.0;
            double yMin = -height.Value / 2.0;

            MaterialRegion geometry;

            // A radius of zero or less uses plain corners, so a negative radius never builds arcs.
            if (cornerRadius.Value > 0)
            {
                // The rounded outline starts on the top edge and runs to the right, down, left and
                // up, with each corner a quarter arc of sweep -π/2.
                geometry = MaterialRegion.ToMaterialRegion(new List<ISegment2D>
                {
                    new LineSegment2D(new Point2D(xMinCR, yMax), new Point2D(xMaxCR, yMax)),
                    Arc2D.FromStartEndSweep(new Point2D(xMaxCR, yMax), new Point2D(xMax, yMaxCR), -(Math.PI / 2.0)),
                    new LineSegment2D(new Point2D(xMax, yMaxCR), new Point2D(xMax, yMinCR)),
                    Arc2D.FromStartEndSweep(new Point2D(xMax, yMinCR), new Point2D(xMaxCR, yMin), -(Math.PI / 2.0)),
                    new LineSegment2D(new Point2D(xMaxCR, yMin), new Point2D(xMinCR, yMin)),
                    Arc2D.FromStartEndSweep(new Point2D(xMinCR, yMin), new Point2D(xMin, yMinCR), -(Math.PI / 2.0)),
                    new LineSegment2D(new Point2D(xMin, yMinCR), new Point2D(xMin, yMaxCR)),
                    Arc2D.FromStartEndSweep(new Point2D(xMin, yMaxCR), new Point2D(xMinCR, yMax), -(Math.PI / 2.0))
                });
            }
            else
            {
                // The sharp outline starts at the bottom-left corner and runs counter-clockwise.
                geometry = MaterialRegion.ToMaterialRegion(new List<ISegment2D>
                {
                    new LineSegment2D(new Point2D(xMin, yMin), new Point2D(xMax, yMin)),
                    new LineSegment2D(new Point2D(xMax, yMin), new Point2D(xMax, yMax)),
                    new LineSegment2D(new Point2D(xMax, yMax), new Point2D(xMin, yMax)),
                    new LineSegment2D(new Point2D(xMin, yMax), new Point2D(xMin, yMin))
                });
            }

            // Rotation is applied to the finished region, unlike the slot, whose points are
            // rotated one by one.
            Matrix2D rotationMatrix = Matrix2D.CreateRotation(rotAngle);
            geometry.Transform(rotationMatrix);

            return geometry;
        }

        /// <summary>
        /// An axis-aligned rectangle centred on the origin, rotated by rotationAngle; the width and
        /// height come in raw, without any unit conversion.
        /// </summary>
        private static MaterialRegion CreateNotchGeometry(double width, double height, double rotationAngle)
        {
            // Example: width 2 and height 1 give corners at (±1, ±0.5).
            var geometry = MaterialRegion.ToMaterialRegion(new List<ISegment2D>
            {
                new LineSegment2D(new Point2D(-width / 2, -height / 2), new Point2D(width / 2, -height / 2)),
                new LineSegment2D(new Point2D(width / 2, -height / 2), new Point2D(width / 2, height / 2)),
                new LineSegment2D(new Point2D(width / 2, height / 2), new Point2D(-width / 2, height / 2)),
                new LineSegment2D(new Point2D(-width / 2, height / 2), new Point2D(-width / 2, -height / 2))
            });

            // The same rotation step as CreateRectangleGeometry, about the region's centre at the
            // origin.
            Matrix2D rotationMatrix = Matrix2D.CreateRotation(rotationAngle);
            geometry.Transform(rotationMatrix);

            return geometry;
        }

        /// <summary>
        /// Returns Guid.Empty when not logged in, when the project or elevation cannot be found, or
        /// when the elevation is in the recycle bin. Import and creation use it as the element's
        /// version id.
        /// </summary>
        public Guid GetElevationVersionGUID(Guid projectId, Guid elevationId)
        {
            if (_LoginScopeUi == null)
            {
                return Guid.Empty;
            }

            using (ICoreObjectHierarchyResult<IProjectUi> project = _LoginScopeUi.CoreObject.GetProjectByGuid(projectId))
            {
                if (project.OperationCode != OperationCode.Success)
                {
                    return Guid.Empty;
                }

                using (ICoreObjectResult<IElevationUi> targetElevation = GetElevation(project.CoreObject, elevationId))
                {
                    // A found elevation whose own operation code is not Success counts as missing.
                    if (targetElevation == null || (targetElevation.OperationCode != OperationCode.Success))
                    {
                        return Guid.Empty;
                    }

                    // Elevations in the recycle bin give Guid.Empty, like a missing one.
                    if (targetElevation.CoreObject.Info.IsInRecycleBin)
                    {
                        return Guid.Empty;
                    }

                    // VersionGuid, not Guid, is returned, so callers can compare it across
                    // imports.
                    return targetElevation.CoreObject.Info.VersionGuid;
                }
            }
        }

        /// <summary>
        /// Returns true once the element is a LogiKal element, even if the import inside it fails
        /// and yields 0.
        /// </summary>
        public bool UpdateElevation(IElement elevation, ICollection<BarPartDefinition> existingParts = null)
        {
            // IsLogiKalElement guards the cast below, so ExternalData can be read as
            // LogiElementDefinitionData.
            if (elevation == null || !ModelHelper.IsLogiKalElement(elevation))
            {
                return false;
            }

            // The project GUID comes from the element's stored data, and the element's own id is
            // used as the elevation GUID.
            ImportElevation(elevation,
                            (elevation.ExternalData as LogiElementDefinitionData).ProjectID.Value,
                            elevation.Id.Value, existingParts);

            // The amount that ImportElevation returns is not used.
            return true;
        }

        /// <summary>
        /// Lets the user move and edit the elevation in LogiKal, then imports it again into the
        /// element. Each failure is reported as its own EditResult value.
        /// </summary>
        public PRIBEREN.Model.Interfaces.EditResult EditElevation(IElement elevation, Region3D newBounds)
        {
            // The login, the element and its LogiKal data are all checked before the cast below.
            if (_LoginScopeUi == null || elevation == null || !ModelHelper.IsLogiKalElement(elevation))
            {
                return Model.Interfaces.EditResult.Fail;
            }
            // Taken here because it is needed both for the lookup and for the re-import after
            // editing.
            Guid projGuid = (elevation.ExternalData as LogiElementDefinitionData).ProjectID.Value;

            using (var project = _LoginScopeUi.CoreObject.GetProjectByGuid(projGuid))
            {
                if (project.OperationCode != OperationCode.Success)
                {
                    // A project that cannot be found is reported as NotLogiKalApi, not as Fail.
                    return Model.Interfaces.EditResult.NotLogiKalApi;
                }
                using (var elevUi = GetElevation(project.CoreObject, elevation.Id.Value))
                {
                    if (elevUi == null)
                    {
                        // Reported as ElementDefinition when the project exists but no elevation
                        // matches the element's id.
                        return Model.Interfaces.EditResult.ElementDefinition;
                    }

                    var logiUi = elevUi.CoreObject;

                    // First check if the movment in the new bounds is permitted
                    if (newBounds != null)
                    {
                        // With bounds given, the bounds pass runs first; a refusal there ends the
                        // edit before the normal edit window opens.
                        if (!EditLogiElevation(logiUi, newBounds))
                        {
                            // Movment in new Bounds not permitted
                            return Model.Interfaces.EditResult.Fail;
                        }
                    }
                    // Open Window wherein the user can edit stuff
                    if (!EditLogiElevation(logiUi, null))
                    {
                        // Editing stuff failed
                        return Model.Interfaces.EditResult.Fail;
                    }
                }
            }

            // Update the bounds and the instances
            ImportElevation(elevation, projGuid, elevation.Id.Value);

            // Success is returned whatever the re-import yields.
            return Model.Interfaces.EditResult.Success;
        }

        /// <summary>
        /// Fetches the elevation data from LogiKal and applies it to the element. It returns the
        /// elevation amount, or 0 when the import gives null.
        /// </summary>
        public int ImportElevation(IElement elevation, Guid projectId, Guid elevationId, ICollection<BarPartDefinition> existingParts = null)
        {
            // Reads the 3D data into the default profile XML path, since no outputPath is passed.
            var logiElevation = ImportElevation(projectId, elevationId, existingParts);

            if (logiElevation == null)
            {
                return 0;
            }

            // Uses the GUIDs of the parsed elevation; the static overload throws if this lookup
            // returns null.
            var elevData = GetElevationData(logiElevation.ProjGuid, logiElevation.ElevGuid);

            // Looked up after the import, so the stored version is the one the element now shows.
            var logiElevationVersionId = GetElevationVersionGUID(projectId, elevationId);

            // Hands over to the static overload, which needs no session.
            return ImportElevation(elevation, logiElevation, projectId, elevationId, logiElevationVersionId, elevData);
        }

        /// <summary>
        /// Applies the parsed elevation to the element between BeginUpdate and EndUpdate. It writes
        /// the comments, updates, adds or removes bars and panels, and rebuilds the stored origin
        /// ids. Bar and panel work is skipped when the hash checks say nothing changed. It throws
        /// if elevData or the element's LogiKal data is null.
        /// </summary>
        public static int ImportElevation(IElement elevation, ILogiElevation logiElevation, Guid projectId, Guid elevationId, Guid versionId, ILogiElevationInfo elevData)
        {
            // Everything up to EndUpdate is one update of the element; EndUpdate also stamps the
            // version id.
            elevation.BeginUpdate();

            // The comments hold four lines: the system, automatic and user descriptions, then the
            // user who made the last change, a comma and the change date.
            if (elevData != null)
            {
                elevation.Comments = elevData.SystemDescription + "\n" +
                        elevData.AutomaticDescription + "\n" +
                        elevData.UserDescription + "\n" +
                        elevData.ChangedByUser + ", " + elevData.ChangedDate.ToString();
            }
            else
            {
                // This throws after BeginUpdate has been called.
                throw new Exception("No LogiKal elevationInfo data");
            }

            // The element must carry LogiElementDefinitionData; its bar and panel origin ids drive
            // the matching below.
            var data = elevation.ExternalData as LogiElementDefinitionData
                ?? throw new Exception("No meta data");

            // store for the delete logic, a copy of current dictionary of the elevation's data in a list
            var oldBarOriginIds = data.BarOriginIds.Copy();
            // Filled by BarMapping with the ids the element holds after this import, keyed by bar
            // id.
            var barOriginIds = new Dictionary<BarID, List<Tuple<Guid, string>>>();

            // barsways
            if (!ElevationBarHashCheck(logiElevation, data.BarOriginIds))
            {
                // Declared outside the bar loop, so a bar that matches no axis uses the offset
                // left by the previous matched bar, or 0 before any.
                Millimeter extrudeOffset = new Millimeter(0);

                // Each bar is matched to the nearest entry in AxisList, then mapped to an existing
                // or new bar, placed, and given its cuts and machinings.
                foreach (var bar in logiElevation.Bars)
                {
                    // A copy of the bar's axis, used both to match it and, when nothing matches,
                    // as its route.
                    Axis barAxis = new Axis(bar.Axis.Start, bar.Axis.End, bar.Axis.Normal);

                    // Stays -1 when no axis in AxisList runs parallel to the bar within 1e-3,
                    // which sends the bar down the unmatched path.
                    int indexOfLusterWall = -1;
                    bool isInverted = false;
                    foreach (var barPart in bar.BarParts)
                    {
                        // Only main parts trigger the search; the search uses the bar's axis
                        // alone, so any number of main parts gives the same result.
                        if (barPart.IsMainPart)
                        {
                            // Distance is the sum of the two end-to-end gaps. Example: bar
                            // (0,0,0)-(100,0,0) against axis (1,0,0)-(101,0,0) gives 1+1 = 2.
                            double minDistance = double.MaxValue;
                            for (int i = 0; i < logiElevation.AxisList.Count; i++)
                            {
                                // A parallel axis in the same direction compares start with start
                                // and end with end.
                                if (barAxis.Direction.Equals(logiElevation.AxisList[i].Direction, roughness: 1e-3))
                                {
                                    double distance = barAxis.Start.DistanceTo(logiElevation.AxisList[i].Start)
                                                    + barAxis.End.DistanceTo(logiElevation.AxisList[i].End);
                                    if (distance < minDistance)
                                    {
                                        minDistance = distance;
                                        indexOfLusterWall = i;
                                        isInverted = false;
                                    }
                                }
                                else if (barAxis.Direction.Negated().Equals(logiElevation.AxisList[i].Direction, roughness: 1e-3))
                                {
                                    // For an opposite axis the ends are swapped: against axis
                                    // (100,0,0)-(0,0,0) the same bar scores 0+0 = 0, wins, and is
                                    // marked inverted.
                                    double distance = barAxis.End.DistanceTo(logiElevation.AxisList[i].Start)
                                                    + barAxis.Start.DistanceTo(logiElevation.AxisList[i].End);
                                    if (distance < minDistance)
                                    {
                                        minDistance = distance;
                                        indexOfLusterWall = i;
                                        isInverted = true;
                                    }
                                }
                            }
                        }
                    }

                    // Stays identity unless the bar was matched and the geometry is mirrored; it
                    // is the translation passed to AddLogiBarFeatures.
                    Matrix3D Mtx = Matrix3D.Identity;
                    var mirrorGeometryXY = false;
                    // Bounds facing +Z mark the mirrored case: bar normals are negated, the
                    // extrude offset flips sign, and cuts and machinings are shifted by the
                    // insertion height.
                    if (logiElevation.ObjectBoundsVecOut == Vector3D.ZAxis)
                    {
                        mirrorGeometryXY = true;
                    }
                    IBar target = null;
                    // An unmatched bar keeps its own axis as its route and gets no side offset,
                    // only the carried extrude offset.
                    if (indexOfLusterWall == -1)
                    {
                        // In the mirrored case only the normal is negated; the start and end stay
                        // the same.
                        if (mirrorGeometryXY)
                        {
                            Axis barAxisA = new Axis(barAxis.Start, barAxis.End, barAxis.Normal.Negated());
                            target = BarMapping(elevation, bar, barAxisA, oldBarOriginIds, barOriginIds);
                        }
                        else
                        {
                            target = BarMapping(elevation, bar, barAxis, oldBarOriginIds, barOriginIds);
                        }
                        // Side offset 0 and the current extrudeOffset, with no rotation, aligned
                        // to the start of the segment.
                        target.SetTransformation(AxisTransformOrientation.AxisTransformOrientationBeforeRotation, new Millimeter(0), extrudeOffset, new Radian(0), BarRotationAlignment.BarRotationAlignmentStartOfSegment);
                    }
                    else
                    {
                        // A matched bar takes its route from the axis it matched, not from its own
                        // axis, and the offset vector places the profile back where the bar was.
                        var logiAxis = logiElevation.AxisList[indexOfLusterWall];
                        Vector3D leftVector;
                        // Inverted matches run the route from the axis's end to its start, so its
                        // direction agrees with the bar.
                        if (isInverted)
                        {
                            Axis invertedAxis;
                            if (mirrorGeometryXY)
                            {
                                // Mirrored and inverted: reversed ends and a negated normal.
                                invertedAxis = new Axis(logiAxis.End, logiAxis.Start, logiAxis.Normal.Negated());
                            }
                            else
                            {
                                invertedAxis = new Axis(logiAxis.End, logiAxis.Start, logiAxis.Normal);
                            }
                            target = BarMapping(elevation, bar, invertedAxis, oldBarOriginIds, barOriginIds);
                            // Offset from the bar's end to the axis's start, because in the
                            // inverted case the bar's end lies at the axis's start.
                            leftVector = new Vector3D(logiAxis.Start.X - barAxis.End.X,
                                                      logiAxis.Start.Y - barAxis.End.Y,
                                                      logiAxis.Start.Z - barAxis.End.Z);
                        }
                        else
                        {
                            Axis noneInvertedAxis;
                            if (mirrorGeometryXY)
                            {
                                noneInvertedAxis = new Axis(logiAxis.Start, logiAxis.End, logiAxis.Normal.Negated());
                            }
                            else
                            {
                                noneInvertedAxis = new Axis(logiAxis.Start, logiAxis.End, logiAxis.Normal);
                            }
                            target = BarMapping(elevation, bar, noneInvertedAxis, oldBarOriginIds, barOriginIds);
                            // Offset from the bar's start to the axis's start.
                            leftVector = new Vector3D(logiAxis.Start.X - barAxis.Start.X,
                                                      logiAxis.Start.Y - barAxis.Start.Y,
                                                      logiAxis.Start.Z - barAxis.Start.Z);
                        }

                        // The Z part of the offset in centimetres, times 10 for millimetres.
                        // Example: 0.5 gives 5 mm.
                        extrudeOffset = new Millimeter(leftVector.Z * 10);
                        // When mirrored, the extrude offset is negated and the cut and machining
                        // geometry is raised by the insertion Z divided by 10.
                        if (mirrorGeometryXY)
                        {
                            extrudeOffset = -extrudeOffset;
                            // The insertion point's Z is divided by 10, the reverse of the factor
                            // 10 used for Millimeter values.
                            Mtx = Matrix3D.CreateTranslation(new Vector3D(0, 0, logiElevation.InsertionPoint.Z / 10));
                        }

                        // The side axis of the route is its normal crossed with its direction.
                        UnitVector3D axisX = target.Route.Normal.VectorProduct(target.Route.Direction);
                        // Projects the offset onto the side axis. Example: offset (0,2,0.5) and
                        // side axis (0,1,0) give 2, which is 20 mm.
                        double axisDistanceX = leftVector.ScalarProduct(axisX.AsVector());

                        // The side offset goes in with a positive sign here, while NewElevation
                        // passes its own projection negated.
                        target.SetTransformation(AxisTransformOrientation.AxisTransformOrientationBeforeRotation,
                                                 new Millimeter(axisDistanceX * 10), extrudeOffset,
                                                 new Radian(0), BarRotationAlignment.BarRotationAlignmentStartOfSegment);
                    }
                    // Machinings were cleared by BarMapping for reused bars, so the features added
                    // here replace the old ones.
                    AddLogiBarFeatures(bar, target, elevation, Mtx, mirrorGeometryXY);
                }

                // Removes the bars whose old entries were not claimed by BarMapping and whose part
                // GUIDs match no current bar.
                RemoveOldBars(logiElevation, elevation, oldBarOriginIds);
            }
            else
            {
                // Unchanged bars keep their stored ids, in the copied dictionary.
                barOriginIds = oldBarOriginIds;
            }

            // bars ways ends

            // panels
            var oldPanelOriginIds = data.PanelOriginIds.Copy();
            // Filled by PanelMapping with the panel ids after this import.
            var panelOriginIds = new Dictionary<PanelID, Tuple<Guid, string>>();

            if (!ElevationPanelHashCheck(logiElevation, data.PanelOriginIds))
            {
                // With no panels, nothing is mapped, but RemoveOldPanels below still removes every
                // stored panel.
                if (logiElevation.Panels.Count > 0)
                {
                    // The insertion height is applied to the panel outlines, divided by 10 like
                    // the bar translation.
                    double bottom = (logiElevation.InsertionPoint.Z);
                    foreach (var panel in logiElevation.Panels)
                    {
                        List<Loop3D> loops = new List<Loop3D>();
                        var steps = new List<NetMath.LineSegment3D>();

                        foreach(var segment in panel.Segments)
                        {
                            // Each edge is raised by the insertion height before the loop is
                            // built.
                            steps.Add(segment.Transformed(Matrix3D.CreateTranslation(new Vector3D(0, 0, bottom / 10))));
                        }                        

                        // Each panel gets one loop, built from its segments in the order they were
                        // given.
                        loops.Add(Loop3D.Create(steps));
                        // The region is built with the panel's own normal, and the same normal is
                        // used for the surface.
                        var region = Region3D.TryCreate(loops, panel.Normal);
                        PlanarSurface surface = new PlanarSurface(panel.Normal, region);
                        // Reuses the panel with the same GUID when the definition is equal, and
                        // adds a new one otherwise.
                        PanelMapping(elevation, panel, surface, oldPanelOriginIds, panelOriginIds);
                    }
                }
                // Every panel still listed as old after the mapping is removed from the element.
                RemoveOldPanels(logiElevation, elevation, oldPanelOriginIds);
            }
            else
            {
                // Unchanged panels keep their stored ids.
                panelOriginIds = oldPanelOriginIds;
            }

            // panels end

            // Logi Bounds saved in meta data
            elevation.ExternalData = new LogiElementDefinitionData(data.ProjectID, (int)elevData.Amount, elevData.Name,
                                                                data.HasExternalBounds, elevData.ChangedDate,
                                                                barOriginIds, panelOriginIds
                                                                );

            // The version id comes from the caller; a Guid.Empty from GetElevationVersionGUID is
            // stored as given.
            elevation.EndUpdate(ElementVersionID.Create(versionId));

            // The amount is returned as int, the same value just written into ExternalData.
            return (int)elevData.Amount;
        }

        /// <summary>
        /// Adds one start cut plane, one end cut plane and the notches to the bar for each part.
        /// The cut and machining points are moved by translationMtx first. isOutside marks the
        /// mirrored case, which flips the notch side and lowers notch origins back by the
        /// translation's Z.
        /// </summary>
        internal static void AddLogiBarFeatures(ILogiBar bar, IBar addedBar, IElement elevation, Matrix3D translationMtx, bool isOutside = false)
        {
            // Every part adds its own pair of cut planes and its own notches to the same bar, each
            // keyed by the part's CutClass.
            foreach (var part in bar.BarParts)
            {
                // Each part's StartCuts and EndCuts must hold at least three segments, because
                // indices 0 to 2 are read.
                var cutData = part.CutData;


                // workaround for startCut weirdness in LogiKal
                var startCutCenter = new BBox3D();
                // The plane's point is the centre of the box around every start-cut endpoint, not
                // one of the segment points.
                foreach (var start in cutData.StartCuts)
                {
                    startCutCenter.Add(start.StartPoint.Transformed(translationMtx));
                    startCutCenter.Add(start.EndPoint.Transformed(translationMtx));
                }
                // The box centre on each axis is (Min+Max)/2. Example: X from 2 to 6 gives 4.
                var startCutCenterPoint = new Point3D((startCutCenter.Min.X + startCutCenter.Max.X) / 2, (startCutCenter.Min.Y + startCutCenter.Max.Y) / 2, (startCutCenter.Min.Z + startCutCenter.Max.Z) / 2);
                // The plane normal comes from three points: the first segment's start and the ends
                // of the second and third.
                var p1 = cutData.StartCuts[0].StartPoint.Transformed(translationMtx);
                var p2 = cutData.StartCuts[1].EndPoint.Transformed(translationMtx);
                var p3 = cutData.StartCuts[2].EndPoint.Transformed(translationMtx);
                // The cross product of p1→p2 and p1→p3, normalised; the order of the points fixes
                // which way it faces.
                var planeNormal = ((p2.AsVector() - p1.AsVector()).VectorProduct(p3.AsVector() - p1.AsVector())).AsUnitVector();
                // Plane through the box centre, not through p1, with the normal computed from the
                // three points.
                var startCutPBP = new Plane(startCutCenterPoint, planeNormal);

                // The element creates the cut-plane tool, which the bar then references.
                var startCutPlane = elevation.CreateCutPlaneTool(startCutPBP);
                // The start cut is preserved only for parts whose profile axis is inverted, and
                // the end cut only for parts whose axis is not, so one end of the part is
                // preserved either way.
                var preserveStartCut = part.IsProfileAxisInverted ? true : false;

                // Millimeter.Null is passed as the cut's length value, with the part's cut class.
                var cutPlaneDataStart = new BarCutPlaneData(part.CutClass, Millimeter.Null, preserveStartCut);
                addedBar.SetCutPlane(startCutPlane, new List<BarCutPlaneData> { cutPlaneDataStart });

                //endcut
                var endCutCenter = new BBox3D();
                // Built the same way as the start plane, from the end cuts.
                foreach (var right in cutData.EndCuts)
                {
                    endCutCenter.Add(right.StartPoint.Transformed(translationMtx));
                    endCutCenter.Add(right.EndPoint.Transformed(translationMtx));
                }
                var cutCenterPoint = new Point3D((endCutCenter.Min.X + endCutCenter.Max.X) / 2, (endCutCenter.Min.Y + endCutCenter.Max.Y) / 2, (endCutCenter.Min.Z + endCutCenter.Max.Z) / 2);
                // The same three-point rule as the start cut, on the end cuts.
                var p1End = cutData.EndCuts[0].StartPoint.Transformed(translationMtx);
                var p2End = cutData.EndCuts[1].EndPoint.Transformed(translationMtx);
                var p3End = cutData.EndCuts[2].EndPoint.Transformed(translationMtx);
                var planeNormalEnd = ((p2End.AsVector() - p1End.AsVector()).VectorProduct(p3End.AsVector() - p1End.AsVector())).AsUnitVector();
                Plane endCutPlane = new Plane(cutCenterPoint, planeNormalEnd);
                var endCutPlaneBP = elevation.CreateCutPlaneTool(endCutPlane);
                // Reuses preserveStartCut as the end flag, set to the opposite of the start case.
                if (part.IsProfileAxisInverted)
                {
                    preserveStartCut = false;
                }
                else
                {
                    preserveStartCut = true;
                }
                // The end cut uses the same cut class as the start cut.
                var cutPlandeDataEnd = new BarCutPlaneData(part.CutClass, Millimeter.Null, preserveStartCut);

                addedBar.SetCutPlane(endCutPlaneBP, new List<BarCutPlaneData> { cutPlandeDataEnd });

                // Machining
                foreach (var machining in part.MachiningData)
                {
                    // The notch direction. For notches it is ±Z depending on side; for other types
                    // it points from P1 to P0.
                    Vector3D nz;

                    // All four points are moved by the translation, so the box and origin below
                    // are in the translated frame.
                    Point3D p1M = machining.P0.Transformed(translationMtx);
                    Point3D p2M = machining.P1.Transformed(translationMtx);
                    Point3D p3M = machining.P2.Transformed(translationMtx);
                    Point3D p4M = machining.P3.Transformed(translationMtx);

                    // Used only by notches, where it sets the origin and later the notch size.
                    var geoBBox = new BBox3D();
                    Point3D originPoint;

                    // Notches take their origin from the centre of the box around all four points,
                    // set on whichever Z face lies on the side being cut.
                    if (machining.Type == "S")
                    {
                        // get all points
                        geoBBox = new BBox3D();
                        geoBBox.Add(p1M);
                        geoBBox.Add(p2M);
                        geoBBox.Add(p3M);
                        geoBBox.Add(p4M);

                        // calculate updated nz
                        if (geoBBox.Max.Z > 0)
                        {
                            // Example: box X 0..4, Y 0..2, Z -1..3 inside the elevation gives
                            // origin (2,1,-1) with +Z; mirrored, it gives (2,1,3) with -Z.
                            if (isOutside)
                            {
                                originPoint = new Point3D(geoBBox.Max.X - (geoBBox.Max.X - geoBBox.Min.X) / 2, geoBBox.Max.Y - (geoBBox.Max.Y - geoBBox.Min.Y) / 2, geoBBox.Max.Z);
                                nz = Vector3D.ZAxis.Negated();
                            }
                            else
                            {
                                originPoint = new Point3D(geoBBox.Max.X - (geoBBox.Max.X - geoBBox.Min.X) / 2, geoBBox.Max.Y - (geoBBox.Max.Y - geoBBox.Min.Y) / 2, geoBBox.Min.Z);
                                nz = Vector3D.ZAxis;
                            }
                        }
                        else
                        {
                            // When the box lies entirely at or below Z 0, the faces swap compared
                            // with the case above.
                            if (isOutside)
                            {
                                originPoint = new Point3D(geoBBox.Max.X - (geoBBox.Max.X - geoBBox.Min.X) / 2, geoBBox.Max.Y - (geoBBox.Max.Y - geoBBox.Min.Y) / 2, geoBBox.Min.Z);
                                nz = Vector3D.ZAxis;
                            }
                            else
                            {
                                originPoint = new Point3D(geoBBox.Max.X - (geoBBox.Max.X - geoBBox.Min.X) / 2, geoBBox.Max.Y - (geoBBox.Max.Y - geoBBox.Min.Y) / 2, geoBBox.Max.Z);
                                nz = Vector3D.ZAxis.Negated();
                            }
                        }
                    }
                    else
                    {
                        // Every other type uses P1 as the origin and the direction from P1 to P0
                        // as the notch axis.
                        originPoint = p2M;
                        // Not normalised yet; the normalisation below also covers the ±Z notch
                        // case.
                        nz = p1M.AsVector() - p2M.AsVector();
                    }

                    // In the mirrored case the origin is lowered by the translation's Z, so it
                    // goes back to the bar's untranslated height.
                    if (isOutside)
                    {
                        // Only Z changes; the translation does not touch X and Y.
                        originPoint = new Point3D(originPoint.X, originPoint.Y, originPoint.Z - translationMtx.Origin.Z);
                    }

                    // Normalised here so that the local frame below has a unit notch axis.
                    nz = nz.Normalized();

                    // The bar's route direction is the local X column, so the frame follows the
                    // bar whatever the machining type.
                    UnitVector3D nx = addedBar.Route.Direction;
                    // The third axis is nz crossed with nx, which completes the frame.
                    Vector3D ny = nz.VectorProduct(nx.AsVector());

                    // matrix to transform to bar coordinate system
                    Matrix3D localSystem = new Matrix3D(originPoint, ny, nx.AsVector(), nz);

                    // Stays null only on the default branch, which skips SetNotch.
                    CutClassNotchSimpleParameters prm = null;
                    // The type is a single-letter code from the machining data; each code builds
                    // its own outline in the local frame.
                    switch (machining.Type)
                    {
                        // Circles and round holes both become a drill outline of the machining
                        // diameter.
                        case "C": // circle
                            prm = new CutClassNotchSimpleParameters(part.CutClass, localSystem, CreateDrillGeometry(machining.Diameter), CreateExtrudeLength(machining));
                            break;

                        // Built the same way as "C".
                        case "D": // round
                            prm = new CutClassNotchSimpleParameters(part.CutClass, localSystem, CreateDrillGeometry(machining.Diameter), CreateExtrudeLength(machining));
                            break;

                        // The slot angle comes from the line P0 to P2 mapped through the inverted
                        // local frame and measured against the X axis.
                        case "L": // long hole
                            // localSystem.Inverted() brings world points into the frame, so the
                            // angle is measured in the frame's own plane.
                            var tp1 = p1M.Transformed(localSystem.Inverted());
                            var tp3 = p3M.Transformed(localSystem.Inverted());

                            // Normalised before AngleTo, although only its direction matters for
                            // the angle.
                            var m = (tp3.AsVector() - tp1.AsVector());
                            m = m.Normalized();
                            // The angle to the X axis becomes the slot's rotation about its
                            // centre.
                            var a = m.AngleTo(Vector3D.XAxis);

                            // Width and height are converted to centimetres before the geometry is
                            // built; the depth goes to P1.
                            prm = new CutClassNotchSimpleParameters(part.CutClass, localSystem, CreateLongHoleGeometry(machining.Width.ToCentimeter(), machining.Height.ToCentimeter(), a), CreateExtrudeLength(machining));
                            break;

                        // The same angle rule as the slot, plus the corner radius; the depth goes
                        // to P2 because the type is R.
                        case "R": // rectangle
                            var rp1 = p1M.Transformed(localSystem.Inverted());
                            var rp3 = p3M.Transformed(localSystem.Inverted());

                            var n = (rp3.AsVector() - rp1.AsVector());
                            n = n.Normalized();
                            // Example: a mapped vector (0,1,0) gives an angle of π/2 to the X
                            // axis, so the rectangle is turned a quarter turn.
                            var b = n.AngleTo(Vector3D.XAxis);

                            prm = new CutClassNotchSimpleParameters(part.CutClass, localSystem, CreateRectangleGeometry(machining.Width.ToCentimeter(), machining.Height.ToCentimeter(), b, machining.CornerRadius.ToCentimeter()), CreateExtrudeLength(machining));
                            break;

                        // Notches use the bar's own axis direction against P0→P1 in the frame, and
                        // their size comes from the world box around the four points.
                        case "S": // notch
                            var sp1 = p1M.Transformed(localSystem.Inverted());
                            var sp2 = p2M.Transformed(localSystem.Inverted());

                            // The notch angle uses P0 and P1, unlike the slot and rectangle, which
                            // use P0 and P2.
                            var o = (sp2.AsVector() - sp1.AsVector());
                            o = o.Normalized();
                            // bar.Axis is the parsed, untranslated axis, compared here with the
                            // mapped vector.
                            var c = bar.Axis.Direction.AsVector().AngleTo(o);

                            // The width and height of the box in X and Y are passed in as they
                            // are.
                            prm = new CutClassNotchSimpleParameters(part.CutClass, localSystem, CreateNotchGeometry(geoBBox.Max.X - geoBBox.Min.X, geoBBox.Max.Y - geoBBox.Min.Y, c), CreateExtrudeLength(machining));

                            break;

                        // An unknown code skips this machining; continue goes to the next
                        // machining, not out of the switch.
                        default:
                            continue;
                    }
                    // Each notch goes in alone, keyed by the part's cut class, through one
                    // SetNotch call.
                    BarNotchSimpleParameters notPrm = new BarNotchSimpleParameters(new Dictionary<CutClassData, CutClassNotchSimpleParameters>
                    {
                        { part.CutClass, prm }
                    });

                    // Called once per machining, so a part with three drills makes three calls.
                    addedBar.SetNotch(notPrm);
                }
            }
        }

        #region Creation of new Elevation

        /// <summary>
        /// Returns the project's next free position number as text, or an empty string when not
        /// logged in, when the project is missing, or when either call fails.
        /// </summary>
        public string GetNextFreePosition(Guid projGuid)
        {
            // Starts empty, so any failure path ends with "".
            string xmlString = "";
            if (_LoginScopeUi == null)
            {
                return "";
            }

            using (var project = _LoginScopeUi.CoreObject.GetProjectByGuid(projGuid))
            {
                if (project.OperationCode != OperationCode.Success)
                {
                    return "";
                }

                // The Can check runs first; GetNextPositionNumber is only called after it
                // succeeded.
                using (var op = project.CoreObject.CanGetNextPositionNumber())
                {
                    if (op.OperationCode != OperationCode.Success)
                    {
                        return "";
                    }

                    // Both results are disposed by their using blocks before the value is
                    // returned.
                    using (var nextFreePosition = project.CoreObject.GetNextPositionNumber())
                    {
                        if (nextFreePosition.OperationCode != OperationCode.Success)
                        {
                            return "";
                        }
                        // Value is copied out before the result is disposed.
                        xmlString = nextFreePosition.Value;
                    }
                }
            }

            return xmlString;
        }

        /// <summary>
        /// Creates a new elevation in LogiKal from the element's surface outline. Each returned bar
        /// is then placed on the matching outline segment. Bars without a match are placed at their
        /// own position, and panels are added. The element's ids, comments and version are rebuilt
        /// from the result.
        /// </summary>
        public Guid NewElevation(IElement elevation, IPlanarSurface surface, ICollection<BarPartDefinition> existingParts = null)
        {
            // No element data means no project GUID, so Guid.Empty is returned before anything is
            // created.
            LogiElementDefinitionData data = elevation.ExternalData as LogiElementDefinitionData;
            if (data == null)
            {
                return Guid.Empty;
            }

            // These segments are both sent to LogiKal as the bounds and searched below to place
            // each returned bar.
            var segments = surface.Geometry.GetSegments().ToList();
            var bounds = new BBox3D();
            foreach (var segment in segments)
            {
                bounds.Add(segment.StartPoint);
                bounds.Add(segment.EndPoint);
            }

            // data.Position is passed as both the elevation name and its description, with the
            // stored amount.
            var logiElevation = NewElevation(data.ProjectID.Value, segments, data.Position, data.Position, data.Amount);

            if (logiElevation == null)
            {
                return Guid.Empty;
            }

            // BeginUpdate comes only after creation succeeded; an earlier failure leaves the
            // element untouched.
            elevation.BeginUpdate();
            var newBarOriginIds = new Dictionary<BarID, List<Tuple<Guid, string>>>();
            var newPanelOriginIds = new Dictionary<PanelID, Tuple<Guid, string>>();

            // Both ends of a bar's axis must lie closer than 30 in XY to a segment's ends for a
            // match. Example: gaps of 12 and 25 match; 12 and 31 do not.
            int neighborhoodRange = (int)30.0;
            // Kept across bars, so unmatched bars, placed after this loop, take the offset of the
            // last matched bar, or 0 when none matched.
            double platBarExtrudeOffset = 0;
            // Indices of bars with no matching segment, placed in a second pass.
            var unusedLogiBarIndices = new List<int>();
            // Each bar is matched by its main parts, against the segments in order.
            for (int barIndex = 0; barIndex < logiElevation.Bars.Count; barIndex++)
            {
                int bestMatchIndex = -1;
                bool inverted = false;
                // Only main parts trigger the search; with no main part the bar stays unmatched.
                foreach (var barPart in logiElevation.Bars[barIndex].BarParts)
                {
                    if (barPart.IsMainPart)
                    {
                        // Only X and Y are compared; heights are ignored for matching.
                        var p_1 = new Point2D(logiElevation.Bars[barIndex].Axis.Start.X, logiElevation.Bars[barIndex].Axis.Start.Y);
                        var p_2 = new Point2D(logiElevation.Bars[barIndex].Axis.End.X, logiElevation.Bars[barIndex].Axis.End.Y);

                        // The first segment within range wins, not the nearest one.
                        for (int i = 0; i < segments.Count; i++)
                        {
                            var testInverted = false;

                            // A segment that is neither parallel nor antiparallel within 1e-3 is
                            // skipped.
                            if (!logiElevation.Bars[barIndex].Axis.Direction.Equals(segments[i].Direction, roughness: 1e-3))
                            {
                                if (!logiElevation.Bars[barIndex].Axis.Direction.Negated().Equals(segments[i].Direction, roughness: 1e-3))
                                {
                                    continue;
                                }
                                // Antiparallel segments are compared with their ends swapped and,
                                // if they match, the bar's axis is flipped.
                                testInverted = true;
                            }

                            double distStart = double.MaxValue;
                            double distEnd = double.MaxValue;
                            var p1_2d = new Point2D(segments[i].StartPoint.X, segments[i].StartPoint.Y);
                            var p2_2d = new Point2D(segments[i].EndPoint.X, segments[i].EndPoint.Y);
                            if (!testInverted)
                            {
                                distStart = p1_2d.DistanceTo(p_1);
                                distEnd = p2_2d.DistanceTo(p_2);
                            }
                            else
                            {
                                // Inverted case: the segment's end is compared with the bar's
                                // start and the segment's start with the bar's end.
                                distStart = p2_2d.DistanceTo(p_1);
                                distEnd = p1_2d.DistanceTo(p_2);
                            }
                            // Both gaps must be below the range; the comparison is strict, so a
                            // gap of exactly 30 fails.
                            if ((distStart < neighborhoodRange) && (distEnd < neighborhoodRange))
                            {
                                bestMatchIndex = i;
                                inverted = testInverted;
                                // Leaves the segment loop only; the outer loop over parts goes on,
                                // and a later main part can replace the match.
                                break;
                            }
                        }
                    }
                }
                // Mapping der ID's zu nichts unmöglich, alle Bars werden neu angelegt
                if (bestMatchIndex == -1)
                {
                    // Skips the placement for now; these bars are added after all matches are
                    // done.
                    unusedLogiBarIndices.Add(barIndex);
                    continue;
                }

                var p1_3d = new Vector3D(segments[bestMatchIndex].StartPoint.X, segments[bestMatchIndex].StartPoint.Y, segments[bestMatchIndex].StartPoint.Z);
                var p2_3d = new Vector3D(segments[bestMatchIndex].EndPoint.X, segments[bestMatchIndex].EndPoint.Y, segments[bestMatchIndex].EndPoint.Z);
                Axis barAxis;
                // The bar's route follows the element's segment, flipped when matched
                // antiparallel, with the surface normal as its normal.
                if (inverted)
                {
                    barAxis = new Axis(p2_3d.AsPoint(), p1_3d.AsPoint(), surface.Normal);
                }
                else
                {
                    barAxis = new Axis(p1_3d.AsPoint(), p2_3d.AsPoint(), surface.Normal);
                }

                // A new bar is added for every bar in the returned elevation; no existing bar is
                // reused here.
                IBar platBar = elevation.AddBar(barAxis, new BarVariantDefinition(logiElevation.Bars[barIndex].BarDefinition));

                // The returned bar's start is where the profile should sit, relative to the
                // segment it now follows.
                Point3D mainPoint = logiElevation.Bars[barIndex].Axis.Start;

                // Example: a bar starting at Z 2 on a segment at Z 0 gives 2, which is an extrude
                // offset of 20 mm.
                platBarExtrudeOffset = mainPoint.Z - barAxis.Start.Z;
                var leftVector = new Vector3D(mainPoint.X - barAxis.Start.X, mainPoint.Y - barAxis.Start.Y, platBarExtrudeOffset);

                // The side axis is the route normal crossed with its direction, the same rule as
                // in ImportElevation.
                UnitVector3D axisX = platBar.Route.Normal.VectorProduct(platBar.Route.Direction);
                double axisDistanceX = leftVector.ScalarProduct(axisX.AsVector());
                // The side offset is the negated projection. Example: a projection of -1.5 gives
                // 15 mm.
                platBar.SetTransformation(AxisTransformOrientation.AxisTransformOrientationBeforeRotation, new Millimeter(-axisDistanceX * 10), new Millimeter(platBarExtrudeOffset * 10), new Radian(0), BarRotationAlignment.BarRotationAlignmentStartOfSegment);

                // Each part's GUID and hash are recorded, so the next import can map the bar and
                // run the hash check.
                var barParts = new List<Tuple<Guid, string>>();
                foreach (var barPart in logiElevation.Bars[barIndex].BarParts)
                {
                    barParts.Add(Tuple.Create(barPart.Guid, barPart.ProfileXmlHash));
                }
                // Keyed by the new bar's id, the same shape that BarMapping fills on import.
                newBarOriginIds.Add(platBar.Id, barParts);

                // Cuts and machinings are added without translation or mirroring, unlike the
                // mirrored import path.
                AddLogiBarFeatures(logiElevation.Bars[barIndex], platBar, elevation, Matrix3D.Identity);
            }
            // Unmatched bars are placed at their own XY plus the shift fields, with Z set to 0 and
            // the carried extrude offset.
            foreach (int i in unusedLogiBarIndices)
            {
                var seg = new NetMath.LineSegment3D(logiElevation.Bars[i].Axis.Start, logiElevation.Bars[i].Axis.End);
                // Only the XY of the returned axis is kept; Z is forced to 0 at both ends.
                Axis barAxis = new Axis(new Point3D(seg.StartPoint.X + _LOGI_NEW_ELEV_WEATHER_SHIFT_X, seg.StartPoint.Y + _LOGI_NEW_ELEV_WEATHER_SHIFT_Y, 0),
                                        new Point3D(seg.EndPoint.X + _LOGI_NEW_ELEV_WEATHER_SHIFT_X, seg.EndPoint.Y + _LOGI_NEW_ELEV_WEATHER_SHIFT_Y, 0),
                                        surface.Normal);

                IBar platBar = elevation.AddBar(barAxis, new BarVariantDefinition(logiElevation.Bars[i].BarDefinition));
                // No side offset, only the extrude offset carried over from the last matched bar.
                platBar.SetTransformation(AxisTransformOrientation.AxisTransformOrientationBeforeRotation, new Millimeter(0), new Millimeter(platBarExtrudeOffset * 10), new Radian(0), BarRotationAlignment.BarRotationAlignmentStartOfSegment);

                var barParts = new List<Tuple<Guid, string>>();
                foreach (var barPart in logiElevation.Bars[i].BarParts)
                {
                    barParts.Add(Tuple.Create(barPart.Guid, barPart.ProfileXmlHash));
                }
                newBarOriginIds.Add(platBar.Id, barParts);

                AddLogiBarFeatures(logiElevation.Bars[i], platBar, elevation, Matrix3D.Identity);
            }
            // Panels are added without matching, each raised by the insertion height divided by 10
            // as on import.
            foreach (var panel in logiElevation.Panels)
            {
                var steps = new List<NetMath.LineSegment3D>();
                foreach (var segment in panel.Segments)
                {
                    // The same translation as in the static ImportElevation, so a later re-import
                    // produces equal surfaces.
                    steps.Add(segment.Transformed(Matrix3D.CreateTranslation(new Vector3D(0, 0, logiElevation.InsertionPoint.Z / 10))));
                }
                var loop = Loop3D.Create(steps);
                var region = Region3D.TryCreate(new List<Loop3D>() { loop }, panel.Normal);
                PlanarSurface surface2 = new PlanarSurface(panel.Normal, region);
                // Always a new panel; the element gets one panel for each returned panel.
                var plat_panel = elevation.AddPanel(surface2, panel.PanelDefinition);
                // Records the panel's GUID and XML hash for later PanelMapping and hash checks.
                newPanelOriginIds.Add(plat_panel.Id, Tuple.Create(panel.Guid, panel.PanelXmlHash));
            }
            // Keeps the element's stored amount, position and date, and replaces only the origin
            // id maps.
            elevation.ExternalData = new LogiElementDefinitionData(data.ProjectID, data.Amount, data.Position, data.HasExternalBounds, data.LastChangedDate, newBarOriginIds, newPanelOriginIds);

            // Looked up by the new elevation's GUIDs to build the comments.
            var elevData = GetElevationData(logiElevation.ProjGuid, logiElevation.ElevGuid);

            if (elevData != null)
            {
                // The same four-line comment layout as in the static ImportElevation.
                elevation.Comments = elevData.SystemDescription + "\n" +
                        elevData.AutomaticDescription + "\n" +
                        elevData.UserDescription + "\n" +
                        elevData.ChangedByUser + ", " + elevData.ChangedDate.ToString();
            }
            else
            {
                throw new Exception("No LogiKal elevationInfo data");
            }

            // Fetched after creation, so the element is stamped with the new elevation's version.
            var logiElevationVersionId = GetElevationVersionGUID(logiElevation.ProjGuid, logiElevation.ElevGuid);

            // Ends the update started before the bar loop.
            elevation.EndUpdate(ElementVersionID.Create(logiElevationVersionId));
            // The new elevation's GUID, which the caller can use for later imports.
            return logiElevation.ElevGuid;
        }

        /// <summary>
        /// Creates an elevation in the first container of the project, using the bounds written as
        /// XML. It then reads back the new elevation's 3D data and parses it. Returns null on any
        /// failed step.
        /// </summary>
        public ILogiElevation NewElevation(Guid projGuid, List<NetMath.LineSegment3D> barBounds, string elevName, string elevDesc, int elevAmount, ICollection<BarPartDefinition> existingParts = null, string outputPath = null)
        {
            if (_LoginScopeUi == null)
            {
                return null;
            }

            // The project result is used without a using block and is not disposed here.
            ICoreObjectHierarchyResult<IProjectUi> sourceProject = _LoginScopeUi.CoreObject.GetProjectByGuid(projGuid);
            if (sourceProject.OperationCode == OperationCode.Success)
            {
                var projUi = sourceProject.CoreObject;
                // The first entry of ChildrenInfos is the target container, so the project must
                // have at least one child.
                using (var containerResult = projUi.GetChild(projUi.ChildrenInfos[0]))
                {
                    if (containerResult.OperationCode != OperationCode.Success)
                    {
                        return null;
                    }

                    var sourceContainer = containerResult.CoreObject;
                    // Parsing uses the identity matrix, so the returned coordinates are as LogiKal
                    // gives them.
                    Matrix3D importMtx = Matrix3D.Identity;
                    string tempPath = _Environment.LogiBoundsFilePath;
                    // The bounds file is written before the options are built, because both the
                    // path option and the stream below point at it.
                    XmlParser.CreateLogiBarBoundsXml(barBounds, tempPath);
                    {
                        // The file path goes in as an option and also as a stream; the name,
                        // description and amount describe the new elevation.
                        var options = new Dictionary<string, object>();
                        options.Add("FILEPATH_STREAM", tempPath);
                        options.Add("ELEVATION_NAME", elevName);
                        options.Add("ELEVATION_USERDESCRIPTION", elevDesc);
                        options.Add("ELEVATION_AMOUNT", elevAmount);

                        // Creation is only attempted after CanBeginCreateChild accepts the
                        // options.
                        using (IOperationInfo opInfo = sourceContainer.CanBeginCreateChild(options))
                        {
                            if (opInfo.OperationCode == OperationCode.Success)
                            {
                                // Opened for reading and rewound to 0 before it is handed to
                                // BeginCreateChild.
                                var file = File.OpenRead(tempPath);
                                file.Position = 0;
                                // The file is closed right after Begin returns, before
                                // EndCreateChild waits for the result.
                                var syncOperation = sourceContainer.BeginCreateChild(options, file);
                                file.Flush();
                                file.Close();

                                // Its CoreInfo identifies the new elevation, which is then fetched
                                // from the same container.
                                using (var elevResult = sourceContainer.EndCreateChild(syncOperation))
                                {
                                    if (elevResult.OperationCode != OperationCode.Success)
                                    {
                                        return null;
                                    }

                                    var elevInfo = elevResult.CoreInfo;
                                    // Fetched as a child of the container so that its 3D data can
                                    // be requested.
                                    using (var elevDataUi = sourceContainer.GetChild(elevInfo))
                                    {
                                        if (elevDataUi.OperationCode != OperationCode.Success)
                                        {
                                            return null;
                                        }

                                        var createdElevation = elevDataUi.CoreObject;
                                        // CanGet3D is checked with the creation options still
                                        // present; they are cleared straight after, so Get3D gets
                                        // an empty dictionary.
                                        using (var opResult = createdElevation.CanGet3D(options))
                                        {
                                            // Clearing here means Get3D runs without the creation
                                            // keys.
                                            options.Clear();
                                            if (opResult.OperationCode != OperationCode.Success)
                                            {
                                                return null;
                                            }
                                            // The 3D stream is written to the profile XML path and
                                            // parsed, as in ImportElevation.
                                            using (var elevationDataResult = createdElevation.Get3D(options))
                                            {
                                                if (elevationDataResult.OperationCode != OperationCode.Success)
                                                {
                                                    return null;
                                                }
                                                if (outputPath == null)
                                                {
                                                    outputPath = _Environment.LogiProfFilePath;
                                                }
                                                // The old file is deleted first so that no stale
                                                // bytes remain after shorter new data.
                                                if (File.Exists(outputPath))
                                                {
                                                    File.Delete(outputPath);
                                                }
                                                var elevationFile = File.OpenWrite(outputPath);
                                                elevationFile.Position = 0;
                                                elevationDataResult.Stream.CopyTo(elevationFile);
                                                elevationFile.Flush();
                                                elevationFile.Close();

                                                // The project GUID given is passed on; the parsed
                                                // elevation carries the new elevation's GUID.
                                                return XmlParser.LogiImportElevationXml(projGuid, existingParts, outputPath, importMtx);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the project lookup fails or when CanBeginCreateChild refuses.
            return null;
        }
        #endregion
        #region Logi Geometry Methods

        /// <summary>
        /// Finds the runnable program whose Id equals the mode and shows it, telling it to write to
        /// outputPath. Returns true as soon as BeginShow has been called, and false with no login
        /// or no matching program.
        /// </summary>
        internal bool ImportLogiProfile(ImportMode importMode, string outputPath = null)
        {
            if (_LoginScopeUi == null)
            {
                return false;
            }

            // Programs are searched in the order the API lists them; the first one with the
            // matching Id is used.
            using (var logiRunnablePrograms = _LoginScopeUi.CoreObject.GetRunnablePrograms())
            {
                foreach (var program in logiRunnablePrograms.LoginRunnablePrograms)
                {
                    // The enum value is cast to int for the comparison.
                    if (program.Id == (int)importMode)
                    {
                        if (outputPath == null)
                        {
                            outputPath = _Environment.LogiProfFilePath;
                        }

                        var options = new Dictionary<string, object>();
                        // The output file name goes in through this option key, which the profile
                        // imports read back afterwards.
                        options.Add("LOGIN_SCOPE_PROGRAM_FILE_NAME", outputPath);
                        // Only BeginShow is called here; the callers parse the file right after
                        // this returns.
                        _LoginScopeUi.CoreObject.BeginShow(program, options);

                        // Returns on the first match, so any later program with the same Id is
                        // never shown.
                        return true;
                    }
                }
            }

            // No runnable program had the mode's Id.
            return false;
        }

        /// <summary>
        /// True when the stored bars can stay as they are. The number of stored entries must equal
        /// the number of bars, and each stored entry must share at least one ProfileXmlHash with
        /// some part of some bar. Example: one entry holding hash "h2" and one bar with a part
        /// hashed "h2" gives true.
        /// </summary>
        internal static bool ElevationBarHashCheck(ILogiElevation logiElevation, IReadOnlyDictionary<BarID, List<Tuple<Guid, string>>> oldBarOriginIds)
        {
            // Empty or missing stored ids always return false, so a first import builds every bar.
            if (oldBarOriginIds == null || oldBarOriginIds.Count == 0)
            {
                return false;
            }

            // A change in the bar count forces a rebuild, even if every hash still matches.
            if (oldBarOriginIds.Count != logiElevation.Bars.Count)
            {
                return false;
            }

            // Each stored bar is checked on its own; one match anywhere in the elevation is
            // enough.
            foreach (var bar in oldBarOriginIds)
            {
                bool containsPart = false;
                foreach (var logiBar in logiElevation.Bars)
                {
                    foreach (var barPart in logiBar.BarParts)
                    {
                        // Only hashes are compared here; GUIDs play no part in this check.
                        if (bar.Value.Any(entry => entry.Item2 == barPart.ProfileXmlHash))
                        {
                            containsPart = true;
                            break;
                        }
                    }
                    if (containsPart)
                    {
                        break;
                    }
                }

                // One stored bar with no matching hash makes the whole check fail.
                if (!containsPart)
                {
                    return false;
                }
            }
            // Every stored bar found at least one matching part hash.
            return true;
        }

        /// <summary>
        /// The panel version of the bar check: the same count must hold, and each stored panel's
        /// hash must equal the PanelXmlHash of some panel.
        /// </summary>
        internal static bool ElevationPanelHashCheck(ILogiElevation logiElevation, IReadOnlyDictionary<PanelID, Tuple<Guid, string>> oldPanelOriginIds)
        {
            if (oldPanelOriginIds == null || oldPanelOriginIds.Count == 0)
            {
                return false;
            }

            // Panels added or removed force a rebuild.
            if (oldPanelOriginIds.Count != logiElevation.Panels.Count)
            {
                return false;
            }

            foreach (var panel in oldPanelOriginIds)
            {
                bool containsPanel = false;
                foreach (var logiPanel in logiElevation.Panels)
                {
                    // Each stored panel holds a single GUID and hash pair, so one equal hash is
                    // enough.
                    if (panel.Value.Item2 == logiPanel.PanelXmlHash)
                    {
                        containsPanel = true;
                        break;
                    }
                }

                if (!containsPanel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reuses an existing bar when a stored entry has the same number of parts and contains the
        /// GUID of one of the bar's main parts. A reused bar loses its machinings, gets the new
        /// definition if the supplier or name changed, and takes the new route. Otherwise a new bar
        /// is added. Either way the bar's ids go into barOriginIds.
        /// </summary>
        internal static IBar BarMapping(IElement elevation, ILogiBar logiBar, Axis barAxis, Dictionary<BarID, List<Tuple<Guid, string>>> oldBarOriginIds, Dictionary<BarID, List<Tuple<Guid, string>>> barOriginIds)
        {
            IBar oldBar = null;

            foreach (var bar in oldBarOriginIds)
            {
                // Check if both sides have the same nuber of parts whether there is a main part or not
                if (bar.Value.Count == logiBar.BarParts.Count)
                {
                    // Only main parts are matched by GUID; the other parts count only through the
                    // part count.
                    bool foundMainPart = false;
                    foreach (var barPart in logiBar.BarParts)
                    {
                        if (barPart.IsMainPart)
                        {
                            // Item1 is the part GUID and Item2 the profile hash.
                            if (bar.Value.Any(entry => entry.Item1 == barPart.Guid))
                            {
                                foundMainPart = true;
                                break;
                            }
                        }
                    }
                    // A matching entry whose bar no longer exists in the element is skipped, and
                    // the search goes on.
                    if (foundMainPart)
                    {
                        // Looked up by the stored bar id, which is the dictionary key.
                        oldBar = elevation.GetBar(bar.Key); ;
                        if (oldBar != null)
                        {
                            // Old machinings are cleared so that AddLogiBarFeatures can add the
                            // current ones without doubling them.
                            oldBar.RemoveMachinings();
                            // if profile changed update
                            if (!oldBar.Definition.Supplier.Equals(logiBar.BarDefinition.Supplier)
                            || !oldBar.Definition.Name.Equals(logiBar.BarDefinition.Name))
                            {
                                //Update when definition changed
                                elevation.UpdateBar(oldBar.Id, new BarVariantDefinition(logiBar.BarDefinition), false);
                            }

                            // The route is updated whether or not the definition changed.
                            oldBar.UpdateRoute(barAxis);

                            var barParts = new List<Tuple<Guid, string>>();
                            foreach (var barPart in logiBar.BarParts)
                            {
                                barParts.Add(Tuple.Create(barPart.Guid, barPart.ProfileXmlHash));
                            }
                            // Records the fresh GUIDs and hashes under the reused bar's id.
                            barOriginIds.Add(oldBar.Id, barParts);
                            // Removing the entry keeps RemoveOldBars from deleting the reused bar.
                            oldBarOriginIds.Remove(oldBar.Id);
                            // The return right after Remove stops the loop from going on over the
                            // changed dictionary.
                            return oldBar;
                        }
                    }
                }
            }

            // Reached when no stored entry led to an existing bar.
            if (oldBar == null)
            {
                List<Tuple<Guid, string>> barParts = new List<Tuple<Guid, string>>();
                foreach (var barPart in logiBar.BarParts)
                {
                    barParts.Add(Tuple.Create(barPart.Guid, barPart.ProfileXmlHash));
                }
                // The new bar gets the given axis and the returned bar's definition, and its ids
                // are recorded under the new bar id.
                oldBar = elevation.AddBar(barAxis, new BarVariantDefinition(logiBar.BarDefinition));

                barOriginIds.Add(oldBar.Id, barParts);
            }

            return oldBar;
        }

        /// <summary>
        /// Maps a panel by GUID. An equal definition keeps the panel and updates its surface only
        /// when it changed. A changed definition adds a new panel and leaves the old one listed for
        /// removal. No GUID match adds a new panel. The result is recorded in panelOriginIds either
        /// way.
        /// </summary>
        internal static IPanel PanelMapping(IElement elevation, ILogiPanel logiPanel, PlanarSurface panelSurface, Dictionary<PanelID, Tuple<Guid, string>> oldPanelOriginIds, Dictionary<PanelID, Tuple<Guid, string>> panelOriginIds)
        {
            IPanel oldPanel = null;

            foreach (var panel in oldPanelOriginIds)
            {
                // Item1 is the stored panel GUID; the hash is not used here.
                if (panel.Value.Item1 == logiPanel.Guid)
                {
                    oldPanel = elevation.GetPanel(panel.Key);
                    if (oldPanel != null)
                    {

                        // Only an equal definition lets the existing panel be kept.
                        if (oldPanel.Definition.IsEqualTo(logiPanel.PanelDefinition))
                        {
                            // if surface changed
                            if (!panelSurface.IsEqualTo(oldPanel.Surface))
                            {
                                // The surface is set before UpdatePanel, so the element gets both
                                // the new surface and the definition.
                                oldPanel.Surface = panelSurface;
                                elevation.UpdatePanel(oldPanel, logiPanel.PanelDefinition);
                            }

                            // Taken out of the old list, so RemoveOldPanels keeps this panel.
                            oldPanelOriginIds.Remove(oldPanel.Id);
                        }
                        else
                        {
                            // if definition changed
                            oldPanel = elevation.AddPanel(panelSurface, logiPanel.PanelDefinition);
                        }
                        // Recorded under the kept or the newly added panel's id, with the new
                        // hash.
                        panelOriginIds.Add(oldPanel.Id, Tuple.Create(logiPanel.Guid, logiPanel.PanelXmlHash));
                        // Returning right after Remove stops the loop from going on over the
                        // changed dictionary.
                        return oldPanel;
                    }
                }
            }

            // No stored GUID matched an existing panel, so the panel is added as new.
            if (oldPanel == null)
            {
                oldPanel = elevation.AddPanel(panelSurface, logiPanel.PanelDefinition);
                panelOriginIds.Add(oldPanel.Id, Tuple.Create(logiPanel.Guid, logiPanel.PanelXmlHash));
            }

            return oldPanel;
        }

        /// <summary>
        /// For each stored bar still listed, looks for a returned bar with the same number of parts
        /// whose every part GUID is in the stored entry. When none exists, the element's bar is
        /// removed.
        /// </summary>
        internal static void RemoveOldBars(ILogiElevation logiElevation, IElement elevation, Dictionary<BarID, List<Tuple<Guid, string>>> oldBarOriginIds)
        {
            //Check if the LogiBar still exists and then remove or not
            foreach (var bar in oldBarOriginIds)
            {
                // The name says main part, but the test below requires every part GUID to match.
                bool foundMainPart = false;
                foreach (var logiBar in logiElevation.Bars)
                {

                    // A different part count rules the bar out before any GUIDs are compared.
                    if (bar.Value.Count == logiBar.BarParts.Count)
                    {
                        bool containsAll = true;
                        foreach (var barPart in logiBar.BarParts)
                        {
                            // One part GUID missing from the stored entry rules out this bar.
                            if (!bar.Value.Any(entry => entry.Item1 == barPart.Guid))
                            {
                                containsAll = false;
                                break;
                            }
                        }

                        if (containsAll)
                        {
                            foundMainPart = true;
                            break;
                        }
                    }
                }
                // Only bars with no full GUID match anywhere are removed; bars that were stored
                // but not reused stay when their GUIDs still match.
                if (!foundMainPart)
                {
                    var barDef = elevation.GetBar(bar.Key);
                    if (barDef != null)
                    {
                        // Removed only if the element still has the bar; ids of bars that are
                        // already gone are passed over.
                        elevation.Remove(barDef);
                    }
                }
            }
        }

        /// <summary>
        /// Removes from the element every panel still listed; PanelMapping has already taken out
        /// the panels it kept.
        /// </summary>
        internal static void RemoveOldPanels(ILogiElevation logiElevation, IElement elevation, Dictionary<PanelID, Tuple<Guid, string>> oldPanelOriginIds)
        {
            // No GUID or hash check here; being left in the old list is enough for removal.
            foreach (var panel in oldPanelOriginIds)
            {

                var panelDef = elevation.GetPanel(panel.Key);
                if (panelDef != null)
                {
                    elevation.Remove(panelDef);
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Walks the container tree depth first, adding every child centre outside the recycle bin.
        /// A child that fails is skipped with its subtree.
        /// </summary>
        internal bool getAllProjectCenter(ICoreObjectResult<IProjectCenterUi> topProjectCenter, List<ICoreObjectResult<IProjectCenterUi>> projectCenterList, List<IProjectCenterInfo> projectCenterInfoList)
        {
            // Returns false only with no login or no start centre; failing children are skipped
            // and true is still returned.
            if (_LoginScopeUi == null)
            {
                return false;
            }

            if (topProjectCenter == null)
            {
                return false;
            }

            var containerUi = topProjectCenter.CoreObject.ProjectCenterContainer;

            // Children are walked in index order, and each child's subtree is added straight after
            // the child.
            var childProjectCenterInfos = containerUi.ChildrenInfos;
            for (int i = 0; i < childProjectCenterInfos.Count; ++i)
            {
                // Do not add projects from recyle bin
                if (childProjectCenterInfos[i].DirectoryName == "RECYCLEBIN" || childProjectCenterInfos[i].IsRecycleBin)
                {
                    continue;
                }

                // GetChild - returns upto given CoreObject (ICoreObject derived interface instance).
                var child = containerUi.GetChild(childProjectCenterInfos[i]);
                // Each result is added before recursing, so the list runs parent first.
                if (child.OperationCode == OperationCode.Success)
                {
                    projectCenterList.Add(child);
                    projectCenterInfoList.Add(childProjectCenterInfos[i]);
                    // The recursion's return value is not checked.
                    getAllProjectCenter(child, projectCenterList, projectCenterInfoList);
                }
            }
            // True even when every child was skipped.
            return true;
        }

        /// <summary>
        /// Linear search by project GUID; returns -1 with no login, a null list, or no match.
        /// </summary>
        internal int getProjectIndex(Guid projectGuid, List<ICoreObjectResult<IProjectUi>> projectList)
        {
            if (_LoginScopeUi == null)
            {
                return -1;
            }

            if (projectList == null)
            {
                return -1;
            }

            // The first match wins; any later duplicates are never reached.
            for (int i = 0; i < projectList.Count; i++)
            {
                if (projectGuid == projectList[i].CoreObject.Info.Guid)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Linear search by phase GUID. Returns -1 with no login, a null list, or no match, and
        /// ExportGroupProfile treats -1 as nothing to export.
        /// </summary>
        internal int getPhaseIndex(Guid phaseGuid, List<IPhaseUi> phaseList)
        {
            if (_LoginScopeUi == null)
            {
                return -1;
            }

            if (phaseList == null)
            {
                return -1;
            }

            if (phaseGuid == Guid.Empty)
            {
                phaseGuid = Guid.Parse("00000000-0000-0000-0000-000000000000");
            }

            // Compares each phase's info GUID; the first match wins.
            for (int i = 0; i < phaseList.Count; i++)
            {
                if (phaseGuid == phaseList[i].Info.Guid)
                {
                    return i;
                }
            }
            return -1;
        }

        #region LogiKal Elevation Methods

        /// <summary>
        /// Wraps the elevation's info in LogiElevationInfo. Returns null with no login, no project,
        /// or no elevation outside the recycle bin.
        /// </summary>
        internal ILogiElevationInfo GetElevationData(Guid projGuid, Guid elevGuid)
        {
            LogiElevationInfo elevInfo = null;

            if (_LoginScopeUi == null)
            {
                return elevInfo;
            }

            using (ICoreObjectHierarchyResult<IProjectUi> sourceProject = _LoginScopeUi.CoreObject.GetProjectByGuid(projGuid))
            {
                if (sourceProject.OperationCode != OperationCode.Success)
                {
                    return null;
                }

                using (ICoreObjectResult<IElevationUi> elev = GetElevation(sourceProject.CoreObject, elevGuid))
                {
                    if (elev == null)
                    {
                        return null;
                    }

                    // The info is copied into a new LogiElevationInfo before the using disposes
                    // the elevation result.
                    elevInfo = new LogiElevationInfo(elev.CoreObject.Info);
                    return elevInfo;
                }
            }
        }

        /// <summary>
        /// Runs up to two show passes. With bounds, the bounds are written as XML and shown as a
        /// stream, and a refusal returns false. Then the normal edit window is shown. Every failed
        /// step returns false.
        /// </summary>
        internal bool EditLogiElevation(IElevationUi logiElevUi, Region3D bounds)
        {
            // With bounds given, the bounds pass must succeed before the normal window opens; with
            // null, only the normal window is shown.
            if (bounds != null)
            {
                // The region's segments are written to the bounds path and then read back as the
                // stream.
                XmlParser.CreateLogiBarBoundsXml(bounds.GetSegments().ToList(), _Environment.LogiBoundsFilePath);

                using (FileStream streamBounds = File.OpenRead(_Environment.LogiBoundsFilePath))
                {
                    // The CanShow result is not disposed, unlike the Begin and End results.
                    var opInfoResult = logiElevUi.CanShow(streamBounds);
                    // Rewinds the stream so that BeginShow reads the bounds from the start, in
                    // case CanShow advanced it.
                    streamBounds.Position = 0;

                    if (opInfoResult.OperationCode != OperationCode.Success)
                    {
                        return false;
                    }

                    // Begin and End run while the stream is still open inside the using.
                    using (var beginShowResultBounds = logiElevUi.BeginShow(streamBounds))
                    {
                        if (beginShowResultBounds.OperationCode != OperationCode.Success)
                        {
                            return false;
                        }

                        // End waits on the synchronised operation from Begin; only Success lets
                        // the method go on.
                        using (var resultBoundsInfo = logiElevUi.EndShow(beginShowResultBounds.SynchronizedOperation))
                        {
                            if (resultBoundsInfo.OperationCode != OperationCode.Success)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // The normal pass checks CanShow with no stream, then runs the same Begin and End
            // sequence.
            if (logiElevUi.CanShow().OperationCode != OperationCode.Success)
            {
                return false;
            }

            // Shows the edit window; the method waits in EndShow for it to finish.
            using (var beginShowResult = logiElevUi.BeginShow())
            {
                if (beginShowResult.OperationCode != OperationCode.Success)
                {
                    return false;
                }

                using (var resultInfo = logiElevUi.EndShow(beginShowResult.SynchronizedOperation))
                {
                    if (resultInfo.OperationCode != OperationCode.Success)
                    {
                        return false;
                    }
                }
            }

            // Both passes succeeded, or only the second one when bounds was null.
            return true;
        }



        #endregion

        #endregion
        /// <summary>
        /// Lists the projects under the first project centre and every centre below it, as name,
        /// job number, offer number and GUID. Returns an empty list with no login or when that
        /// centre cannot be opened.
        /// </summary>
        public List<PRIBEREN.Model.Interfaces.ProjectData> GetProjectsList()
        {
            var projects = new List<PRIBEREN.Model.Interfaces.ProjectData>();
            if (_LoginScopeUi == null)
            {
                return projects;
            }

            // The first centre info is the starting point, so the scope must list at least one.
            var projectCenterInfos = _LoginScopeUi.CoreObject.ProjectCenterInfos;
            var projectCenterUi = _LoginScopeUi.CoreObject.GetProjectCenter(projectCenterInfos[0]);
            if (projectCenterUi.OperationCode != OperationCode.Success)
            {
                return projects;
            }

            // get All Projects
            var projectCenterUiList = new List<ICoreObjectResult<IProjectCenterUi>>();
            // The top centre is added by hand, because getAllProjectCenter adds only children.
            projectCenterUiList.Add(projectCenterUi);
            var projectCenterInfoList = new List<IProjectCenterInfo>();
            // The two lists are kept in step: one info for each centre result.
            projectCenterInfoList.Add(projectCenterUi.CoreObject.Info);
            // Fills both lists with every child centre outside the recycle bin, depth first.
            getAllProjectCenter(projectCenterUi, projectCenterUiList, projectCenterInfoList);

            // get project data
            foreach (var uiList in projectCenterUiList)
            {
                // Every child info of each centre is turned into a ProjectData, read through
                // AsProjectInfo.
                foreach (var proj in uiList.CoreObject.ChildrenInfos)
                {
                    // AsProjectInfo is called twice per entry, once for each field.
                    PRIBEREN.Model.Interfaces.ProjectData proj_data = new PRIBEREN.Model.Interfaces.ProjectData(proj.Name, proj.AsProjectInfo().JobNumber, proj.AsProjectInfo().OfferNumber, proj.Guid);
                    projects.Add(proj_data);
                }
            }

            return projects;
        }

        /// <summary>
        /// A manual test routine for a logged-in session. It runs the Cpp environment, then walks
        /// the first centre's projects, their phases and their elevations. On the elevation with a
        /// fixed name it keeps polling phase sync events and editing the amount.
        /// </summary>
        public void DevelopmentTests()
        {
            if (_LoginScopeUi == null)
            {
                return;
            }

            #region Cpp Test Cases
            // The C++ test cases run first, with the same login scope.
            var cppEnvironment = new CppLogiKalEnvironment(_LoginScopeUi);
            cppEnvironment.Run();
            #endregion

            var projectCenterInfos = _LoginScopeUi.CoreObject.ProjectCenterInfos;

            var topProjectCenter = _LoginScopeUi.CoreObject.GetProjectCenter(projectCenterInfos[0]);
            // Only the first project centre is walked, without the recursion that GetProjectsList
            // uses.
            var projectInfos = topProjectCenter.CoreObject.ChildrenInfos.ToList();
            _ = new List<IPhaseUi>();
            var childProjects = new List<IProjectUi>();
            var projPhases = new List<IPhaseUi>();

            foreach (var projectInfo in projectInfos)
            {
                // The child results are not checked; CoreObject is taken directly.
                childProjects.Add(topProjectCenter.CoreObject.GetChild(projectInfo).CoreObject);
            }
            foreach (var childProject in childProjects)
            {
                foreach (var phaseInfo in childProject.ChildrenInfos)
                {
                    projPhases.Add(childProject.GetChild(phaseInfo).CoreObject);
                }
            }
            // The phases of every project are searched for the named elevation.
            foreach (var phase in projPhases)
            {
                foreach (var elevation in phase.ChildrenInfos)
                {
                    var elevUi = phase.GetChild(elevation);
                    // The name is compared exactly; only that elevation enters the polling loop.
                    if (elevUi.CoreObject.Info.Name == "Einfache Fassade 005")
                    {
                        Console.WriteLine("gefunden");
                        // Repeats without an exit condition, printing sync state on each pass.
                        while (true)
                        {
                            var b = phase.SynchronizationContainer.EventSynchronizationEnabled;
                            if (phase.SynchronizationContainer is INotifyingDisposable && ((INotifyingDisposable)phase.SynchronizationContainer).IsDisposed)
                            {
                                Console.WriteLine("obj is disposed");
                            }
                            // Events are fetched and iterated only when HasEvents reports some.
                            if (phase.SynchronizationContainer.HasEvents().Value)
                            {
                                Console.WriteLine("PhaseUi has Events");
                                var test = phase.SynchronizationContainer.GetEvents();
                                foreach (var ree in test.SynchronizedEvents)
                                {
                                    var test1 = ree.Action;
                                    var test2 = ree.Object;
                                }
                                if (test.IsDisposed)
                                {
                                    Console.WriteLine("SynchContainer disposed here too.");
                                }
                                else
                                {
                                    Console.WriteLine("SynchContainer not disosed.");
                                }
                            }
                            var amount = elevUi.CoreObject.Info.Amount;
                            // Sets ELEVATION_AMOUNT to 12 and reads Amount before and after the
                            // edit.
                            elevUi.CoreObject.Edit("ELEVATION_AMOUNT", 12);
                            amount = elevUi.CoreObject.Info.Amount;
                        }
                    }
                }
            }
            Console.WriteLine("done!");
        }
    }
}
