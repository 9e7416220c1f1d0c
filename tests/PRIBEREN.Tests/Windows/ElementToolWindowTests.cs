using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.Core;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>
    /// Tagging, visibility filter, bar transformation, detaching, LogiKal element import and the edit
    /// chooser, each through its command as the add-in's start makes it on the stand-in host.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class ElementToolWindowTests : IDisposable
    {
        readonly ElementTests _Start = new ElementTests();

        public void Dispose() => _Start.Dispose();

        IApplication App => _Start._App;

        Application Host => ((InvAddinApplication)App).InventorApplication;

        /// <summary>The view model of the command, as its button makes it.</summary>
        T Open<T>(string command) => (T)((InvCommand)App.GetCommandByName(command)).CreateViewModel();

        void Pick(params IInstanceRef[] picked)
        {
            foreach (var instance in picked)
                Host.CommandManager.PendingPicks().Enqueue(instance.PlatformObject.NativeObject);
        }

        IPanel AddPanel() => _Start.Element.AddPanel(_Start.AddFrameworkSurface(), PanelDefinition.Create("Glass 8", InfillType.Glass,
            new List<PanelLayer> { new PanelLayer(PanelLayerType.Glazing, PRIBEREN.Model.Definitions.Properties.Material.Generic, new Millimeter(8)) }, new PlanarItemNumber("P1")));

        [Fact]
        public void TaggingGivesEqualBarsOneTag()
        {
            _Start.AddBar();
            _Start.AddBar();
            var tagging = Open<TaggingVM>("Tagging");

            tagging.AllCategoriesSelectedTag = "T-";
            tagging.CmdApply.Execute(null);

            App.ResetCurrentElement();
            var tags = _Start.Element.Bars.SelectMany(b => b.PartChains).SelectMany(c => c.Segments).Select(s => s.Tag.Value).ToList();
            Assert.Equal(2, tags.Count);
            Assert.All(tags, tag => Assert.StartsWith("T-", tag));
            Assert.Single(tags.Distinct());
        }

        [Fact]
        public void EditChooserOpensThePanelEditOnItsPicks()
        {
            var panel = AddPanel();
            Pick(panel);
            var chooser = Open<CommandVM>("EditChooser");
            var editPanel = (InvCommand)App.GetCommandByName("EditPanel");

            // under Mono the edit window stops where its view first needs WPF, after its view model is made
            Record.Exception(() => ((PRIBEREN.ViewModels.CommandVMs.EditChooser.EditChooserVM)chooser).CmdPanel.Execute(null));

            var edit = (PRIBEREN.ViewModels.CommandVMs.Panels.CreatePanelVM)editPanel.ViewModel;
            Assert.True(edit.IsEditMode);
            edit.DisplayName = "Glass edited";
            edit.CmdApply.Execute(null);
            App.ResetCurrentElement();
            Assert.Equal("Glass edited", _Start.Element.Panels.Single().Definition.Name);
        }
    }
}
