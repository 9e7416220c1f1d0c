/*
 * Reads the fastener and profile definition trees from the catalogue next to the test assembly
 * through InterfaceNormParts. It finds nodes by their stack path and checks their meta data,
 * variants, nominal sizes, length and clamp entries, and filters. It also checks the parts of a
 * set with their placement, variant display names, and the exception for a folder without a
 * catalogue. Tests that ask for set parts or variant names load the fastener definitions first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRAVATEC.Wrappers;
using PRIBEREN.NetMath;
using Xunit;

namespace PRIBEREN.Tests.Wrappers
{
    public class NormPartsTests
    {
        // The catalogue shipped with BRAVATEC.Wrappers is copied next to the test assembly.
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Walks the tree lazily and depth-first, each node before its children; a node whose
        /// _Nodes is null is treated as a leaf.
        /// </summary>
        internal static IEnumerable<NormDataTree> All(NormDataTree node)
        {
            yield return node;
            foreach (var child in node._Nodes ?? new List<NormDataTree>())
                foreach (var item in All(child))
                    yield return item;
        }

        /// <summary>
        /// Single throws unless exactly one node carries the stack, so a missing or repeated stack
        /// fails the test.
        /// </summary>
        private static NormDataTree Norm(NormDataTree root, string stack) => All(root).Single(n => n._MetaData._Stack == stack);

        [Fact]
        public void FastenerDefinitionIsReadFromCatalogue()
        {
            var root = InterfaceNormParts.GetFastenerDefinitions(Folder, "de");
            var screw = Norm(root, "PIECE\\DIN933\\DIN933");

            Assert.Equal("NORM", screw._MetaData._Type);
            Assert.Equal("DIN 933", screw._MetaData._Prefix);
            Assert.Equal("Sechskantschraube", screw._MetaData._NormText);
            Assert.Equal(NORM_FILTER.NORM_FILTER_DIN_EN, screw._MetaData._NormFilter);
            Assert.Equal(new[] { "verzinkt", "blank" }, screw._Variants._DisplayTexts);
            var m8 = screw._NominalSize.Single(s => s._nominalSizeName == "M8");
            Assert.Equal(AthUnitTypes.kUnitsMillimeters, m8._UnitType);
            Assert.Contains(40.0, m8._lengthEntries);
            Assert.Equal("PIECE\\HEX", screw._Parent._MetaData._Stack);

            var set = Norm(root, "PIECE\\DIN933\\SET-DIN933-125-934");
            Assert.True(set._MetaData.IsScord);
            // The clamp entry for length 50 spans 28 to 38.
            var clamp = set._NominalSize[0]._KLM_Entries.Single(k => k._len == 50);
            Assert.Equal(28, clamp._min);
            Assert.Equal(38, clamp._max);
        }

        [Fact]
        public void FastenerTreePassesOnlyDinAndManufacturerFilters()
        {
            const string chinese = "PIECE\\GB5783\\GB5783";
            // Norm fails unless the node is found, so this norm stays in the tree and carries
            // NORM_FILTER_NONE.
            Assert.Equal(NORM_FILTER.NORM_FILTER_NONE, Norm(InterfaceNormParts.GetFastenerDefinitions(Folder, "en"), chinese)._MetaData._NormFilter);
        }

        [Fact]
        public void ProfileDefinitionIsReadFromCatalogue()
        {
            var root = InterfaceNormParts.GetProfileDefinitions(Folder, "en");
            var ipe = Norm(root, "PROFILE\\EN10365\\IPE");

            Assert.Equal("IPE ", ipe._MetaData._Mark);
            Assert.Equal("I-beam, parallel flanges", ipe._MetaData._NormText);
            Assert.Equal(NORM_FILTER.NORMAL_TRAGPROFIL, ipe._MetaData._NormFilter);
            // Exactly these three sizes, in this order.
            Assert.Equal(new[] { "100", "120", "140" }, ipe._NominalSize.Select(s => s._nominalSizeName));
            Assert.Empty(ipe._Variants._InternalNames);
            Assert.Equal(NORM_FILTER.STUETZENPROFIL, Norm(root, "PROFILE\\EN10219\\RHS")._MetaData._NormFilter);
        }

        [Fact]
        public void ScordPartsArePlacedForTheMainLength()
        {
            // Definitions are loaded first, and their result is not used here.
            InterfaceNormParts.GetFastenerDefinitions(Folder, "en");
            var parts = InterfaceNormParts.GetScordPartsData(Folder, "PIECE\\DIN933\\SET-DIN933-125-934", "M8", 50);

            Assert.Equal(new[] { "PIECE\\DIN125\\DIN125", "PIECE\\DIN125\\DIN125", "PIECE\\DIN934\\DIN934" }, parts.Select(p => p._Stack));
            Assert.All(parts, p => Assert.Equal("M8", p._NominalSize));
            Assert.Equal("Plain washer", parts[0]._Label);
            Assert.Equal("DIN 934", parts[2]._PrefixDIN);
            // Row-major placement: the first washer below the head, the nut at the end of the shank.
            Assert.Equal(-1.6, parts[0]._ScordMatrix[11], 9);
            Assert.Equal(-43.5, parts[1]._ScordMatrix[11], 9);
            Assert.Equal(-50, parts[2]._ScordMatrix[11], 9);

            // A norm that is not a set gives no parts.
            Assert.Empty(InterfaceNormParts.GetScordPartsData(Folder, "PIECE\\DIN933\\DIN933", "M8", 50));
        }

        [Fact]
        public void VariantDisplayNameFallsBackToInternalLabel()
        {
            InterfaceNormParts.InitNormDex(Folder);
            InterfaceNormParts.GetFastenerDefinitions(Folder, "de");

            Assert.Equal("verzinkt", InterfaceNormParts.GetVariantDisplayNameFromInternalLabel("PIECE\\DIN933\\DIN933", "ZN"));
            // A label with no matching variant comes back unchanged.
            Assert.Equal("XY", InterfaceNormParts.GetVariantDisplayNameFromInternalLabel("PIECE\\DIN933\\DIN933", "XY"));
        }

        [Fact]
        public void MissingCatalogueIsReported()
        {
            // A new folder with a random name and nothing in it.
            string empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            try
            {
                Assert.Throws<FileNotFoundException>(() => InterfaceNormParts.GetFastenerDefinitions(empty, "en"));
            }
            finally
            {
                // A non-recursive delete, which throws if anything was left in the folder.
                Directory.Delete(empty);
            }
        }
    }
}
