/*
 * Connects this program to an external ERP application through reflection over an API assembly
 * that is loaded at run time. Init must run first: it finds the install folder in the registry,
 * loads the assembly and caches Type, MethodInfo and PropertyInfo handles in fields. Connect then
 * creates the application manager instance and reads its current app object, and the public
 * operations check IsConnected before they use these objects. Item searches and piece-list imports
 * go through PrepareProcess, which reconnects when needed and arranges the ERP windows. Validate
 * walks a project tree and checks measures and article numbers, and SendOrder writes the project
 * to a temporary XML file for import.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using DalreLor;
using Microsoft.Win32;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ERPSystems.Properties;

namespace PRIBEREN.ERPSystems.Implementations
{
    class ERPlus2Impl : IERPSystem
    {
        /// <summary>
        /// Types resolved by Init from the loaded assembly; Connect refuses to run while any
        /// required one is still null.
        /// </summary>
        private Type _TApplicationManager;
        private Type _TICurrentAppService;
        private Type _TIDataCommands;
        private Type _TIMainCommands;
        private Type _TArticleItem;
        private Type _TProjectItem;

        /// <summary>
        /// Method handles looked up by name in Init. Only _MGetAllProjects is optional and may stay
        /// null; the others make Init fail when missing.
        /// </summary>
        private MethodInfo _MShowInsertSingleArticle;
        private MethodInfo _MShowImportAthenaPieceList;
        private MethodInfo _MIsERPlusRunning;
        private MethodInfo _MBringToFront;
        private MethodInfo _MAppManagerDispose;
        private MethodInfo _MHideMainWindow;
        private MethodInfo _MShowMainWindow;
        private MethodInfo _MClose;
        private MethodInfo _MGetArticleItem;
        private MethodInfo _MGetAllProjects;

        /// <summary>
        /// Property handles read from the application manager (commands, current app,
        /// special-process flag) and from the article item type (number, quantity type, label).
        /// </summary>
        private PropertyInfo _DataCommandsProp;
        private PropertyInfo _MainCommandsProp;
        private PropertyInfo _CurrentAppProp;
        private PropertyInfo _ArticleNumberProp;
        private PropertyInfo _QuantityTypeProp;
        private PropertyInfo _ArticleLabelProp;
        private PropertyInfo _IsSpecialProcessProp;
        
        /// <summary>
        /// Application manager instance created by Connect and released by Disconnect; a null value
        /// means there is no connection.
        /// </summary>
        private object _AppMannager;
        /// <summary>
        /// Current application service object taken from the manager's CurrentApp property; window
        /// and close calls are invoked on it.
        /// </summary>
        private object _CurrentApp;
        
        /// <summary>
        /// Fixed culture for number text, so a comma is the decimal separator whatever the
        /// machine's locale is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo _CultureInfo =
            System.Globalization.CultureInfo.GetCultureInfo("de-DE");

        /// <summary>
        /// Last known connection state. IsConnected recomputes it on each call rather than trusting
        /// the stored value.
        /// </summary>
        private bool _IsConnected;

        /// <summary>
        /// Native call used after ERP dialogs close, so that focus returns to this process's main
        /// window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Maps an article number to its quantity type so repeated checks in CheckItemNumber skip
        /// the reflection round trip. Entries are only added, never removed.
        /// </summary>
        private Dictionary<string, ArticleQuantityType> Cache { get; set; } = new Dictionary<string, ArticleQuantityType>();


        public ERPlus2Impl()
        {
        }

        ~ERPlus2Impl()
        {
            if (IsConnected())
                Disconnect();
        }

        /// <summary>
        /// Returns null and fills the out message when the file is missing or Assembly.LoadFrom
        /// throws. On success the message is an empty string.
        /// </summary>
        Assembly LoadAssembly(String aAssemblyName, out string aErrorMessageIfNok)
        {
            if (File.Exists(aAssemblyName) == false)
            {
                aErrorMessageIfNok = Main.msgGet("ATH_ERP_001", "Can't find assembly file" + aAssemblyName);
                return null;
            }
            aErrorMessageIfNok = "";
            Assembly lAssembly = null;
            try
            {
                lAssembly = Assembly.LoadFrom(aAssemblyName);
            }
            catch (Exception e)
            {
                aErrorMessageIfNok = e.Message;
                return null;
            }

            return lAssembly;
        }

        public string Id()
        {
            return "TODO: generate unique id";
        }

        /// <summary>
        /// Looks up a public method of the given type via reflection
        /// </summary>
        /// <param name="aMethodName"></param>
        /// <param name="aType"></param>
        /// <param name="aErrorMessageIfNok"></param>
        /// <returns></returns>
        private MethodInfo GetMethodFrom(string aMethodName, Type aType, out string aErrorMessageIfNok)
        {
            if (aType == null)
            {
                aErrorMessageIfNok = "No type for " + aMethodName;
                return null;
            }

            MethodInfo lMInfo = aType.GetMethod(aMethodName);
            if (lMInfo == null)
            {
                aErrorMessageIfNok = "Can't get " + aMethodName + " method";
                return null;
            }

            aErrorMessageIfNok = "";
            return lMInfo;
        }
        
        /// <summary>
        /// Prepare for export or import:
        /// 
        /// If ERPlus is no longer running, reconnect.
        /// Hide the main window in special process, bring ERPlus to front otherwise show the main window
        /// </summary>
        /// <returns></returns>
        private bool PrepareProcess()
        {
            // The current app is read again here because the ERP side may have replaced it since
            // Connect ran.
            _CurrentApp = _CurrentAppProp.GetValue(_AppMannager, null);
            if (_CurrentApp == null)
            {
                return false;
            }
            
            //main window was closed in order to import start date etc?
            if (!Convert.ToBoolean(_MIsERPlusRunning.Invoke(_AppMannager, null)))
            {
                // A dead manager is disposed and a fresh one is created. Connect resets
                // _CurrentApp, so the calls below use the new app object.
                Disconnect();

                string lErrorMessage;
                if (!Connect(out lErrorMessage))
                {
                    return false;
                }
            }
            
            // In special-process mode the main window is hidden and only the front-most dialog is
            // shown. Otherwise the main window is shown after BringToFront.
            bool lIsSpecialProcess = Convert.ToBoolean(_IsSpecialProcessProp.GetValue(_AppMannager, null));
            
            if (lIsSpecialProcess)
            {
                _MHideMainWindow.Invoke(_CurrentApp, null);
            }

            _MBringToFront.Invoke(_CurrentApp, null);

            if (!lIsSpecialProcess)
            {
                _MShowMainWindow.Invoke(_CurrentApp, null);
            }

            return true;
        }

        /// <summary>
        /// Resets the type handles, then resolves them one by one and stops at the first failure
        /// with a message. On success the out message can still hold text from the optional project
        /// lookups at the end.
        /// </summary>
        public bool Init(out string aErrorMessageIfNok)
        {
            _IsConnected = false;
            _TApplicationManager = null;
            _TICurrentAppService = null;
            _TIDataCommands = null;
            _TIMainCommands = null;
            _TArticleItem = null;
            _TProjectItem = null;


            // The native registry view is tried first, then the 32-bit view under Wow6432Node.
            RegistryKey lKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TAProject\ERPlus");
            if (lKey == null)
            {
                lKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TAProject\ERPlus");
            }

            if (lKey == null)
            {
                aErrorMessageIfNok = Main.msgGet("ATH_ERP_002", "Can't find ERPlus installation");
                return false;
            }

            string lAppDir = (string) lKey.GetValue("AppDir");

            if (string.IsNullOrEmpty(lAppDir))
            {
                aErrorMessageIfNok = 
                    Main.msgGet("ATH_ERP_003", "Can't find \"AppDir\" registry parameter for ERPlus");
                return false;
            }

            string lERPlusDir = lAppDir + @"\bin\";
            string lERPlusDLL = "ERPlusNET.Api.dll";
            // The primary API assembly is tried first, then the alternative file name. The
            // messages of both failures are joined with a newline.
            Assembly lAssembly = LoadAssembly(lERPlusDir + lERPlusDLL, out aErrorMessageIfNok);
            
            if (lAssembly == null)
            {
                lERPlusDLL = "ERPlusNET.Api.3.5.dll";
                
                string lOtherMessage;
                lAssembly = LoadAssembly(lERPlusDir + lERPlusDLL, out lOtherMessage);
                if (!String.IsNullOrEmpty(lOtherMessage))
                {
                    aErrorMessageIfNok += "\n" + lOtherMessage;
                }
            }
                        
            // The fallback may succeed while aErrorMessageIfNok still holds the first load error.
            // Later assignments overwrite it before success is returned.
            if (lAssembly == null)
            {
                if (string.IsNullOrEmpty(aErrorMessageIfNok))
                {
                    aErrorMessageIfNok = Main.msgGet("ATH_ERP_004", "Can't load assembly");
                }

                return false;
            }

            _TApplicationManager = lAssembly.GetType("ERPlusNET.App.ApplicationManager");
            if (_TApplicationManager == null)
            {
                aErrorMessageIfNok = "Can't get server application manager type";
                return false;
            }

            _TICurrentAppService = lAssembly.GetType("ERPlusNET.App.ICurrentAppService");
            if (_TICurrentAppService == null)
            {
                aErrorMessageIfNok = "Can't get ICurrentAppService interface";
                return false;
            }

            _TIDataCommands = lAssembly.GetType("ERPlusNET.App.Commands.IDataCommands");
            if (_TIDataCommands == null)
            {
                aErrorMessageIfNok = "Can't get IDataCommands interface";
                return false;
            }

            _TIMainCommands = lAssembly.GetType("ERPlusNET.App.Commands.IMainCommands");
            if (_TIMainCommands == null)
            {
                aErrorMessageIfNok = "Can't get IMainCommands interface";
                return false;
            }

            _MIsERPlusRunning = GetMethodFrom("IsERPlusRunning", _TApplicationManager, out aErrorMessageIfNok);
            if (_MIsERPlusRunning == null)
            {
                return false;
            }

            _MAppManagerDispose = GetMethodFrom("Dispose", _TApplicationManager, out aErrorMessageIfNok);
            if (_MAppManagerDispose == null)
            {
                return false;
            }

            _MHideMainWindow = GetMethodFrom("HideMainWindow", _TICurrentAppService, out aErrorMessageIfNok);
            if (_MHideMainWindow == null)
            {
                return false;
            }

            _MShowMainWindow = GetMethodFrom("ShowMainWindow", _TICurrentAppService, out aErrorMessageIfNok);
            if (_MShowMainWindow == null)
            {
                return false;
            }

            // The silent close variant is preferred; the plain close method is the fallback when
            // the silent one is not present.
            _MClose = GetMethodFrom("CloseERPlusSilent", _TICurrentAppService, out aErrorMessageIfNok);
            if (_MClose == null)
                _MClose = GetMethodFrom("CloseERPlus", _TICurrentAppService, out aErrorMessageIfNok);
            if (_MClose == null)
            {
                return false;
            }

            _MBringToFront = GetMethodFrom("BringToFront", _TICurrentAppService, out aErrorMessageIfNok);
            if (_MBringToFront == null)
            {
                return false;
            }

            _MShowInsertSingleArticle = GetMethodFrom("ShowInsertSingleArticle", _TIDataCommands, out aErrorMessageIfNok);
            if (_MShowInsertSingleArticle == null)
            {
                return false;
            }

            _MGetArticleItem = GetMethodFrom("GetArticleItem", _TIDataCommands, out aErrorMessageIfNok);
            if (_MGetArticleItem == null)
            {
                return false;
            }

            _MShowImportAthenaPieceList = GetMethodFrom("ShowImportAthenaPieceList", _TIMainCommands, out aErrorMessageIfNok);
            if (_MShowImportAthenaPieceList == null)
            {
                return false;
            }

            _CurrentAppProp = _TApplicationManager.GetProperty("CurrentApp");
            if (_CurrentAppProp == null)
            {
                aErrorMessageIfNok = "Can't get CurrentApp prop";
                return false;
            }

            _DataCommandsProp = _TApplicationManager.GetProperty("DataCommands");
            if (_DataCommandsProp == null)
            {
                aErrorMessageIfNok = "Can't get DataCommands prop";
                return false;
            }

            _MainCommandsProp = _TApplicationManager.GetProperty("MainCommands");
            if (_MainCommandsProp == null)
            {
                aErrorMessageIfNok = "Can't get MainCommandsProp prop";
                return false;
            }

            _IsSpecialProcessProp = _TApplicationManager.GetProperty("IsSpecialProcess");
            if (_IsSpecialProcessProp == null)
            {
                aErrorMessageIfNok = "Can't get IsSpecialProcess prop";
                return false;
            }

            _TArticleItem = lAssembly.GetType("ERPlusNET.Data.Simple.ArticleItem");
            if (_TArticleItem == null)
            {
                aErrorMessageIfNok = "Can't get ArticleItem type";
                return false;
            }

            _ArticleNumberProp = _TArticleItem.GetProperty("ArticleNumber");
            if (_ArticleNumberProp == null)
            {
                aErrorMessageIfNok = "Can't get ArticleNumber prop";
                return false;
            }

            _QuantityTypeProp = _TArticleItem.GetProperty("QuantityType");
            if (_QuantityTypeProp == null)
            {
                aErrorMessageIfNok = "Can't get QuantityType prop";
                return false;
            }

            _ArticleLabelProp = _TArticleItem.GetProperty("ArticleLabel");
            if (_ArticleLabelProp == null)
            {
                aErrorMessageIfNok = "Can't get Articlelabel property";
                return false;
            }

            //Optional
            _MGetAllProjects = GetMethodFrom("GetAllProjects", _TIDataCommands, out aErrorMessageIfNok);

            _TProjectItem = lAssembly.GetType("ERPlusNET.Data.Simple.ProjectItem");
            // The project item wrapper keeps its own reflection state; its IsInitialized flag
            // later gates project lookups in Validate and GetAllProjects.
            ProjectItem.Initialize(_TProjectItem, out aErrorMessageIfNok);

            return true;
        }

        /// <summary>
        /// Needs a successful Init. It creates a new manager instance, requires the ERP process to
        /// be running, reads the current app and hides the main window in special-process mode. Any
        /// exception is swallowed and gives false.
        /// </summary>
        public bool Connect(out string aErrorMessageIfNok)
        {
            _IsConnected = false;
            _AppMannager = null;
            _CurrentApp = null;
            aErrorMessageIfNok = "";

            if (_TApplicationManager == null ||
                _TICurrentAppService == null ||
                _TIDataCommands == null ||
                _TIMainCommands == null ||
                _MShowMainWindow == null ||
                _MHideMainWindow == null ||
                _MClose == null ||
                _MAppManagerDispose == null ||
                _MShowInsertSingleArticle == null ||
                _MShowImportAthenaPieceList == null ||
                _MIsERPlusRunning == null ||
                _DataCommandsProp == null ||
                _MainCommandsProp == null ||
                _CurrentAppProp == null ||
                _TArticleItem == null ||
                _QuantityTypeProp == null)
            {
                aErrorMessageIfNok = "ApplicationManager type is not initialized";
                return false;
            }

            try
            {
                // The default connection error is set before any step, so every early return and
                // the catch path report it unless a more specific message replaces it.
                aErrorMessageIfNok = Main.msgGet("ATH_ERP_017", "Connection error to ERPlus server");

                _AppMannager = Activator.CreateInstance(_TApplicationManager);

                if (_AppMannager == null)
                {
                    return false;
                }

                if (!Convert.ToBoolean(_MIsERPlusRunning.Invoke(_AppMannager,null)))
                {
                    aErrorMessageIfNok = Main.msgGet("ATH_ERP_019", "No ERPlus process was found. Please start ERPlus first.");
                    return false;
                }

                _CurrentApp = _CurrentAppProp.GetValue(_AppMannager, null);
                
                if (_CurrentApp == null)
                {
                    return false;
                }

                if (Convert.ToBoolean(_IsSpecialProcessProp.GetValue(_AppMannager, null)))
                {
                    _MHideMainWindow.Invoke(_CurrentApp, null);
                }

                _IsConnected = true;
            }
            catch
            {
                _AppMannager = null;
                _CurrentApp = null;
                _IsConnected = false;
            }

            return _IsConnected;
        }

        /// <summary>
        /// Opens the ERP article selection dialog with the search text and category, then wraps the
        /// chosen article number in a subtype that matches its quantity type. Cancelled dialogs,
        /// empty numbers and failures all give ItemNumber.Empty, and an outer failure also
        /// disconnects.
        /// </summary>
        public ItemNumber FindItem(string searchString, string category)
        {
            if (!IsConnected())
            {
                return ItemNumber.Empty;
            }

            string lItemNumber;
            ArticleQuantityType lQuantityType;

            try
            {
                if (!PrepareProcess())
                {
                    return ItemNumber.Empty;
                }
                
                object lArticleItem = null;
                // Errors from the dialog call itself are swallowed and leave lArticleItem null,
                // which ends in ItemNumber.Empty without disconnecting.
                try
                {
                    // call the method ShowInsertSingleArticle
                    object lDataCommands = Convert.ChangeType(_DataCommandsProp.GetValue(_AppMannager, null), _TIDataCommands);
                    lArticleItem = Convert.ChangeType(_MShowInsertSingleArticle.Invoke(lDataCommands, new object[] { searchString , category }), _TArticleItem);

                    Process lCurrenProcess = Process.GetCurrentProcess();
                    if (lCurrenProcess != null)
                    {
                        SetForegroundWindow(lCurrenProcess.MainWindowHandle);
                    }
                }
                catch { }

                if (lArticleItem == null)
                {
                    return ItemNumber.Empty;
                }

                lItemNumber = _ArticleNumberProp.GetValue(lArticleItem, null).ToString();

                if (string.IsNullOrEmpty(lItemNumber))
                {
                    return ItemNumber.Empty;
                }

                lQuantityType = GetQuantityType(lArticleItem);
            }
            catch
            {
                Disconnect();
                return ItemNumber.Empty;
            }

            // Example: quantity type text "3" becomes Plate in GetQuantityType, so the number is
            // wrapped in a PlanarItemNumber.
            switch (lQuantityType)
            {
                case ArticleQuantityType.Piece:
                    return new PieceItemNumber(lItemNumber);
                case ArticleQuantityType.Profile:
                    return new ProfileItemNumber(lItemNumber);
                case ArticleQuantityType.Plate:
                    return new PlanarItemNumber(lItemNumber);
                case ArticleQuantityType.Undef:
                    return new ItemNumber(lItemNumber);
                default:
                    return ItemNumber.Empty;
            }
        }

        /// <summary>
        /// Asks the ERP for the article without any dialog or window changes. True only when an
        /// article comes back with a non-empty number, and a reflection failure disconnects.
        /// </summary>
        public bool HasItemNumber(string itemNumber)
        {
            if (!IsConnected())
            {
                return false;
            }

            bool ret = false;
            try
            {
                //call the method GetArticleItem
                object lDataCommands = Convert.ChangeType(_DataCommandsProp.GetValue(_AppMannager, null), _TIDataCommands);
                object lArticleItem = Convert.ChangeType(_MGetArticleItem.Invoke(lDataCommands, new object[] { itemNumber }), _TArticleItem);

                if (lArticleItem == null)
                {
                    return false;
                }

                string lItemNumber = _ArticleNumberProp.GetValue(lArticleItem, null).ToString();

                if (!string.IsNullOrEmpty(lItemNumber))
                {
                    return true;
                }
            }
            catch
            {
                Disconnect();
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Looks up an article and returns its label, or an empty string when not connected, not
        /// found, unlabelled or on any error. Unlike other lookups, a failure here does not
        /// disconnect.
        /// </summary>
        public string GetArticleLabel(string itemNumber)
        {
            if (!IsConnected())
            {
                return string.Empty;
            }

            string lLabel = string.Empty;

            try
            {
                if (!PrepareProcess())
                {
                    return string.Empty;
                }

                //call the method GetArticleItem
                object lDataCommands = Convert.ChangeType(_DataCommandsProp.GetValue(_AppMannager, null), _TIDataCommands);
                object lArticleItem = Convert.ChangeType(_MGetArticleItem.Invoke(lDataCommands, new object[] { itemNumber }), _TArticleItem);

                if (lArticleItem == null)
                {
                    return string.Empty;
                }

                string label = _ArticleLabelProp.GetValue(lArticleItem, null).ToString();

                if (!string.IsNullOrEmpty(label))
                {
                    return label;
                }
            }
            catch
            {
            }

            return lLabel;
        }

        /// <summary>
        /// Returns Undef for a missing article or an unknown quantity type
        /// </summary>
        /// <param name="articleItem"></param>
        /// <returns></returns>
        private ArticleQuantityType GetQuantityType(object articleItem)
        {
            if (articleItem == null)
            {
                return ArticleQuantityType.Undef;
            }
            // The property value is compared through its string form. Example: a value printing as
            // "2" gives Profile, and anything other than "1", "2" or "3" gives Undef.
            string lQuantityType = _QuantityTypeProp.GetValue(articleItem, null).ToString();
            switch (lQuantityType)
            {
                case "1": //piece
                    return ArticleQuantityType.Piece;
                case "2": //profile
                    return ArticleQuantityType.Profile;
                case "3": //plate
                    return ArticleQuantityType.Plate;
                default:
                    return ArticleQuantityType.Undef;
            }
        }

        /// <summary>
        /// Calls the ERP running check on every call and fills _CurrentApp lazily when it is
        /// missing. Whenever the result is false, the cached current app is dropped.
        /// </summary>
        public bool IsConnected()
        {
            if (_MIsERPlusRunning != null && _AppMannager != null)
            {
                var lIsConnected = _MIsERPlusRunning.Invoke(_AppMannager, null);
                _IsConnected = Convert.ToBoolean(lIsConnected);

                if (_IsConnected)
                {
                    _CurrentApp = _CurrentApp != null ? _CurrentApp : _CurrentAppProp.GetValue(_AppMannager, null);

                    if (_CurrentApp == null)
                    {
                        _IsConnected = false;
                    }
                }
            }
            else
            {
                _IsConnected = false;
            }

            if (!_IsConnected)
            {
                _CurrentApp = null;
            }
            return _IsConnected;
        }

        /// <summary>
        /// Closes the ERP application only when it was started in special-process mode, then
        /// disposes the manager. The stored state ends as disconnected even when no manager
        /// existed.
        /// </summary>
        public void Disconnect()
        {
            if (_AppMannager != null)
            {
                if (_CurrentApp != null && Convert.ToBoolean(_IsSpecialProcessProp.GetValue(_AppMannager, null)))
                {
                    if (_MClose != null)
                        _MClose.Invoke(_CurrentApp, null);
                    _CurrentApp = null;
                }

                _MAppManagerDispose.Invoke(_AppMannager, null);
                _AppMannager = null;
            }

            _IsConnected = false;
        }

        /// <summary>
        /// Requires exactly one top-level project and throws otherwise. It stamps version and date,
        /// writes XML plus DTD to the temp folder, asks the ERP to import the file and gives back
        /// the ERP result as orderID.
        /// </summary>
        public bool SendOrder(IERPProject iProject, out int orderID)
        {
            var projects = iProject as ERPlusData.PROJECTS;

            if (projects.Items.Count != 1)
            {
                throw new InvalidOperationException("Only one project can be exported at once");
            }

            //adjust version
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            projects.version = version.FileVersion;
            // The date is written as day, month and year with dots, for example 05.03.2024.
            projects.created = DateTime.Today.ToString("dd.MM.yyyy");

            //save xml
            var project = projects.Items.First().label;
            //store both files in the same folder so that the DTD will be read
            string fileDir = Path.GetTempPath();
            // The file names are fixed, so each call overwrites the previous export in the temp
            // folder.
            string fileName = @"erplus_export.xml";
            string path = fileDir + fileName;
            //file is needed for schema-validation when reading
            string dtdName = @"ERPlusData.dtd";
            string dtdpath = fileDir + dtdName;

            string tmpFilePath = path;

            XmlWriterSettings lSettings = new XmlWriterSettings();
            lSettings.Indent = true;
            // The XML is written in ISO-8859-1. The DOCTYPE names the DTD by its bare file name,
            // so the DTD must sit in the same folder as the XML.
            lSettings.Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
            using (XmlWriter writer = XmlWriter.Create(tmpFilePath, lSettings))
            {
                writer.WriteDocType("PROJECTS", null, dtdName, null);
                var serializer = new XmlSerializer(projects.GetType());
                var lNameSpace = new XmlSerializerNamespaces();
                // An empty prefix and namespace stop XmlSerializer from adding its default xsi and
                // xsd namespace declarations to the root element.
                lNameSpace.Add("", "");
                serializer.Serialize(writer, projects, lNameSpace);
                writer.Flush();
            }

            // The DTD comes from an embedded resource and is written next to the XML before the
            // import reads both files.
            System.IO.File.WriteAllBytes(dtdpath, Resources.ERPlusData);

            var lResult = ImportPieceListFile(project, path);


            // Both temp files are removed after the import; deletion errors are ignored and do not
            // change the result.
            try
            {
                System.IO.File.Delete(path);
                System.IO.File.Delete(dtdpath);
            }
            catch { }

            orderID = lResult;

            // Only a positive import result counts as success; 0 is also what ImportPieceListFile
            // returns on any failure.
            if (lResult > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mutable collection
        /// Sets missing or invalid article numbers to "0" and returns the items with a wrong article number
        /// </summary>
        /// <param name="items"></param>
        /// <param name="avoidInvalidArtikel"></param>
        /// <returns></returns>
        private Dictionary<ERPlusData.Item, ResultStatus> CheckAndCorrectItemNumbers(List<ERPlusData.Item> items, bool avoidInvalidArtikel=false)
        {
            Dictionary<ERPlusData.Item, ResultStatus> errors = null;

            foreach (var item in items)
            {
                if (String.IsNullOrWhiteSpace(item.item))
                    item.item = "0";
                else if (item.item == "0")
                    continue;
                else if (avoidInvalidArtikel && !HasItemNumber(item.item))
                    item.item = "0";
                else if (!CheckItemNumber(item))
                {
                    if (errors == null)
                        errors = new Dictionary<ERPlusData.Item, ResultStatus>();

                    // Example: item number "A1" on a Profile item, which the ERP reports with
                    // quantity type "1" (Piece), is recorded as ItemNumberNotValid.
                    errors[item] = ResultStatus.ItemNumberNotValid;
                }
            }

            return errors;
        }

        private bool CheckItemNumber(ERPlusData.Item item)
        {
            // The expected quantity type follows the item's subclass; an item of any other class
            // expects Undef.
            var expectedValue = item is ERPlusData.Piece ? ArticleQuantityType.Piece :
                                item is ERPlusData.Profile ? ArticleQuantityType.Profile :
                                item is ERPlusData.Plate ? ArticleQuantityType.Plate : ArticleQuantityType.Undef;
            return CheckItemNumber(item.item, expectedValue);
        }

        /// <summary>
        /// True only when the ERP quantity type of the number equals the expected one. Exceptions
        /// from the reflection calls are not caught here and reach the caller of Validate.
        /// </summary>
        private bool CheckItemNumber(string itemNumber, ArticleQuantityType expectedValue)
        {
            if (String.IsNullOrWhiteSpace(itemNumber))
                return false;

            ArticleQuantityType lValue;
            if (!Cache.TryGetValue(itemNumber, out lValue))
            {
                if (!IsConnected())
                    return false;

                //call the method GetArticleItem
                object lDataCommands = Convert.ChangeType(_DataCommandsProp.GetValue(_AppMannager, null), _TIDataCommands);
                object lArticleItem = Convert.ChangeType(_MGetArticleItem.Invoke(lDataCommands, new object[] { itemNumber }), _TArticleItem);

                if (lArticleItem == null)
                    return false;

                var label = _ArticleLabelProp.GetValue(lArticleItem, null).ToString();

                // Only articles with a non-empty label are cached. For others lValue stays at the
                // enum default and is compared as it is.
                if (!String.IsNullOrEmpty(label))
                {
                    lValue = GetQuantityType(lArticleItem);
                    Cache.Add(itemNumber, lValue);
                }
            }

            return lValue == expectedValue;
        }

        /// <summary>
        /// Shows the ERP piece-list import for the given project and file, then returns focus to
        /// this process. The result becomes the return value, and 0 means not connected,
        /// preparation failed, no result or an exception, after which it disconnects.
        /// </summary>
        private int ImportPieceListFile(string project, string fileName)
        {
            int ret = 0;

            if (!IsConnected())
            {
                return ret;
            }

            try
            {
                if (!PrepareProcess())
                {
                    return ret;
                }

                object lMainCommands = Convert.ChangeType(_MainCommandsProp.GetValue(_AppMannager, null), _TIMainCommands);

                //call the method ShowImportAthenaPieceList
                object lResult = _MShowImportAthenaPieceList.Invoke(lMainCommands, new object[] { project, fileName });
                
                Process lCurrenProcess = Process.GetCurrentProcess();
                if (lCurrenProcess != null)
                {
                    SetForegroundWindow(lCurrenProcess.MainWindowHandle);
                }

                if (lResult != null)
                {
                    ret = Convert.ToInt32(lResult);
                }
            }
            catch
            {
                Disconnect();
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Matches project numbers case-insensitively by upper-casing both sides. Null means no
        /// projects could be read or none matched.
        /// </summary>
        public ProjectItem GetProjectItem(string number)
        {
            ProjectItem result = null;
            List<ProjectItem> projectItems = GetAllProjects();
            string numberAsUpper = number.ToUpper();
            if (projectItems != null)
            {
                result = projectItems.Find(
                    delegate (ProjectItem p)
                    {
                        return numberAsUpper.Equals(p.ProjectNumber.ToUpper());
                    });
            }
            return result;
        }

        /// <summary>
        /// returns null, if not initialized
        /// </summary>
        /// <returns></returns>
        private List<ProjectItem> GetAllProjects()
        {
            if (_MGetAllProjects == null ||
                !ProjectItem.IsInitialized)
            {
                return null;
            }

            List<ProjectItem> result = new List<ProjectItem>();
            try
            {
                object lDataCommands = Convert.ChangeType(_DataCommandsProp.GetValue(_AppMannager, null), _TIDataCommands);
                var lResultI = _MGetAllProjects.Invoke(lDataCommands, new object[] { });
                System.Collections.IList lResult = lResultI as System.Collections.IList;
                if (lResult != null)
                {
                    foreach (object obj in lResult)
                    {
                        result.Add(ProjectItem.Create(obj));
                    }                    
                }
            }
            catch 
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// returns all known project names or an empty list
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.ICollection<string> GetProjectNames()
        {
            List<String> result = new List<string>();
            List<ProjectItem> lAllProjects = GetAllProjects();
            if (lAllProjects != null)
            {
                lAllProjects.ForEach(
                    delegate (ProjectItem p)
                    {
                        result.Add(p.ProjectNumber);
                    });
            }
            return result;
        }

        /// <summary>
        /// Checks run in order: the project type cast, a single top-level project, project
        /// existence and completion (only when project lookup is available), a non-empty item list,
        /// measures, then article numbers. Measure and article-number errors are gathered into one
        /// result, so one item can appear twice.
        /// </summary>
        public ValidationResult Validate(IERPProject iProject, bool avoidInvalidArtikel=false)
        {
            var erpProject = iProject as ERPlusData.PROJECTS;

            if (erpProject == null)
            {
                return new ValidationResult(){ Status =  ResultStatus.ErrorOccured };
            }

            if (erpProject.Items.Count != 1)
            {
                // Throws rather than returning a status, like SendOrder.
                throw new InvalidOperationException("Only one project can be exported at once");
            }

            var projectLabel = erpProject.Items.First().label;

            if (ProjectItem.IsInitialized)
            { 
                ProjectItem existingREAL_PROJECT = GetProjectItem(projectLabel);

                if (existingREAL_PROJECT == null)
                {
                    return new ValidationResult() { Status = ResultStatus.ReferencedProjectNotFound };
                }

                if (existingREAL_PROJECT.Completed)
                {
                    return new ValidationResult(){ Status = ResultStatus.ProjectIsAlreadyCompleted };
                }
            }

            var items = new List<ERPlusData.Item>();
            foreach (var project in erpProject.Items)
            {
                items.AddRange(RetrieveItems(project));
            }

            if (items.Count == 0)
            {
                return new ValidationResult(){ Status = ResultStatus.ErrorOccured };
            }

            var itemsError = new List<Tuple<IERPItem, ResultStatus>>();

            foreach (var item in items)
            {
                var erpPlate = item as ERPlusData.Plate;

                if (erpPlate != null)
                {
                    //validate measures
                    if (OutputStringToDouble(erpPlate.width) <= 0 ||
                            OutputStringToDouble(erpPlate.height) <= 0 ||
                            OutputStringToDouble(erpPlate.depth) <= 0)
                        itemsError.Add(new Tuple<IERPItem, ResultStatus>(item, ResultStatus.Error));
                }
                else
                {
                    var erpProfile = item as ERPlusData.Profile;

                    if (erpProfile != null && OutputStringToDouble(erpProfile.length) <= 0)
                    {
                        //validate length
                        itemsError.Add(new Tuple<IERPItem, ResultStatus>(item, ResultStatus.Error));
                    }
                }

                // The amount check runs for Piece items separately from the plate and profile
                // checks above.
                var erpPiece = item as ERPlusData.Piece;

                if (erpPiece != null && OutputStringToDouble(erpPiece.amount) <= 0)
                {
                    itemsError.Add(new Tuple<IERPItem, ResultStatus>(item, ResultStatus.Error));
                }
            }

            // This step can change item numbers in the project (blank ones, and unknown ones when
            // avoidInvalidArtikel is set, become "0") before SendOrder exports it.
            var itemValidationList = CheckAndCorrectItemNumbers(items, avoidInvalidArtikel);

            if (itemValidationList != null)
            {
                foreach (var validateItem in itemValidationList)
                {
                    itemsError.Add(new Tuple<IERPItem, ResultStatus>(validateItem.Key, validateItem.Value));
                }
            }

            if (itemsError.Count > 0)
            {
                return new ValidationResult() {
                    Errors = itemsError,
                    Status =  ResultStatus.Error
                };
            }

            return new ValidationResult(){ Status = ResultStatus.OK };
        }

        /// <summary>
        /// Collects items depth-first: plates, profiles and pieces of this project come first, then
        /// those of its subprojects, then those of its groups.
        /// </summary>
        private List<ERPlusData.Item> RetrieveItems(ERPlusData.Project erpProject)
        {
            var items = new List<ERPlusData.Item>();

            foreach (var plate in erpProject.Plates)
            {
                items.Add(plate);
            }

            foreach (var profile in erpProject.Profiles)
            {
                items.Add(profile);
            }

            foreach (var piece in erpProject.Pieces)
            {
                items.Add(piece);
            }

            foreach (var subProject in erpProject.SubProjects)
            {
                items.AddRange(RetrieveItems(subProject));
            }

            foreach (var group in erpProject.Groups)
            {
                items.AddRange(RetrieveItems(group));
            }

            return items;
        }

        /// <summary>
        /// Same depth-first order as the project version; groups nest only into further groups.
        /// </summary>
        private List<ERPlusData.Item> RetrieveItems(ERPlusData.Group erpGroup)
        {
            var items = new List<ERPlusData.Item>();

            foreach (var plate in erpGroup.Plates)
            {
                items.Add(plate);
            }

            foreach (var profile in erpGroup.Profiles)
            {
                items.Add(profile);
            }

            foreach (var piece in erpGroup.Pieces)
            {
                items.Add(piece);
            }

            foreach (var subGroup in erpGroup.Groups)
            {
                items.AddRange(RetrieveItems(subGroup));
            }

            return items;
        }

        /// <summary>
        /// Non-positive values (and NaN, which fails the comparison) give an empty string. Example:
        /// 1.5 gives "1,5".
        /// </summary>
        public static string DoubleToOutputString(double value)
        {
            return (value > 0) ? value.ToString(_CultureInfo) : String.Empty;
        }

        /// <summary>
        /// Empty, null or unparseable text gives 0, so Validate treats it as an invalid measure.
        /// Thousands separators are not accepted by NumberStyles.Float.
        /// </summary>
        public static double OutputStringToDouble(string value)
        {
            double result;

            if (!Double.TryParse(value, System.Globalization.NumberStyles.Float, _CultureInfo, out result))
            {
                result = 0;
            }
            
            return result;
        }
    }
}
