using System.Linq;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.ViewModels;
using PRIBEREN.ViewModels.CommandVMs.ParametricProfiles;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>
    /// The windows of norm bars, parametric profiles and fasteners, made by their commands after
    /// the add-in's start on the host stand-in, with the user's picks queued in the host.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class NormPartWindowTests
    {
        static global::Inventor.Application Host(ElementTests t) => ((global::Model.Impl.Inventor.InvAddinApplication)t._App).InventorApplication;

        static object CreateViewModel(ElementTests t, string command) => ((InvCommand)t._App.GetCommandByName(command)).CreateViewModel();

        [Fact]
        public void EditParametricProfileChangesTheProfileOfThePickedBar()
        {
            using (var t = new ElementTests())
            {
                var bar = t.AddBar();
                Host(t).CommandManager.PendingPicks().Enqueue(bar.PlatformObject.NativeObject);

                var vm = (EditParametricProfileVM)CreateViewModel(t, "EditParametricProfile");
                // the profile's width in the dimension table, and its name
                vm.DimensionParameters["width"].Value = new Millimeter(60);
                vm.Name = "Edited";
                CommandVMTests.Apply(vm);

                t._App.ResetCurrentElement();
                var read = t.Element.Bars.Single();
                Assert.Equal("Edited", read.Definition.Name);
                Assert.Equal(60, ParametricProfileVM.TryCreateProfile(read).GetValue("width").Value, 6);
            }
        }
    }
}
