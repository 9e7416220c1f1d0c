using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DalreLor;
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.CommandViews;
using PRIBEREN.Views.Controls;

namespace Model.Impl.Inventor.AddIn
{
    /// <summary>
    /// The add-in server the host loads (see PRIBEREN.addin). Activate starts the application on
    /// the host, sets the texts and message boxes, joins the host's events and gives every
    /// command a button; Deactivate undoes it.
    /// </summary>
    [Guid("7e79de04-26a0-433f-bba8-5c17acd56d92"), ComVisible(true)]
    public class AddInServer : ApplicationAddInServer
    {
        InventorApplication _App;
        readonly List<(ButtonDefinition Button, InvCommand Command)> _Buttons = new List<(ButtonDefinition, InvCommand)>();

        /// <summary>The application, for the host's automation and for scripts.</summary>
        public object AutomationInterface => _App;

        public void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime)
        {
            var host = AddInSiteObject.Application;
            var description = new AddInDescription();
            _App = new InventorApplication(host, description);

            GeometryFactory.Init(host);
            SketchBlockHelper.Init(_App);
            ModelObjectFactory.SetFeatureDisplayTexts(Text.DB["PLT_AddIn_006", "Schnitt"], Text.DB["PLT_AddIn_007", "Ausklinkung"],
                Text.DB["PLT_AddIn_008", "Klinkung"], Text.DB["PLT_AddIn_009", "Schnittebene"]);
            ManufacturingDrawing.Texts = new ManufacturingDrawingTexts(
                new Dictionary<ManufacturingDrawingTexts.Columns, string>
                {
                    { ManufacturingDrawingTexts.Columns.Amount, Text.DB["PLT_ManufacturingDrawing_001", "Anzahl"] },
                    { ManufacturingDrawingTexts.Columns.PartNumber, Text.DB["PLT_ManufacturingDrawing_002", "Artikelnummer"] },
                    { ManufacturingDrawingTexts.Columns.Description, Text.DB["PLT_ManufacturingDrawing_003", "Bezeichnung"] },
                    { ManufacturingDrawingTexts.Columns.Material, Text.DB["PLT_ManufacturingDrawing_004", "Material"] },
                    { ManufacturingDrawingTexts.Columns.CutLength, Text.DB["PLT_ManufacturingDrawing_005", "Zuschnittslänge"] },
                },
                new Dictionary<ManufacturingDrawingTexts.States, string>
                {
                    { ManufacturingDrawingTexts.States.ProcessSheet, Text.DB["PLT_ManufacturingDrawing_006", "Blatt wird erstellt"] },
                    { ManufacturingDrawingTexts.States.RemoveSheet, Text.DB["PLT_ManufacturingDrawing_007", "Blatt wird entfernt"] },
                    { ManufacturingDrawingTexts.States.UpdateSheet, Text.DB["PLT_ManufacturingDrawing_008", "Blatt wird aktualisiert"] },
                    { ManufacturingDrawingTexts.States.Deleted, Text.DB["PLT_ManufacturingDrawing_009", "Gelöscht"] },
                });
            DefinitionLibrary.InitDefaultLibraryName(Text.DB["PLT_AddIn_010", "Neue Bibliothek"]);
            Texts.InitAligmentTexts(Text.DB["PLT_AddIn_011", "Keine"], Text.DB["PLT_AddIn_012", "Links"], Text.DB["PLT_AddIn_013", "Rechts"]);
            try
            {
                InitWpfParts(description);
            }
            catch (Exception ex)
            {
                // Where WPF is missing (Mono) these parts cannot start; the model and the
                // commands start anyway, and each command stops where it first touches WPF.
                ExceptionLogger.logException("The WPF parts of the add-in are not available", ex);
            }

            _App.SubscribeEvents();

            foreach (var command in InvCommand.CreateAll(_App))
            {
                _App.RegisterCommand(command);
                var button = host.CommandManager.ControlDefinitions.AddButtonDefinition(command.Name, "PRIBEREN." + command.Name);
                button.OnExecute += context => Execute(command);
                _Buttons.Add((button, command));
            }
            ShowNewRelease(_App.Settings);
        }

        /// <summary>
        /// A newer release found by the settings' release check is told once a day at start; the
        /// settings then keep the day of the report.
        /// </summary>
        static void ShowNewRelease(PRIBEREN.Model.Application.ApplicationSettings settings)
        {
            var update = settings.UpdateInfo;
            if (update == null || settings.LastUpdateReport.Date >= DateTime.Today)
                return;
            try
            {
                new ReleaseMessageVM().MessageBox(string.Format(Text.DB["PLT_UpdateCheck_001", "Eine neue Version ({0}) ist verfügbar: {1}"], update.Version, update.DownloadLink),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                settings.ResetUpdateCheckDate();
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException("The new release could not be shown", ex);
            }
        }

        /// <summary>The view models' message box, for the message at start.</summary>
        sealed class ReleaseMessageVM : CommandVM
        {
            protected override bool OnApply() => true;
        }

        /// <summary>Asset colours, message boxes, expander states and window settings: the parts of the windows, built on WPF types.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitWpfParts(AddInDescription description)
        {
            AssetChooser.InitDisplayNames(Text.DB["PLT_AddIn_001", "Defektes Objekt"], Text.DB["PLT_AddIn_002", "Ungültiges Objekt"],
                Text.DB["PLT_AddIn_003", "Inaktives Objekt"], Text.DB["PLT_AddIn_004", "Aktives Objekt"], Text.DB["PLT_AddIn_005", "Ausgewähltes Objekt"]);
            GeneralMessageBoxHelper.Init(null, description.AppFullname);
            CommandVM.InitMessageBox(GeneralMessageBoxHelper.ShowMessageBox);
            CommandView.SetRegistryKey(description.RegKey);
            PersistentPropertyVM.SetRegistryKey(description.RegKey);
        }

        /// <summary>A click on a command's button; a failing command is logged, the host goes on.</summary>
        static void Execute(InvCommand command)
        {
            try
            {
                command.Show();
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(command.Name + " stopped at: " + command.Step, ex);
            }
        }

        public void Deactivate()
        {
            foreach (var (button, command) in _Buttons)
            {
                button.Delete();
                _App.UnregisterCommand(command);
            }
            _Buttons.Clear();
            _App.Dispose();
            _App = null;
        }

        /// <summary>Commands come through their buttons; the host's command ids are not used.</summary>
        public void ExecuteCommand(int CommandID)
        {
        }
    }
}
