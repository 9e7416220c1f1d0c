/*
 * Connects to an installed ERP server at runtime through reflection, so no compile-time reference
 * to its assembly is needed. Init finds the install folder in the registry, loads the server
 * assembly from its bin folder and starts the server. It then caches in fields the interface
 * methods, the article type and that type's ArticleNumber property. Connect invokes the cached
 * connect method and records the outcome in _IsConnected. FindItem needs both steps done before it
 * can open the article selection and turn the chosen article into an ItemNumber. Most failures are
 * reported as false plus a message in an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using DalreLor;
using Microsoft.Win32;
using System.Reflection;

namespace PRIBEREN.ERPSystems.Implementations
{
    /// <summary>
    /// Holds the reflected server object and member handles between calls, so one instance must run
    /// Init, then Connect, before FindItem.
    /// </summary>
    class ERPlusImpl : IERPSystem
    {
        #region Implementation IErpSystem

        /// <summary>
        /// Get id
        /// </summary>
        /// <returns></returns>
        public String Id()
        {
            return "TODO: generate unique id";
        }

        #endregion Implementation IErpSystem
        #region Implementation IErpSystem

        /// <summary>
        /// Server object returned by StartServer, kept only if it implements the server interface;
        /// it stays null until Init gets that far.
        /// </summary>
        private object _Server = null;

        /// <summary>
        /// These handles come from the interface type, which is why Init checks that _Server
        /// implements that interface before caching them.
        /// </summary>
        MethodInfo _MethodConnectERPlus = null;
        MethodInfo _MShowInsertSingleArticle = null;
        MethodInfo _MShowImportPieceList = null;

        /// <summary>
        /// Only a successful Connect sets this; Init, Disconnect and failed connects clear it.
        /// </summary>
        bool _IsConnected = false;

        /// <summary>
        /// Runs at garbage collection. Disconnect only clears the flag, so the finalizer touches
        /// nothing on the server object.
        /// </summary>
        ~ERPlusImpl()
        {
            if (IsConnected())
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Load Assembly from file
        /// </summary>
        /// <param name="aAssemblyName">Assembly file</param>
        /// <param name="aErrorMessageIfNok">Error message if Nok</param>
        /// <returns>Assembly</returns>
        private Assembly LoadAssembly(string aAssemblyName, out string aErrorMessageIfNok)
        {
            // A missing file is reported before loading, so the caller gets a coded message
            // instead of the loader's exception text.
            if (!File.Exists(aAssemblyName))
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_001", "Can't find assembly file");
                return null;
            }

            // Every return path of this method sets the out message, as the compiler requires.
            aErrorMessageIfNok = "";
            Assembly retVal = null;

            try
            {
                // LoadFrom loads by path, so the assembly's dependencies are also probed in the
                // same bin folder. Load errors such as a bad image become the returned message.
                retVal = Assembly.LoadFrom(aAssemblyName);
            }
            catch (Exception ex)
            {
                aErrorMessageIfNok = ex.Message;
                return null;
            }

            return retVal;
        }

        /// <summary>
        /// Steps run in a fixed order and stop with false at the first failure, because each step
        /// needs the type or object found by the one before. Fields set before a failure keep their
        /// values.
        /// </summary>
        public bool Init(out String aErrorMessageIfNok)
        {
            // Re-running Init drops any earlier connection state, so Connect must be called again
            // afterwards.
            _IsConnected = false;
            aErrorMessageIfNok = "";

            // The key is looked up in the native registry view first.
            RegistryKey tKeyToOpen = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TAProject\ERPlus");

            if (tKeyToOpen == null)
            {
                // Falls back to the Wow6432Node copy of the key, where 32-bit installs register on
                // 64-bit Windows.
                tKeyToOpen = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TAProject\ERPlus");
            }

            if (tKeyToOpen == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_002", "Can't find ERPlus installation");
                return false;
            }

            // AppDir is the install folder; a null or empty value stops Init.
            string erplusPath = (string)tKeyToOpen.GetValue("AppDir");

            if (string.IsNullOrEmpty(erplusPath))
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_003", "Can't find \"AppDir\" registry parameter for ERPlus");
                return false;
            }

            // Example: an AppDir of D gives D\bin\, so the first file tried is
            // D\bin\ERPlusNET.Ath.dll.
            string tBinFile = erplusPath + @"\bin\";

            // Load ERPlusNET.Ath.dll
            string tFileName = "ERPlusNET.Ath.dll";
            // On failure, the first reason is left in aErrorMessageIfNok.
            Assembly tAssemblyServerErPlus = LoadAssembly(tBinFile + tFileName, out aErrorMessageIfNok);

            if (tAssemblyServerErPlus == null)
            {
                // Load ERPlusNET.Ath.3.5.dll
                string tErrorMessage = string.Empty;
                tFileName = "ERPlusNET.Ath.3.5.dll";
                // Second attempt with the alternative build. Its message goes into a local so the
                // first reason is not overwritten.
                tAssemblyServerErPlus = LoadAssembly(tBinFile + tFileName, out tErrorMessage);

                // Both reasons are kept, first then second, separated by a newline.
                if (string.IsNullOrEmpty(tErrorMessage) == false)
                {
                    aErrorMessageIfNok = aErrorMessageIfNok + "\n" + tErrorMessage;
                }
            }

            if (tAssemblyServerErPlus == null)
            {
                // Covers a load failure whose exception carried an empty message.
                if (string.IsNullOrEmpty(aErrorMessageIfNok))
                {
                    aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_004", "Can't load assembly");
                }
                return false;
            }

            // Get server manager
            Type tServerManagerType = tAssemblyServerErPlus.GetType("ERPlusNET.Interfaces.Athena.ServerManager");

            if (tServerManagerType == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_005", "Can't get server manager type");
                return false;
            }

            // Requires a public parameterless constructor on the server manager type.
            object tServerManagerInstance = Activator.CreateInstance(tServerManagerType);

            if (tServerManagerInstance == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_006", "Can't create server manager instance");
                return false;
            }

            // The method is invoked below with no arguments, so a parameterless StartServer is
            // expected.
            MethodInfo tMethodStartServer = tServerManagerType.GetMethod("StartServer");

            if (tMethodStartServer == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_007", "Can't get method 'StartServer'");
                return false;
            }

            // Get server
            Type tServerInterfaceType = tAssemblyServerErPlus.GetType("ERPlusNET.Interfaces.Athena.IAthenaServer");

            if (tServerInterfaceType == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_008", "Can't get server interface");
                return false;
            }

            object tServer = tMethodStartServer.Invoke(tServerManagerInstance, null);

            if (tServer == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_009", "Can't call method 'StartServer'");
                return false;
            }

            // The server is kept only if it implements IAthenaServer, because the methods below
            // are taken from that interface and Invoke needs a target of a matching type.
            _Server = tServerInterfaceType.IsInstanceOfType(tServer) ? tServer : null;

            if (_Server == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_010", "Can't get server interface from 'StartServer'");
                return false;
            }

            // All three method handles must exist for Init to succeed. The connect method serves
            // Connect and the single-article method serves FindItem.
            _MethodConnectERPlus = tServerInterfaceType.GetMethod("ConnectERPlus");
            if (_MethodConnectERPlus == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_011", "Can't get method 'ConnectERPlus'");
                return false;
            }

            _MShowInsertSingleArticle = tServerInterfaceType.GetMethod("ShowInsertSingleArticle");
            if (_MShowInsertSingleArticle == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_012", "Can't get method 'ShowInsertSingleArticle'");
                return false;
            }

            _MShowImportPieceList = tServerInterfaceType.GetMethod("ShowImportPieceList");
            if (_MShowImportPieceList == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_013", "Can't get method 'ShowImportPieceList'");
                return false;
            }

            // ArticleExchangeItem type
            _TArticel = tAssemblyServerErPlus.GetType("ERPlusNET.Interfaces.Athena.ArticleExchangeItem");

            if (_TArticel == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_014", "Can't get type 'ArticleExchangeItem'");
                return false;
            }

            _PIArticleNumber = _TArticel.GetProperty("ArticleNumber");

            if (_PIArticleNumber == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_015", "Can't get property info 'ArticleNumber'");
                return false;
            }
            
            // Success here means loaded and resolved, not connected; _IsConnected is still false.
            return true;
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="aErrorMessageIfNok">Error message if connecting Nok</param>
        /// <returns>Result</returns>
        public bool Connect(out string aErrorMessageIfNok)
        {
            // A failed or repeated Connect always starts from the disconnected state.
            _IsConnected = false;
            aErrorMessageIfNok = "";

            // Init must have succeeded at least as far as caching the connect method.
            if (_Server == null || _MethodConnectERPlus == null)
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_016", "Server is not initialized");
                return false;
            }

            try
            {
                // ConnectERPlus is called with no arguments, and its result is read as a boolean,
                // so null gives false. Exceptions thrown inside it arrive at the catch wrapped in
                // TargetInvocationException.
                object erplus = _MethodConnectERPlus.Invoke(_Server, null);
                _IsConnected = Convert.ToBoolean(erplus);
            }
            catch
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_017", "Connection error to ERPlus server");
                _IsConnected = false;
            }

            // A plain false result with no exception still gets a message, so false is never
            // returned with an empty message.
            if (!_IsConnected && string.IsNullOrEmpty(aErrorMessageIfNok))
            {
                aErrorMessageIfNok = DalreLor.Main.msgGet("ATH_ERP_018", "Can't connect to ERPlus system");
            }

            return _IsConnected;
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            // Only the flag is cleared; the server object and cached methods remain, so Connect
            // can be called again without Init.
            _IsConnected = false;
        }

        /// <summary>
        /// FindItem
        /// </summary>
        public ItemNumber FindItem(String Param1, String Param2)
        {
            // Both early checks return ItemNumber.Empty.
            if (!IsConnected())
            {
                return ItemNumber.Empty;
            }

            if (_MShowInsertSingleArticle == null || _Server == null)
            {
                return ItemNumber.Empty;
            }

            Object erPlusArticle = null;

            try
            {
                // Opens the server's single-article selection with both parameters passed through
                // unchanged. ChangeType only lets through a result that already is the article
                // type or null. Any exception, including a failed conversion, leaves erPlusArticle
                // null.
                erPlusArticle = Convert.ChangeType(
                    _MShowInsertSingleArticle.Invoke(_Server, new object[] { Param1, Param2 }),
                    _TArticel);
            }
            catch
            {
                erPlusArticle = null;
            }

            // When no article comes back, the result is null, not ItemNumber.Empty, so callers
            // must handle both.
            if (erPlusArticle == null)
            {
                return null;
            }

            string retVal = null;

            try
            {
                // A null ArticleNumber throws on ToString and is caught, so the result is then an
                // ItemNumber built from null.
                retVal = _PIArticleNumber.GetValue(erPlusArticle, null).ToString();
            }
            catch
            {
                retVal = null;
            }

            return new ItemNumber(retVal);
        }

        /// <summary>
        /// Set by Init and read only by FindItem.
        /// </summary>
        Type _TArticel = null;
        PropertyInfo _PIArticleNumber = null;
        

        /// <summary>
        /// IsConnected
        /// </summary>
        /// <returns>Result</returns>
        public bool IsConnected()
        {
            // Reports the last Connect result as cleared by Init and Disconnect; it does not check
            // the server.
            return _IsConnected;
        }

        /// <summary>
        /// SendOrder
        /// </summary>
        /// <param name="erpProjects">Projects</param>
        /// <param name="orderID">Order internal id)</param>
        /// <returns>Result</returns>
        public bool SendOrder(IERPProject erpProjects, out int orderID)
        {
            orderID = 0;
            return false;
        }

        /// <summary>
        /// GetProjectNames
        /// </summary>
        /// <returns>Collection with names if project</returns>
        public ICollection<string> GetProjectNames()
        {
            return new List<string>();
        }

        /// <summary>
        /// GetValidationResult
        /// </summary>
        /// <returns>ValidationResult</returns>
        public ValidationResult Validate(IERPProject erpProjects, bool avoidInvalidArtikel = false)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns weather an item number equal to the given exists
        /// </summary>
        /// <param name="itemNumber">The name of the given parameter</param>
        /// <returns>Item number of item</returns>
        public bool HasItemNumber(string itemNumber)
        {
            throw new NotSupportedException();
        }

        
        public string GetArticleLabel(string itemNumber)
        {
            throw new NotSupportedException();
        }
        #endregion Implementation IErpSystem
    }
}
