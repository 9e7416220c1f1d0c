/*
 * Home screen view model exposing version text, project and document lists, and language-dependent
 * web links for binding. The constructor reads the application settings once: the major.minor
 * version, the current language, and the parts used to build the help address; the links do not
 * change afterwards. Collections and command properties start empty or unset and are meant to be
 * filled or overridden by derived classes through their protected setters and virtual members.
 * OnApply does nothing and reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using PRIBEREN.ViewModels.Core;

using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Application;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class HomeScreenVM : CommandVM
    {
        /// <summary>
        /// Pairs an arbitrary project object with the text shown for it.
        /// </summary>
        public class Project
        {
            public Object Item { get; }

            public String DisplayName { get; }

            public Project(Object item, String displayName)
            {
                Item = item;
                DisplayName = displayName;
            }
        }

        public class Document
        {
            public Object Item { get; }

            public String DocumentType { get; }

            public String DisplayName { get; }

            public DateTime LastWriteTime { get; }

            public Int64 FileSize { get; }

            /// <summary>
            /// Integer division by 1024 truncates, so 1,535 bytes show as "1 KB" and anything under
            /// 1,024 as "0 KB"; N0 adds the current culture's group separators.
            /// </summary>
            public String FileSizeText => (FileSize / 1024).ToString("N0") + " KB";

            public ImageSource IconSource { get; }

            public ICommand OpenDocumentCmd { get; }

            public Document(Object item, String documentType, String displayName, DateTime lastWriteTime, Int64 fileSize, ImageSource iconSource, ICommand openDocumentCmd)
            {
                Item = item;
                DocumentType = documentType;
                DisplayName = displayName;
                LastWriteTime = lastWriteTime;
                FileSize = fileSize;
                IconSource = iconSource;
                OpenDocumentCmd = openDocumentCmd;
            }
        }

        /// <summary>
        /// Plain lists; AreDocumentsAvailable and OpenDocumentsVisibility compute from their
        /// current contents on each read, and nothing in this class raises a change notification
        /// for them.
        /// </summary>
        public ICollection<Project> Projects { get; protected set; } = new List<Project>();

        public ICollection<Document> Documents { get; protected set; } = new List<Document>();

        public ICollection<Document> OpenDocuments { get; protected set; } = new List<Document>();

        private const String _NewFunctionalitiesLinkDE = "https://www.vendor.example/de/products/app/";
        private const String _NewFunctionalitiesLinkEN = "https://www.vendor.example/en/products/app/";

        private readonly Uri _SupportLinkDE = new Uri("https://vendor.example/de/support/");
        private readonly Uri _SupportLinkEN = new Uri("https://vendor.example/en/support/");
        private readonly Uri _NewFunctionalitiesLink;
        private readonly Uri _HelpLink;
        private readonly Uri _ELearningLink = new Uri("https://learning.vendor.example/index");
        private readonly Language _LandId;

        public HomeScreenVM(IApplication application)
        {
            ProductVersion = $"{application.Settings.Version.Major}.{application.Settings.Version.Minor}";

            _LandId = application.Settings.CurrentLanguage;

            // Only German selects the German page; every other language falls back to English.
            String newFunctionalitiesLink = _LandId == Language.De ? _NewFunctionalitiesLinkDE : _NewFunctionalitiesLinkEN;
            _NewFunctionalitiesLink = new Uri(newFunctionalitiesLink);

            String version = $"{application.Settings.Version.Major}.{application.Settings.Version.Minor}";
            // Joins the company website setting, the major.minor version, the app alias and the
            // language's string form with slashes, ending in one, so version 5.2 gives a
            // "/help/5.2/" segment; new Uri throws if the settings yield an invalid address, which
            // stops construction.
            String linkHelp = "https://" + application.Settings.CompanyWebsite + "/help/" + version + "/" + application.Settings.AppAlias + "/" + _LandId.ConvertToString() + "/";
            _HelpLink = new Uri(linkHelp);

        }

        public String ProductVersion { get; }

        public BitmapSource ProductLogo { get; protected set; }

        public Boolean AreDocumentsAvailable => Documents.Any();

        public Visibility OpenDocumentsVisibility
        {
            get
            {
                // Collapsed when no documents are open, so the section is hidden instead of shown
                // empty.
                if (!OpenDocuments.Any())
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public virtual Project SelectedProject { get; set; }

        public Uri NewFunctionalities => _NewFunctionalitiesLink;

        public Uri Support
        {
            get
            {
                // Chosen on each read from the language captured in the constructor, with English
                // for any language other than German.
                if (_LandId == Language.De)
                    return _SupportLinkDE;
                return _SupportLinkEN;
            }
        }

        public Uri Help => _HelpLink;

        public Uri ELearning => _ELearningLink;

        /// <summary>
        /// Each tuple pairs a command with its label text; both collections stay null unless a
        /// derived class assigns them.
        /// </summary>
        public ICollection<Tuple<ICommand, String>> OpenCommands { get; protected set; }

        public ICollection<Tuple<ICommand, String>> NewCommands { get; protected set; }

        /// <summary>
        /// These command properties return null unless a derived class overrides them.
        /// </summary>
        public virtual ICommand CmdPart { get; }

        public virtual ICommand CmdAssembly { get; }

        public virtual ICommand CmdDrawing { get; }

        public virtual ICommand CmdPresentation { get; }

        public virtual ICommand CmdOpenDocument { get; }

        public virtual ICommand CmdImportCADFile { get; }

        /// <summary>
        /// The home screen has nothing to apply, so this always reports success.
        /// </summary>
        protected override Boolean OnApply()
        {
            return true;
        }
    }
}
