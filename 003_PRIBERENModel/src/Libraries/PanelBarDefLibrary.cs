/*
 * Keeps panel, bar and bar-part definitions in one folder tree and rebuilds the links between them
 * after loading. LoadFrom and ReadBuffer let the base class deserialize, then RelinkBarParts
 * points every collected bar back at this library. It resolves the bars' part references through
 * one Id-keyed dictionary of the collected parts and restores each part's cut class from
 * CutClassLib. Add and Get work on MainFolder, and Add skips any definition that Get already
 * finds. IsEqualTo compares two libraries only by counts and sorted Ids.
 */
using PRIBEREN.Model.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Libraries
{
    /// <summary>
    /// Name and Namespace fix the stored root element as DefinitionLibrary with no XML namespace,
    /// so renaming the class leaves the file format unchanged. Changing these values would stop
    /// files written with the current contract from matching.
    /// </summary>
    [DataContract(Name = "DefinitionLibrary", Namespace = "")]
    [KnownType(typeof(PanelBarDefFolder))]
    public class PanelBarDefLibrary : DefinitionLibrary<PanelBarDefFolder>
    {
        #region overriden methodes

        public override bool LoadFrom(String fullFileName)
        {
            // Relinking runs only after the base load succeeds; on failure false is passed
            // straight through.
            if (!base.LoadFrom(fullFileName))
            {
                return false;
            }

            RelinkBarParts();

            return true;
        }

        public override bool ReadBuffer(String buffer)
        {
            if (!base.ReadBuffer(buffer))
            {
                return false;
            }

            // This is the same post-processing as LoadFrom, so a library read from a string ends
            // up with the same links as one read from a file.
            RelinkBarParts();

            return true;
        }
        #endregion

        #region methodes
        /// <summary>
        /// Gives every bar a back-reference to this library, then lets each bar rebuild its part
        /// references from the parts found anywhere in the main folder.
        /// </summary>
        private void RelinkBarParts()
        {
            var allBars = MainFolder.CollectBars();

            foreach( var bar in allBars)
            {
                bar.Source = this;
            }

            if (allBars != null && allBars.Count > 0)
            {
                var allBarParts = MainFolder.CollectParts();
                var allBarPartsDictionary = new Dictionary<PartDefinitionID, IBarPartDefinition>();

                foreach (var barPart in allBarParts)
                {
                    // The indexer overwrites, so a later part with an Id already present replaces
                    // the earlier one without error, and bars resolve a duplicated Id to the last
                    // part collected.
                    allBarPartsDictionary[barPart.Id] = barPart;
                }

                foreach (var bar in allBars)
                {
                    // Every bar looks its parts up in the same dictionary.
                    bar?.RestoreParts(allBarPartsDictionary);
                }

                foreach (var kvp in allBarPartsDictionary)
                {
                    // Runs once per distinct part Id and takes cut classes from this library's
                    // CutClassLib.
                    BarPartDefinition.RestoreCutClass(kvp.Value, CutClassLib);
                }
            }
        }

        /// <summary>
        /// If a bar is already present, the call does nothing, and its parts are not added either.
        /// Otherwise the bar goes into the main folder. For every definition its part references
        /// use, the part's cut class goes into CutClassLib and the part itself into the main
        /// folder.
        /// </summary>
        public void Add(BarDefinition barDefinition)
        {
            // With VersionId equal to BarDefinitionVersionID.Empty, Get can also match a single
            // bar with the same Id but another version, and that bar then counts as already
            // present.
            if (this.Get(barDefinition.Id, barDefinition.VersionId) != null)
            {
                return;
            }

            _MainFolder.Add(barDefinition);
            foreach (IBarPartDefinitionVariableReference varRef in barDefinition.PartReferences)
            {
                foreach (IBarPartDefinition part in varRef.GetUsedDefinitions())
                {
                    CutClassLib.Add(part.CutClass);
                    _MainFolder.Add(part as BarPartDefinition);
                }
            }
        }

        public void Add(PanelDefinition panelDefinition)
        {
            if (this.Get(panelDefinition.Id) != null)
            {
                return;
            }

            _MainFolder.Add(panelDefinition);
        }

        /// <summary>
        /// An exact Id and VersionId match wins. Only when vid equals BarDefinitionVersionID.Empty
        /// and no exact pair exists does the search fall back to the Id alone, and then only if
        /// exactly one bar carries it. For example, with versions V1 and V2 of one Id, asking with
        /// Empty returns null; with only V1 present it returns V1. A null id returns null at once.
        /// </summary>
        public BarDefinition Get(BarDefinitionID id, BarDefinitionVersionID vid)
        {
            if (id == null)
            {
                return null;
            }

            foreach (var barDefinition in MainFolder.Bars)
            {
                if (barDefinition.Id == id && barDefinition.VersionId == vid)
                {
                    return barDefinition;
                }
            }

            if (vid == BarDefinitionVersionID.Empty)
            {
                var allMatches = MainFolder.Bars.Where(b => b.Id == id).ToList();
                if (allMatches.Count == 1)
                {
                    return allMatches.First();
                }
            }

            return null;
        }

        public PanelDefinition Get(PanelDefinitionID id)
        {
            if (id == null)
            {
                return null;
            }

            foreach (var panelDefinition in MainFolder.Panels)
            {
                if (panelDefinition.Id == id)
                {
                    return panelDefinition;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares identities only, not content: two libraries holding the same Ids with different
        /// definition data compare equal. First the Panels, Bars and Parts counts of both main
        /// folders must match. Then the Collect results, sorted by the string form of Id.Value,
        /// must hold the same Ids at the same positions.
        /// </summary>
        public bool IsEqualTo(PanelBarDefLibrary otherLibrary)
        {
            if (_MainFolder.Panels.Count != otherLibrary.MainFolder.Panels.Count)
            {
                return false;
            }

            if (_MainFolder.Bars.Count != otherLibrary.MainFolder.Bars.Count)
            {
                return false;
            }

            if (_MainFolder.Parts.Count != otherLibrary.MainFolder.Parts.Count)
            {
                return false;
            }

            // sort elements to establish some determinism, as they are not defined consistently within the folder structure
            var allPanelsSorted = new List<PanelDefinition>(_MainFolder.CollectPanels());
            allPanelsSorted.Sort((a, b) => { return a.Id.Value.ToString().CompareTo(b.Id.Value.ToString()); });

            var allPanelsSortedOtherLibrary = new List<PanelDefinition>(otherLibrary.MainFolder.CollectPanels());
            allPanelsSortedOtherLibrary.Sort((a, b) => { return a.Id.Value.ToString().CompareTo(b.Id.Value.ToString()); });

            if (allPanelsSorted.Count != allPanelsSortedOtherLibrary.Count)
            {
                return false;
            }

            // The loop runs over the other library's count; the collected counts were matched
            // just above.
            for (int i = 0; i < allPanelsSortedOtherLibrary.Count; ++i)
            {
                // Ids are compared with !=, so the result follows however the Id type defines
                // inequality.
                if (allPanelsSorted[i].Id != allPanelsSortedOtherLibrary[i].Id)
                {
                    return false;
                }
            }

            var allBars = new List<BarDefinition>(_MainFolder.CollectBars());
            allBars.Sort((a, b) => { return a.Id.Value.ToString().CompareTo(b.Id.Value.ToString()); });

            var allBarsOtherLibrary = new List<BarDefinition>(otherLibrary.MainFolder.CollectBars());
            allBarsOtherLibrary.Sort((a, b) => { return a.Id.Value.ToString().CompareTo(b.Id.Value.ToString()); });

            if (allBars.Count != allBarsOtherLibrary.Count)
            {
                return false;
            }

            for (int i = 0; i < allBarsOtherLibrary.Count; ++i)
            {
                if (allBars[i].Id != allBarsOtherLibrary[i].Id)
                {
                    return false;
                }
            }

            // Parts use the same string sort key as panels and bars, so equal Id sets line up
            // index by index.
            var allParts = new List<PartDefinition>(_MainFolder.CollectParts());
            allParts.Sort((a, b) => { return a.Id.Value.ToString().CompareTo(b.Id.Value.ToString()); });

            var allPartsOtherLibrary = new List<PartDefinition>(otherLibrary.MainFolder.CollectParts());
            allPartsOtherLibrary.Sort((a, b) => { return a.Id.Value.ToString().CompareTo(b.Id.Value.ToString()); });

            if (allParts.Count != allPartsOtherLibrary.Count)
            {
                return false;
            }

            for (int i = 0; i < allPartsOtherLibrary.Count; ++i)
            {
                if (allParts[i].Id != allPartsOtherLibrary[i].Id)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion methodes
    }
}
