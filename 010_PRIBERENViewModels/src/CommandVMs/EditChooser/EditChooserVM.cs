/*
 * Builds the set of edit buttons offered for a selection of model objects. The constructor first
 * scans the selection and switches on one flag per object kind found: bar, parametric profile,
 * norm bar, fastener, panel or logiKal element. It then creates one ButtonItem per switched-on
 * flag, in a fixed order. Each button is bound to a lazily created command that calls an abstract
 * edit method implemented by a subclass. Static helpers let subclasses split selected bars into
 * plain bars, parametric profiles and norm bars.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.EditChooser
{
    /// <summary>
    /// Immutable button description: label text, icon path and the command the button runs.
    /// </summary>
    public class ButtonItem
    {
        public string Text { get; }
        public string Icon { get; }
        public ICommand Command { get; }

        /// <summary>
        /// Text and icon are checked only in DEBUG builds; a null command throws
        /// NullReferenceException in every build.
        /// </summary>
        public ButtonItem(string text, string icon, ICommand command)
        {
            CheckParameters(text, icon);

            Text = text;
            Icon = icon;
            Command = command ?? throw new NullReferenceException();
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from non-DEBUG builds, so release
        /// builds accept empty text or icon without error.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckParameters(string text, string icon)
        {
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(icon))
            {
                throw new ArgumentException("Wrong text or icon.");
            }
        }
    }
    public abstract class EditChooserVM : CommandVM
    {
        /// <summary>
        /// The selection the chooser was created for. SetEnabledObjectTypes reads it during
        /// construction, and subclasses can use it afterwards.
        /// </summary>
        protected readonly ICollection<ContextDependentInstance> _SelectedObjects;

        #region Commands

        ICommand _CmdBar;
        /// <summary>
        /// Each command property creates its RelayCommand on first read and returns that same
        /// instance on later reads. The lambda ignores its parameter and dispatches to the matching
        /// abstract Edit method.
        /// </summary>
        public ICommand CmdBar
        {
            get
            {
                if (_CmdBar == null)
                {
                    _CmdBar = new RelayCommand(o => EditBar());
                }
                return _CmdBar;
            }
        }

        ICommand _CmdPanel;
        public ICommand CmdPanel
        {
            get
            {
                if (_CmdPanel == null)
                {
                    _CmdPanel = new RelayCommand(o => EditPanel());
                }
                return _CmdPanel;
            }
        }

        ICommand _CmdNormBar;
        public ICommand CmdNormBar
        {
            get
            {
                if (_CmdNormBar == null)
                {
                    _CmdNormBar = new RelayCommand(o => EditNormBar());
                }
                return _CmdNormBar;
            }
        }

        ICommand _CmdFastener;
        public ICommand CmdFastener
        {
            get
            {
                if (_CmdFastener == null)
                {
                    _CmdFastener = new RelayCommand(o => EditFastener());
                }
                return _CmdFastener;
            }
        }

        ICommand _CmdParametricProfile;
        public ICommand CmdParametricProfile
        {
            get
            {
                if (_CmdParametricProfile == null)
                {
                    _CmdParametricProfile = new RelayCommand(o => EditParametricProfile());
                }
                return _CmdParametricProfile;
            }
        }

        ICommand _CmdLogiElem;
        public ICommand CmdLogiElem
        {
            get
            {
                if (_CmdLogiElem == null)
                {
                    _CmdLogiElem = new RelayCommand(o => EditLogiElem());
                }
                return _CmdLogiElem;
            }
        }

        #endregion Commands

        #region Member

        /// <summary>
        /// Implemented by subclasses; each is invoked when its button's command executes.
        /// </summary>
        protected abstract void EditBar();
        protected abstract void EditPanel();
        protected abstract void EditNormBar();
        protected abstract void EditFastener();
        protected abstract void EditParametricProfile();
        protected abstract void EditLogiElem();

        /// <summary>
        /// These flags are set only by SetEnabledObjectTypes. They start false and are never reset,
        /// so each records whether at least one selected object of that kind was seen.
        /// </summary>
        bool BarEnabled { get; set; }
        bool ParametricProfileEnabled { get; set; }
        bool FastenerEnabled { get; set; }
        bool PanelEnabled { get; set; }
        bool NormBarEnabled { get; set; }
        bool LogiElemsEnabled { get; set; }

        /// <summary>
        /// The list of buttons that are shown in the UI
        /// </summary>
        public IReadOnlyCollection<ButtonItem> Buttons { get; }

        #endregion Member

        /// <summary>
        /// The order matters: SetEnabledObjectTypes must run before CreateButtons, because the
        /// buttons are chosen from the flags. Buttons is computed once here, so later changes to
        /// the selection collection do not rebuild it.
        /// </summary>
        protected EditChooserVM(ICollection<ContextDependentInstance> selectedObjects, bool isLightTheme)
        {
            _SelectedObjects = selectedObjects;

            SetEnabledObjectTypes();

            Buttons = CreateButtons(isLightTheme);
        }

        #region Button (re)creation
        /// <summary>
        /// Adds buttons in the fixed order bar, parametric profile, norm bar, fastener, panel,
        /// logiKal element, whatever order the selection had. The theme flag picks between the
        /// Light and Dark icon folders. For example, a selection holding a panel and then a plain
        /// bar yields two buttons: bar first, then panel.
        /// </summary>
        private IReadOnlyCollection<ButtonItem> CreateButtons(bool isLightTheme)
        {
            var result = new List<ButtonItem>();

            if (BarEnabled)
            {
                result.Add(
                    new ButtonItem(
                        Text.DB["PLT_CutBars_021", "Stab"]
                        , isLightTheme ?
                            "..\\Resources\\EditCommands\\Light\\EditBar_Light.ico" :
                            "..\\Resources\\EditCommands\\Dark\\EditBar_Dark.ico",
                        CmdBar));
            }

            if (ParametricProfileEnabled)
            {
                result.Add(
                    new ButtonItem(
                        Text.DB["PLT_EditChooser_001", "Halbzeug"]
                        , isLightTheme ?
                            "..\\Resources\\EditCommands\\Light\\EditParametricProfile_Light.ico" :
                            "..\\Resources\\EditCommands\\Dark\\EditParametricProfile_Dark.ico",
                        CmdParametricProfile));
            }

            if (NormBarEnabled)
            {
                result.Add(
                    new ButtonItem(
                        Text.DB["PLT_EditChooser_004", "Normprofil"]
                        , isLightTheme ?
                            "..\\Resources\\EditCommands\\Light\\EditNormBar_Light.ico" :
                            "..\\Resources\\EditCommands\\Dark\\EditNormBar_Dark.ico",
                        CmdNormBar));
            }

            if (FastenerEnabled)
            {
                result.Add(
                    new ButtonItem(
                        Text.DB["PLT_EditChooser_002", "Verbindungselement"]
                        , isLightTheme ?
                            "..\\Resources\\EditCommands\\Light\\EditFasteners_Light.ico" :
                            "..\\Resources\\EditCommands\\Dark\\EditFasteners_Dark.ico",
                        CmdFastener));
            }

            if (PanelEnabled)
            {
                result.Add(
                    new ButtonItem(
                        Text.DB["PLT_EditChooser_003", "Füllung"]
                        , isLightTheme ?
                            "..\\Resources\\EditCommands\\Light\\EditPanel_Light.ico" :
                            "..\\Resources\\EditCommands\\Dark\\EditPanel_Dark.ico",
                        CmdPanel));
            }

            if (LogiElemsEnabled)
            {
                result.Add(
                    new ButtonItem(
                        Text.DB["PLT_EditChooser_005", "Logikal-Element"]
                        , isLightTheme ?
                            "..\\Resources\\EditCommands\\Light\\EditLogiKalElement_Light.ico" :
                            "..\\Resources\\EditCommands\\Dark\\EditLogiKalElement_Dark.ico",
                        CmdLogiElem));
            }

            // AsReadOnly wraps the list, so callers of Buttons cannot add or remove items.
            return result.AsReadOnly();

        }
        #endregion Button (re)creation

        #region Helper methods
        /// <summary>
        /// A bar sets a flag for each check its definition passes, so a bar passing both the
        /// parametric-profile and norm-bar checks enables both buttons. Only a bar passing neither
        /// check enables BarEnabled. An element reference enables LogiElemsEnabled only when
        /// ModelHelper.IsLogiKalElement accepts its source. References of any other type are
        /// ignored.
        /// </summary>
        protected void SetEnabledObjectTypes()
        {
            foreach (var selectedObject in _SelectedObjects)
            {
                if (selectedObject.Reference is IBar bar)
                {
                    bool isParametricProfle = BarDefinition.IsParametricProfile(bar.Definition);
                    bool isNormBar = BarDefinition.IsNormBar(bar.Definition);

                    if (isParametricProfle)
                    {
                        ParametricProfileEnabled = true;
                    }

                    if (isNormBar)
                    {
                        NormBarEnabled = true;
                    }

                    if (!isNormBar && !isParametricProfle)
                    {
                        BarEnabled = true;
                    }
                }
                else if (selectedObject.Reference is IPanel)
                {
                    PanelEnabled = true;
                }
                else if (selectedObject.Reference is IFastener)
                {
                    FastenerEnabled = true;
                }
                else if (selectedObject.Reference is IElementRef elementRef)
                {
                    if (ModelHelper.IsLogiKalElement(elementRef.Source))
                    {
                        LogiElemsEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// With isGetBars true, yields every bar that is not a parametric profile, norm bars
        /// included; with false, yields only parametric profiles. Example: for input [plain, norm,
        /// profile], true gives [plain, norm] and false gives [profile]. Evaluation is deferred
        /// until the caller enumerates.
        /// </summary>
        protected static IEnumerable<ContextDependentInstance<IBar>> GetBarsOrProfiles(IEnumerable<ContextDependentInstance<IBar>> barsAndProfiles, bool isGetBars = true)
        {
            foreach (var bar in barsAndProfiles)
            {
                bool isParametricProfile = BarDefinition.IsParametricProfile(bar.Reference.Definition);
                bool getBars = isGetBars && !isParametricProfile;
                bool getParametricProfiles = !isGetBars && isParametricProfile;

                if (getBars || getParametricProfiles)
                {
                    yield return bar;
                }
            }
        }
        /// <summary>
        /// Yields bars whose definition passes the norm-bar check, whether or not it also passes
        /// the parametric-profile check.
        /// </summary>
        protected static IEnumerable<ContextDependentInstance<IBar>> GetNormBars(IEnumerable<ContextDependentInstance<IBar>> bars)
        {
            foreach (var bar in bars)
            {
                if (BarDefinition.IsNormBar(bar.Reference.Definition))
                {
                    yield return bar;
                }
            }
        }
        /// <summary>
        /// Unlike GetBarsOrProfiles, this excludes both parametric profiles and norm bars, which is
        /// the same rule SetEnabledObjectTypes uses for BarEnabled.
        /// </summary>
        protected static IEnumerable<ContextDependentInstance<IBar>> GetBars(ICollection<ContextDependentInstance> selectedObjects)
        {
            return selectedObjects.FilterBy<IBar>()
                                     .Where(bar => !BarDefinition.IsParametricProfile(bar.Reference.Definition))
                                     .Where(bar => !BarDefinition.IsNormBar(bar.Reference.Definition));
        }
        #endregion Helper methods
    }

}
