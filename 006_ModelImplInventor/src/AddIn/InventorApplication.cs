using PRIBEREN.ERPSystems;
using PRIBEREN.LogiKal;
using PRIBEREN.Model;
using PRIBEREN.Model.Interfaces;
using Model.Impl.Inventor.Helpers;

namespace Model.Impl.Inventor.AddIn
{
    /// <summary>
    /// The application of the add-in on the host: the ERP system comes from ERPFactory and the
    /// LogiKal link from the LogiKal program named in the settings.
    /// </summary>
    public class InventorApplication : InvAddinApplication
    {
        readonly InvLogiApi _LogiApi = new InvLogiApi();

        public InventorApplication(global::Inventor.Application inventorApplication, PRIBEREN.Model.Application.ApplicationDescription appDescription)
            : base(inventorApplication, appDescription)
        {
        }

        public override BlockEditMode ActiveBlockEditMode { get; set; }

        /// <summary>Without an ERP client installed this is null, as the callers expect.</summary>
        public override IERPSystem ERPSystem => ERPFactory.GetClient(out _, false);

        /// <summary>Null while no LogiKal program is set in the settings.</summary>
        public override IPriviTia LogiKal => _LogiApi.GetLogiApi(MainWindowHandle, Settings.LogiKalPath);

        /// <summary>Stops listening to the host before the base drops handlers and element.</summary>
        public override void Dispose()
        {
            UnsubscribeEvents();
            base.Dispose();
        }

        /// <summary>The LogiKal link of the add-in, reading the model through the host.</summary>
        sealed class InvLogiApi : LogiApi
        {
            internal InvLogiApi() : base(new ModelRequesterInv()) { }
        }
    }
}
