/*
 * Tests of the model's libraries and managers: bar definition libraries saved to and read back
 * from a data folder, cut classes and item numbers that a new app on the same description still
 * finds, and merging of panel and fastener definitions. Each test takes a fresh data folder from
 * ModelTestApp.NewDescription, so tests share no files. Library tests call Reset on that folder
 * before adding or saving. Manager tests build one ModelTestApp to write and a second one on the
 * same description to read back what the first stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using Xunit;

namespace PRIBEREN.Tests.Model
{
    public class LibraryTests
    {
        /// <summary>
        /// Builds a sharp hollow-rectangle aluminium bar whose profile width is set to the given
        /// millimetres (50 by default), so two bars can differ in profile as well as in name and
        /// item number.
        /// </summary>
        private static BarDefinition NewBar(string name, string itemNumber, double width = 50)
        {
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
            // The width parameter is looked up by name; Single fails the test unless the profile
            // has exactly one such parameter.
            profile.SetValue(profile.GetParameters().Single(p => p.Name == ParametricProfile._Width), new Millimeter(width));
            return BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, name, new ProfileItemNumber(itemNumber), Material.Alu);
        }

        /// <summary>
        /// The bar's only part reference; Single throws if the bar has none or several.
        /// </summary>
        private static IBarPartDefinition PartOf(IBarDefinition bar) => bar.PartReferences.Single().PartDefinition;

        [Fact]
        public void SavedBarLibraryLoadsBackWithItsDefinitions()
        {
            var folder = ModelTestApp.NewDescription().DataFolder;
            var library = new BarDefLibrary();
            // Reset ties the library to the folder and gives it the Source that Save() without a
            // path writes to and LoadFrom later reads.
            library.Reset(folder);
            library.CreateFolder(library.MainFolder, "Frames");
            var bar = NewBar("Frame 50", "4711");
            library.Add(bar);
            // The part definition is added next to the bar because it carries the item number
            // checked after loading.
            library.Add(PartOf(bar));

            Assert.True(library.Save());

            var loaded = new BarDefLibrary();
            // A second library instance reads the file at Source, so the asserted name, id, item
            // number and type must survive the round trip through the file.
            Assert.True(loaded.LoadFrom(library.Source));
            var loadedBar = loaded.GetAllBars().Single();
            Assert.Equal("Frame 50", loadedBar.Name);
            Assert.Equal(bar.Id, loadedBar.Id);
            Assert.Equal("4711", PartOf(loadedBar).ProfileItemNumber.Value);
            Assert.Equal(bar.Type, loadedBar.Type);
        }

        [Fact]
        public void SaveRefusesOtherExtensionAndKeepsPreviousFileAsBackup()
        {
            var folder = ModelTestApp.NewDescription().DataFolder;
            var library = new BarDefLibrary();
            library.Reset(folder);

            // A path ending in .xml is refused with false, while the default Source is accepted;
            // the second save of the same Source must leave the earlier file beside it with .bakx
            // appended.
            Assert.False(library.Save(Path.Combine(folder, "lib.xml")));
            Assert.True(library.Save());
            Assert.True(library.Save());
            Assert.True(File.Exists(library.Source + ".bakx"));
        }

        [Fact]
        public void SaveIntoAMissingFolderReportsFailure()
        {
            var folder = ModelTestApp.NewDescription().DataFolder;
            var library = new BarDefLibrary();
            library.Reset(folder);

            // Save reports the unreachable path by returning false rather than throwing.
            Assert.False(library.Save(Path.Combine(folder, "missing", "lib.pdlx")));
        }

        [Fact]
        public void LibraryWhoseSaveFailsKeepsItsSourceAndStaysChanged()
        {
            var folder = ModelTestApp.NewDescription().DataFolder;
            var library = new BarDefLibrary();
            library.Reset(folder);
            var source = library.Source;

            // After the failed save, Source keeps the old path and IsChanged stays true, so a
            // later Save() still targets the old file and the changes are not taken as saved.
            Assert.False(library.Save(Path.Combine(folder, "missing", "lib.pdlx")));
            Assert.Equal(source, library.Source);
            Assert.True(library.IsChanged);
        }

        [Fact]
        public void BarLibraryWrittenUnderVersionZeroGetsItsSheetCutClassBack()
        {
            var folder = ModelTestApp.NewDescription().DataFolder;
            var library = new BarDefLibrary();
            library.Reset(folder);
            var bar = NewBar("Sheet 2", "4711");
            var part = (BarPartDefinition)PartOf(bar);
            // The SHEET cut class is created, set on the part and deleted again before saving, so
            // the English name checked after loading must come from how a version-zero file is
            // read, not from the class made here.
            part.CutClass = library.CutClassLib.New("SHEET", new Dictionary<string, string>());
            library.Add(bar);
            library.Add(part);
            library.CutClassLib.Delete(part.CutClass);
            Assert.True(library.Save());
            Stream saved = null;
            // The saved library is a compressed, password-protected file; its XML is extracted to
            // a stream that is rewound so XDocument.Load reads it from the start.
            ZipHelper.ExtractCompressedContentFromFileWithPasswordAsMemoryStream(library.Source, ref saved);
            saved.Position = 0;
            var document = XDocument.Load(saved);
            // Setting _Version to "0" makes the file look as if it had been written under version
            // zero.
            document.Root.Element("_Version").Value = "0";
            var written = new MemoryStream();
            document.Save(written);
            // The edited XML is compressed back so that LoadFrom reads the version-zero content
            // from Source.
            ZipHelper.CompressAndSaveXMLToFileWithPassword(library.Source, library.Source.TrimEnd('x'), written);

            var loaded = new BarDefLibrary();
            Assert.True(loaded.LoadFrom(library.Source));
            Assert.Equal("Sheet", loaded.CutClassLib.Get("SHEET").GetDisplayName("en"));
        }

        [Fact]
        public void PartUsageCountsSkipABarPartRemovedFromTheLibrary()
        {
            var library = new BarDefLibrary();
            library.Reset(ModelTestApp.NewDescription().DataFolder);
            var removed = NewBar("Frame 50", "4711");
            var kept = NewBar("Frame 60", "4712", 60);
            library.Add(removed);
            library.Add(PartOf(removed));
            library.Add(kept);
            library.Add(PartOf(kept));

            // Only the part of one bar is removed and that bar stays; the kept part must still
            // count one usage, so counting has to skip the bar whose part is gone instead of
            // failing.
            library.Remove((BarPartDefinition)PartOf(removed));

            Assert.Equal(1, library.GetPartUsingsCount()[PartOf(kept).Id]);
        }

        [Fact]
        public void CreatedCutClassIsStoredInTheDataFolder()
        {
            var description = ModelTestApp.NewDescription();
            var app = new ModelTestApp(description);

            var created = app.CutClassesManager.CreateCutClass("Sash", new Dictionary<string, string> { { "en", "Sash" } });

            Assert.NotNull(created);
            // A second cut class of the same name is refused with null.
            Assert.Null(app.CutClassesManager.CreateCutClass("Sash", new Dictionary<string, string>()));
            // A new app on the same description finds Sash, which shows that creating the class
            // wrote it to the data folder.
            var other = new ModelTestApp(description);
            Assert.Contains(other.CutClassesManager.CurrentItems, c => c.Name == "Sash");
        }

        [Fact]
        public void RenamedCutClassKeepsOnlyItsNewName()
        {
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            var created = app.CutClassesManager.CreateCutClass("Sash", new Dictionary<string, string> { { "en", "Sash" } });
            var info = app.CutClassesManager.GetCutClassesWithInfo().Single(i => i.CutClass.Name == "Sash");

            Assert.True(app.CutClassesManager.Rename(info, "Casement", new Dictionary<string, string> { { "en", "Casement" } }));

            // Reset reloads the items, so the check sees the stored names: only Casement, with no
            // Sash left beside it.
            app.CutClassesManager.Reset();
            var names = app.CutClassesManager.CurrentItems.Select(c => c.Name).ToList();
            Assert.Contains("Casement", names);
            Assert.DoesNotContain("Sash", names);
        }

        [Fact]
        public void AddedItemNumberIsValidAndSurvivesRestart()
        {
            var description = ModelTestApp.NewDescription();
            var app = new ModelTestApp(description);
            var part = PartOf(NewBar("Frame 50", "4711"));

            Assert.True(app.ItemNumbersManager.Add(part));

            Assert.True(app.ItemNumbersManager.IsItemNumberValid(part));
            // A restarted app on the same description still knows 4711 and maps the part to it.
            var restarted = new ModelTestApp(description);
            Assert.True(restarted.ItemNumbersManager.Has(new ProfileItemNumber("4711")));
            Assert.Equal("4711", restarted.ItemNumbersManager.GetItemNumberValue(part));
        }

        [Fact]
        public void SecondNumberForSameProfileReplacesTheFirstAndIsTakenByNoOther()
        {
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            var first = PartOf(NewBar("Frame 50", "4711"));
            var second = PartOf(NewBar("Frame 50 b", "4712"));
            var otherProfile = PartOf(NewBar("Frame 60", "4713", 60));

            // first and second share the 50 mm profile, so adding second replaces 4711 for that
            // profile with 4712; otherProfile is 60 mm and keeps its own number.
            app.ItemNumbersManager.Add(first);
            app.ItemNumbersManager.Add(second);
            app.ItemNumbersManager.Add(otherProfile);

            Assert.Equal("4712", app.ItemNumbersManager.GetItemNumberValue(first));
            Assert.False(app.ItemNumbersManager.Has(new ProfileItemNumber("4711")));
            Assert.True(app.ItemNumbersManager.IsItemNumberValid(second));
            // A 60 mm part asking for 4712 is invalid because that number now belongs to the 50 mm
            // profile.
            Assert.False(app.ItemNumbersManager.IsItemNumberValid(PartOf(NewBar("Frame 60 b", "4712", 60))));
        }

        [Fact]
        public void PanelsOfDifferentLayerCountsMergedBackKeepTheirTrims()
        {
            var single = PanelDefinition.Create("Single", InfillType.Glass, new List<PanelLayer>
            {
                new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), new Millimeter(2)),
            }, PlanarItemNumber.Empty);
            // One layer (6 mm, trim 2 mm) is merged with the default double glass, which has a
            // different layer count.
            var merged = single.MergeWith(PanelDefinition.DefaultDoubleGlass);

            // MergeBack of the merged definition must return the single layer with its 2 mm trim
            // intact.
            Assert.Equal(new Millimeter(2), single.MergeBack(merged).Parts.Single().Trim);
        }

        [Fact]
        public void MergedFastenersLeftUnchangedKeepTheirOwnVariantAndSize()
        {
            var family = new FastenerDefinitionFamily();
            var first = FastenerDefinition.Create(family, "M8", "ZN", new Millimeter(40), Millimeter.Null, Material.Steel, PieceItemNumber.Empty);
            var second = FastenerDefinition.Create(family, "M10", "A2", new Millimeter(40), Millimeter.Null, Material.Steel, PieceItemNumber.Empty);
            // Both fasteners are 40 mm steel of the same family and differ only in nominal
            // dimension and variant.
            var merged = first.MergeWith(second);

            // MergeBack must give each fastener its own variant and nominal dimension back, not
            // the values of the other one.
            Assert.Equal("ZN", first.MergeBack(merged).Variant);
            Assert.Equal("M8", first.MergeBack(merged).NomDimension);
            Assert.Equal("A2", second.MergeBack(merged).Variant);
            Assert.Equal("M10", second.MergeBack(merged).NomDimension);
        }
    }
}
