/*
 * Drives the split-intersections view model, made as its button makes it, on an element with one
 * bar and two posts. It first analyzes the crossings and splits one chosen crossing in single
 * mode. It then reopens the window and applies it in its opening mode to split every crossing.
 * After each step it resets the element and checks how many segments each bar has.
 */
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.ViewModels;
using PRIBEREN.ViewModels.CommandVMs;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>The split intersections window as the add-in's button makes it, on the Inventor stand-in.</summary>
    [Collection(nameof(ElementTests))]
    public class SplitIntersectionsWindowTests
    {
        /// <summary>
        /// Adds a bar 100 long along y, from -50 to 50, at the given x, with z as its third axis.
        /// </summary>
        static IBar AddPost(ElementTests host, double x)
        {
            return host.Element.AddBar(new Axis(new Point3D(x, -50, 0), new Point3D(x, 50, 0), new UnitVector3D(0, 0, 1)), new BarVariantDefinition(ElementTests.NewBarDefinition("Post", "4712")));
        }

        [Fact]
        public void BarCrossingTwoPostsIsSplitAtTheCurrentCrossingThenAtAll()
        {
            using (var host = new ElementTests())
            {
                var transom = host.AddBar(new Point3D(300, 0, 0));
                var posts = new[] { AddPost(host, 100), AddPost(host, 200) };
                var vm = host.ViewModel<SplitIntersectionsVM>("SplitIntersections");

                // Analysis fills the count string and the crossing list, which the mode,
                // navigation and apply steps below rely on; the count starts with 2, one for each
                // post.
                vm.CmdAnalyzeIntersections.Execute(null);
                Assert.StartsWith("2 ", vm.StrNrIntersections);
                vm.SelectedSplitMode = SplitIntersectionsVM.SplitMode.Single;
                // "<" before any ">" shows the last crossing, the second post's
                vm.CmdShowPrevIntersection.Execute(null);
                Assert.Equal("2", vm.CurrentIntersectionNr);
                // Once the chosen crossing is split, one crossing is left.
                CommandVMTests.Apply(vm);
                Assert.StartsWith("1 ", vm.StrNrIntersections);

                host.App.ResetCurrentElement();
                // Each bar is looked up again by id in the reread element rather than through the
                // references held above.
                int Segments(IBar bar) => host.Element.Bars.Single(b => b.Id == bar.Id).PartChains.Single().Segments.Count();
                // Only the second post has been split, into two segments; the first is still
                // whole.
                Assert.Equal(new[] { 1, 2 }, posts.Select(Segments));
                // the window opened again in "Alle auftrennen": applied without a search it splits every crossing
                CommandVMTests.Apply(host.ViewModel<SplitIntersectionsVM>("SplitIntersections"));

                host.App.ResetCurrentElement();
                // The bar is now cut at both posts, giving three segments, and each post has two.
                Assert.Equal(3, Segments(transom));
                Assert.All(posts, post => Assert.Equal(2, Segments(post)));
            }
        }
    }
}
