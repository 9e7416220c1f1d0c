using System;

using PRIBEREN.Model.Application;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Model.Libraries;

using Bravatec;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
	public enum BarRotationAlignment
	{
		Left,
		Right,
		Middle,
		/// <summary>The bar rotates about the start of its segment (set by the LogiKal import).</summary>
		BarRotationAlignmentStartOfSegment
	}
	
	/// <summary>
	/// Values are explicit, so any stored or exchanged integer keeps its meaning if members are
	/// reordered. New members need fresh numbers.
	/// </summary>
	public enum BarStatus 
	{
		Managed = 0,
		Dynamic = 1,
		Disconnected = 2,
		None = 3,
		Snapshot = 4
	}
	

	
	public enum BlockEditMode
	{
		NoEdit,
		BlockEdit,
		BlockEdit2
	}
	
	
	public enum ContourType
	{
		Cut,
		Help,
		Notch
	}
	
	public enum DimensionDirection
	{
		Left,
		Right,
		Up,
		Down
	}
	public enum DimensionType
	{
		Horizontal,
		Vertical,
		Radial
	}

	/// <summary>
	/// Internal, so it never appears in the public contract of IApplication or IERPSystem.
	/// </summary>
	internal enum ERPConnectStatus
	{
		Ok,
		InitFailed,
		ServiceNotRunning,
		ConnectFailed
	}

	/// <summary>
	/// Receives the element that changed and the hash computed for its new definition.
	/// IInstance.CalculateDefinitionHash returns a string of the same kind.
	/// </summary>
	public delegate void ElementDefinitionChangedEventHandler(IElement sender, string newDefinitionHash);

    public interface IApplication
    {
        IElementRef CurrentObject { get; }
        void ResetCurrentElement();

        PRIBEREN.Model.Libraries.BarDefLibrary CurrentBarDefLibrary { get; }
        PRIBEREN.Model.Libraries.BarDefLibrary LogiKalLibrary { get; }
        /// <summary>
        /// Pair with RestorePreviousCurrentLibrary so that CurrentBarDefLibrary returns to what it
        /// was before the switch.
        /// </summary>
        void SetLogiKalAsCurrentLibrary();
        void RestorePreviousCurrentLibrary();

        PRIBEREN.Model.Libraries.MaterialLib CurrentMaterialLib{get;}
        PRIBEREN.Model.Definitions.IBarPartDefinition CurrentBarPartDefinition { get; set; }

        /// <summary>
        /// BlockEdit and BlockEdit2 are separate modes; NoEdit is the first member and therefore
        /// the enum default.
        /// </summary>
        BlockEditMode ActiveBlockEditMode {get;set;}
        PRIBEREN.Model.Application.ICutClassLibManager CutClassesManager { get; }
        IItemNumbersManager ItemNumbersManager { get; }
        PRIBEREN.Model.IERPSystem ERPSystem { get; }
        PRIBEREN.Model.Interfaces.IPriviTia LogiKal { get; }

        PRIBEREN.Model.Libraries.ParametricProfileLib CurrentParametricProfileLib { get; }
        PRIBEREN.Model.Application.ApplicationSettings Settings { get; }

        /// <summary>
        /// Once you update or create a Settings instance, call it to handle application dependant updates of the settings;
        /// WithDirChanged is set true, if the PartDef dir has changed, and therefor ParametricParts have to be re-initialized as well as OpenDB should be called
        /// After changing the data folder ApplicationSettings will be saved too
        /// null ... Do not change data directory; if not null, ApplicationSettings will be saved too
        /// </summary>
        /// <returns> Returns true, if new settings had been applied; false, if settings have not changed</returns>
        bool ApplySettings(string newDataFolder = null);

        PRIBEREN.Model.Libraries.PanelDefinitionLib CurrentPanelDefinitionLib { get; }

        /// <summary>
        /// Model.dll Version id
        /// </summary>
        System.Version Version { get; }

        /// <summary>
        /// internally used in GUI project
        /// </summary>
        object PlatformApplication { get; }

        /// <summary>
        /// internally used in GUI project
        /// </summary>
        int MainWindowHandle { get; }

        /// <summary>
        /// Commands are looked up by IApplicationCommand.Name through GetCommandByName, so
        /// registered names should not collide.
        /// </summary>
        void RegisterCommand(IApplicationCommand cmd);
        void UnregisterCommand(IApplicationCommand cmd);
        /// <summary>
        /// Uses the same Name that RegisterCommand stored.
        /// </summary>
        IApplicationCommand GetCommandByName(string name);
    }

    public interface IApplicationCommand 
    {
        string Name { get; }
        void Show();
        void Hide();
    }
}
