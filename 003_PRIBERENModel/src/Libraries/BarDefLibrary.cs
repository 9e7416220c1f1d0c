/*
 * Keeps a folder tree of bar definitions and bar part definitions, with a side index of profile
 * item numbers that add, remove, copy and load operations keep in step with the parts. Parts
 * register their cut class in CutClassLib on add, and the cut class is dropped again when the last
 * part using it is removed. Copy and import give a new item a unique name in the destination
 * folder, and Copy gives a part an item number not held by any other part. Importing a bar also
 * imports the parts it references. LoadFrom runs the base load, rebuilds the index, relinks parts
 * into bars and restores each part's profile key and cut class.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
namespace PRIBEREN.Model.Libraries
{
	/// <summary>
	/// KnownType registers BarDefFolder with the data-contract serializer so the folder tree can be
	/// written and read through the generic base type.
	/// </summary>
	[DataContract(Namespace = "")]
	[KnownType(typeof(BarDefFolder))]
	public class BarDefLibrary : DefinitionLibrary<BarDefFolder>
	{
		/// <summary>
		/// Within this class only Overwrite is compared against; Break, Copy and ImportNonConflicts
		/// all take the same path as a plain copy.
		/// </summary>
		public enum ImportConflictBehavior
		{
			Break,
			Overwrite,
			Copy,
			ImportNonConflicts
		}

		/// <summary>
		/// Returned by GetActiveVersion as the data version this code writes.
		/// </summary>
		private static int _CurrentVersion = 1;

		/// <summary>
		/// Set by HandleDataVersion during the base load and stays -1 until then; LoadFrom treats 0
		/// as older data that may need the SHEET cut class added.
		/// </summary>
		private int _LoadedDataVersion = -1;

		/// <summary>
		/// Static, so SetNewFolderName changes the default folder name for every library instance
		/// and every later CreateFolder call.
		/// </summary>
		private static string _NewFolderStr = "New folder";

		/// <summary>
		/// Cleared and refilled in LoadFrom, then updated by Add, Remove and Copy, so it only
		/// reflects parts handled through this class.
		/// </summary>
		private readonly ProfileItemNumbersDB _ProfileItemNumbers = new ProfileItemNumbersDB();

		public IProfileItemNumbersDBReader ProfileItemNumbers => _ProfileItemNumbers;

		/// <summary>
		/// Looks only at the folder's direct bars, not its subfolders, and compares names
		/// ordinally, so "Frame" and "frame" are different.
		/// </summary>
		private static bool HasBarDefinition(BarDefFolder folder, string name)
		{
			foreach (BarDefinition bar in folder.Bars)
			{
				if (string.Equals(bar.Name, name))
				{
					return true;
				}
			}
			return false;
		}

		private static bool HasPartDefinition(BarDefFolder folder, string name)
		{
			foreach (BarPartDefinition part in folder.Parts)
			{
				if (string.Equals(part.Name, name))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks only CurrentFolder, not the whole tree.
		/// </summary>
		public bool HasPartDefinition(string name)
		{
			return HasPartDefinition(CurrentFolder, name);
		}

		public bool HasBarDefinition(string name)
		{
			return HasBarDefinition(CurrentFolder, name);
		}

		/// <summary>
		/// When the part carries an item number, Remove(ProfileItemNumber) first strips that number
		/// from every part already holding it, so the number ends up on this part alone. IsChanged
		/// is set only in that branch.
		/// </summary>
		public void Add(IBarPartDefinition part)
		{
			CutClassLib.Add(part.CutClass);
			if (part.ProfileItemNumber.HasValue)
			{
				Remove(part.ProfileItemNumber);
				_ProfileItemNumbers.Add(part);
				IsChanged = true;
			}
			CurrentFolder.Add(part as BarPartDefinition);
		}

		/// <summary>
		/// Does nothing unless the index knows the number. Each pass clears the number on one found
		/// part and searches the whole tree again, so the loop ends only once no part holds it. The
		/// index entry is removed last.
		/// </summary>
		internal void Remove(ProfileItemNumber itemNumber)
		{
			if (_ProfileItemNumbers.Has(itemNumber))
			{
				BarPartDefinition barPartDefinition = FindPart(itemNumber);
				while (barPartDefinition != null)
				{
					BarPartDefinition.ChangeItemNumber(barPartDefinition, ProfileItemNumber.Empty);
					barPartDefinition = FindPart(itemNumber);
					IsChanged = true;
				}
				if (_ProfileItemNumbers.Remove(itemNumber))
				{
					IsChanged = true;
				}
			}
		}

		public void Add(IBarDefinition bar)
		{
			_CurrentFolder.Add(bar as BarDefinition);
		}

		/// <summary>
		/// The part is taken out of its folder before FindPart looks for its cut class, so the part
		/// itself does not keep the cut class alive. Returns true even when the part was in no
		/// folder.
		/// </summary>
		public bool Remove(BarPartDefinition part)
		{
			BarDefFolder folder = GetFolder(part);
			if (folder != null)
			{
				folder.Remove(part);
			}
			if (FindPart(part.CutClass) == null)
			{
				CutClassLib.Delete(part.CutClass);
			}
			_ = _ProfileItemNumbers.Remove(part);
			return true;
		}

		/// <summary>
		/// Returns true whether or not the bar was found in the tree.
		/// </summary>
		public bool Remove(BarDefinition selectedBar)
		{
			BarDefFolder folder = GetFolder(selectedBar);
			if (folder != null)
			{
				folder.Remove(selectedBar);
			}
			return true;
		}

		/// <summary>
		/// With a blank name, picks the first free name among ParentFolder's children. For example,
		/// if "New folder" and "New folder (2)" exist, num goes 2 then 3, giving "New folder (3)".
		/// "(1)" is never produced. A given name that already exists returns null instead of the
		/// existing folder, so callers can detect the clash.
		/// </summary>
		public BarDefFolder CreateFolder(BarDefFolder ParentFolder, string folderName = null)
		{
			if (string.IsNullOrWhiteSpace(folderName))
			{
				string text = _NewFolderStr;
				int num = 1;
				while (ParentFolder.Get(text) != null)
				{
					num++;
					text = string.Format(_NewFolderStr + " ({0})", num);
				}
				folderName = text;
			}
			if (ParentFolder.Get(folderName) != null)
			{
				return null;
			}
			return ParentFolder.Get(folderName, CreateIfNotExists: true);
		}

		/// <summary>
		/// Rejects blank names, names already used by a child of ParentFolder, a null folder and an
		/// unchanged name, returning false without changing anything.
		/// </summary>
		public bool RenameFolder(BarDefFolder ParentFolder, BarDefFolder folder, string newName)
		{
			if (string.IsNullOrWhiteSpace(newName) || ParentFolder.Get(newName) != null)
			{
				return false;
			}
			if (folder == null || string.Equals(folder.Label, newName))
			{
				return false;
			}
			folder.Label = newName;
			return true;
		}

		/// <summary>
		/// Searches from MainFolder, so MainFolder itself and folders outside the tree give null.
		/// </summary>
		public BarDefFolder GetParent(BarDefFolder folder)
		{
			return FindParent(folder, MainFolder);
		}

		/// <summary>
		/// Depth-first search by reference. Returns the folder whose direct Folders contains
		/// descendant, or null.
		/// </summary>
		private static BarDefFolder FindParent(BarDefFolder descendant, BarDefFolder ancestor)
		{
			foreach (BarDefFolder folder in ancestor.Folders)
			{
				if (folder == descendant)
				{
					return ancestor;
				}
				BarDefFolder barDefFolder = FindParent(descendant, folder);
				if (barDefFolder != null)
				{
					return barDefFolder;
				}
			}
			return null;
		}

		/// <summary>
		/// MainFolder has no parent, so it can never be removed here; the call returns false.
		/// </summary>
		public bool Remove(BarDefFolder barDefFolder)
		{
			BarDefFolder parent = GetParent(barDefFolder);
			if (parent != null)
			{
				parent.Remove(barDefFolder);
				return true;
			}
			return false;
		}

		public BarDefFolder GetFolder(IBarPartDefinition part)
		{
			return _MainFolder.GetParent(part as BarPartDefinition);
		}

		public BarDefFolder GetFolder(IBarDefinition bar)
		{
			return _MainFolder.GetParent(bar as BarDefinition);
		}

		/// <summary>
		/// Removal comes before the add so the part is never listed in two folders. If the part is
		/// in no folder nothing moves, but true is still returned.
		/// </summary>
		public bool Move(IBarPartDefinition part, BarDefFolder destination)
		{
			BarDefFolder folder = GetFolder(part);
			if (folder != null)
			{
				folder.Remove(part as BarPartDefinition);
				destination.Add(part as BarPartDefinition);
			}
			return true;
		}

		public bool Move(IBarDefinition bar, BarDefFolder destination)
		{
			BarDefFolder folder = GetFolder(bar);
			if (folder != null)
			{
				folder.Remove(bar as BarDefinition);
				destination.Add(bar as BarDefinition);
			}
			return true;
		}

		/// <summary>
		/// The scan restarts after each rename because the new candidate may match a bar already
		/// passed. For example, with "Frame" and "Frame(2)" present, the result is "Frame(3)".
		/// Unlike folders, there is no space before the bracket.
		/// </summary>
		public IBarDefinition Copy(IBarDefinition bar, BarDefFolder destination, ImportConflictBehavior conflictBehavior = ImportConflictBehavior.Break)
		{
			int num = 1;
			string text = bar.Name;
			bool flag;
			do
			{
				flag = false;
				foreach (BarDefinition bar2 in destination.Bars)
				{
					if (bar2.Name == text)
					{
						num++;
						flag = true;
						text = bar.Name + "(" + num + ")";
						break;
					}
				}
			}
			while (flag);
			if (!(bar.Copy(text, conflictBehavior == ImportConflictBehavior.Overwrite) is BarDefinition barDefinition))
			{
				return null;
			}
			destination.Add(barDefinition);
			return barDefinition;
		}

		/// <summary>
		/// With Overwrite, the part with the same Id anywhere in the tree is the one to overwrite.
		/// It is excluded from the name check below, so the incoming name is kept when only that
		/// part holds it.
		/// </summary>
		public IBarPartDefinition Copy(IBarPartDefinition part, BarDefFolder destination, ImportConflictBehavior conflictBehavior = ImportConflictBehavior.Copy)
		{
			// Collected before the new copy is added, so the item-number check below compares only
			// against parts that existed before.
			ICollection<BarPartDefinition> collection = MainFolder.CollectParts();
			BarPartDefinition existingPart = null;
			if (conflictBehavior == ImportConflictBehavior.Overwrite)
			{
				existingPart = collection.FirstOrDefault((BarPartDefinition o) => o.Id == part.Id);
			}
			int num = 1;
			string text = part.Name;
			bool flag;
			do
			{
				flag = false;
				foreach (BarPartDefinition part2 in destination.Parts)
				{
					if (part2 != existingPart && part2.Name == text)
					{
						num++;
						flag = true;
						text = part.Name + "(" + num + ")";
						break;
					}
				}
			}
			while (flag);
			BarPartDefinition barPartDefinition;
			if (existingPart == null)
			{
				bool doOverwrite = conflictBehavior == ImportConflictBehavior.Overwrite;
				if (!(part.Copy(doOverwrite) is BarPartDefinition barPartDefinition2))
				{
					return null;
				}
				barPartDefinition = barPartDefinition2;
				destination.Add(barPartDefinition);
			}
			else if (part.GetType().Equals(existingPart.GetType()))
			{
				part.Copy(doOverwrite: true, existingPart);
				Move(existingPart, destination);
				barPartDefinition = existingPart;
			}
			else
			{
				barPartDefinition = (part.Copy(doOverwrite: false) as BarPartDefinition);
				existingPart.Copy(true, barPartDefinition);
				part.Copy(doOverwrite: false, barPartDefinition);
				destination.Add(barPartDefinition);
				BarDefFolder folder = GetFolder(existingPart);
				folder?.Remove(existingPart);
			}
			barPartDefinition.Name = text;
			int num2 = 1;
			ItemNumber itemnumberToFind = part.ItemNumber;
			// The overwritten part is dropped from the snapshot so its own item number does not
			// count as a collision.
			_ = collection.Remove(existingPart);
			bool exists;
			do
			{
				exists = collection.Any((BarPartDefinition o) => o.ItemNumber == itemnumberToFind);
				if (exists)
				{
					string text2 = itemnumberToFind.Value;
					string text3 = ((num2 == 1) ? "*" : ("*" + num2++));
					itemnumberToFind = new ItemNumber(text2 + text3);
				}
			}
			while (exists);
			// The value is set through ChangeItemNumber, and an empty value becomes
			// ProfileItemNumber.Empty.
			ProfileItemNumber newItemNumber = ((itemnumberToFind.Value == string.Empty) ? ProfileItemNumber.Empty : new ProfileItemNumber(itemnumberToFind.Value));
			BarPartDefinition.ChangeItemNumber(barPartDefinition, newItemNumber);
			return barPartDefinition;
		}

		public void Import(IBarPartDefinition part, BarDefFolder destination, ImportConflictBehavior conflictBehavior)
		{
			// The copied part is discarded.
			Copy(part, destination, conflictBehavior);
		}

		/// <summary>
		/// Returns the library's own parts, not the source ones, whose Id matches any source part.
		/// Every library part is compared against every source part.
		/// </summary>
		public ICollection<IBarPartDefinition> GetConflictDefinitions(ICollection<IBarPartDefinition> sourceParts)
		{
			List<IBarPartDefinition> list = new List<IBarPartDefinition>();
			foreach (BarPartDefinition item in MainFolder.CollectParts())
			{
				if (sourceParts.Any((IBarPartDefinition o) => o.Id == item.Id))
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Walks every part used by the bar's panel-dependent and variant references. Used parts
		/// whose Id is not in the library are skipped, and the returned entries are the bar's
		/// items, not the library's.
		/// </summary>
		public ICollection<IBarPartDefinition> GetConflictDefinitions(IBarDefinition bar, bool critical)
		{
			List<IBarPartDefinition> list = new List<IBarPartDefinition>();
			foreach (IBarPartDefinitionVariableReference partReference in bar.PartReferences)
			{
				ICollection<IBarPartDefinition> collection = null;
				if (partReference is BarPartDefinitionPanelDependantOccurence barPartDefinitionPanelDependantOccurence)
				{
					collection = barPartDefinitionPanelDependantOccurence.GetUsedDefinitions();
				}
				else if (partReference is BarPartDefinitionVariantOccurence barPartDefinitionVariantOccurence)
				{
					collection = barPartDefinitionVariantOccurence.GetUsedDefinitions();
				}
				foreach (IBarPartDefinition item in collection)
				{
					BarPartDefinition barPartDefinition = FindPart(item.Id);
					if (barPartDefinition == null)
					{
						continue;
					}
					if ((critical && PartDefinitionFactory.GetPartType(barPartDefinition) != PartDefinitionFactory.GetPartType(item)) || (!critical && PartDefinitionFactory.GetPartType(barPartDefinition) == PartDefinitionFactory.GetPartType(item)))
					{
						list.Add(item);
					}
					if (barPartDefinition.Id == item.Id && !list.Any((IBarPartDefinition o) => o.Id == item.Id))
					{
						list.Add(item);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// The unique name is computed first, but it is applied only when the bar's Id is new to
		/// the library; in the other branch the copy keeps bar.Name.
		/// </summary>
		public IBarDefinition Import(IBarDefinition bar, BarDefFolder destination, ImportConflictBehavior conflictBehavior)
		{
			int num = 1;
			string text = bar.Name;
			bool flag;
			do
			{
				flag = false;
				foreach (BarDefinition bar2 in destination.Bars)
				{
					if (bar2.Name == text)
					{
						num++;
						flag = true;
						text = bar.Name + "(" + num + ")";
						break;
					}
				}
			}
			while (flag);
			BarDefinition barDefinition;
			if (FindItem(bar.Id) == null)
			{
				barDefinition = bar.Copy(bar.Name, conflictBehavior == ImportConflictBehavior.Overwrite) as BarDefinition;
				if (barDefinition == null)
				{
					return null;
				}
				barDefinition.Name = text;
				destination.Add(barDefinition);
			}
			else
			{
				// With Overwrite, the library's bar with the same Id is removed before the copy is
				// added.
				if (conflictBehavior == ImportConflictBehavior.Overwrite && MainFolder.CollectBars().Any((BarDefinition o) => o.Id == bar.Id))
				{
					BarDefinition existingBar = MainFolder.CollectBars().First((BarDefinition o) => o.Id == bar.Id);
					Remove(existingBar);
				}
				barDefinition = bar.Copy(bar.Name, conflictBehavior == ImportConflictBehavior.Overwrite) as BarDefinition;
				destination.Add(barDefinition);
			}
			// Each referenced part is imported into the same destination with Overwrite when the
			// library lacks it or holds it under a different item number. A matching part with the
			// same item number is left as is. A part whose type differs from the library's part
			// with the same Id aborts with an exception, after the bar has already been added.
			foreach (IBarPartDefinitionVariableReference partReference in barDefinition.PartReferences)
			{
				ICollection<IBarPartDefinition> collection = null;
				if (partReference is BarPartDefinitionPanelDependantOccurence barPartDefinitionPanelDependantOccurence)
				{
					collection = barPartDefinitionPanelDependantOccurence.GetUsedDefinitions();
				}
				else if (partReference is BarPartDefinitionVariantOccurence barPartDefinitionVariantOccurence)
				{
					collection = barPartDefinitionVariantOccurence.GetUsedDefinitions();
				}
				foreach (IBarPartDefinition item in collection)
				{
					BarPartDefinition barPartDefinition = FindPart(item.Id);
					if (barPartDefinition != null)
					{
						if (PartDefinitionFactory.GetPartType(barPartDefinition) != PartDefinitionFactory.GetPartType(item))
						{
							throw new Exception("Not possible for Bar import context");
						}
						if (barPartDefinition.ItemNumber != item.ItemNumber)
						{
							Import(item, destination, ImportConflictBehavior.Overwrite);
						}
					}
					else
					{
						Import(item, destination, ImportConflictBehavior.Overwrite);
					}
				}
			}
			return barDefinition;
		}

		/// <summary>
		/// Imports the folder's bars, then its parts, then its subfolders recursively. Returns null
		/// and imports nothing when the destination, or MainFolder if destination is null, already
		/// has a child with this label.
		/// </summary>
		public BarDefFolder ImportFolder(BarDefFolder importingFolder, BarDefFolder destination, ImportConflictBehavior conflictBehavior)
		{
			if (importingFolder == null)
			{
				return null;
			}
			BarDefFolder barDefFolder = CreateFolder(destination ?? MainFolder, importingFolder.Label);
			if (barDefFolder == null)
			{
				return null;
			}
			foreach (BarDefinition bar in importingFolder.Bars)
			{
				Import(bar, barDefFolder, conflictBehavior);
			}
			foreach (BarPartDefinition part in importingFolder.Parts)
			{
				Import(part, barDefFolder, conflictBehavior);
			}
			foreach (BarDefFolder folder in importingFolder.Folders)
			{
				_ = ImportFolder(folder, barDefFolder, conflictBehavior);
			}
			return barDefFolder;
		}

		/// <summary>
		/// Counts parts with the same Id across the whole tree, giving 0 when absent, while the bar
		/// overload only reports presence.
		/// </summary>
		public int IsDefExist(IBarPartDefinition toFind)
		{
			int num = 0;
			foreach (BarPartDefinition item in MainFolder.CollectParts())
			{
				if (item.Id == toFind.Id)
				{
					num++;
				}
			}
			return num;
		}

		public bool IsDefExist(IBarDefinition toFind)
		{
			foreach (BarDefinition item in MainFolder.CollectBars())
			{
				if (item.Id == toFind.Id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds up the used definitions of each reference, so a part used by two references counts
		/// twice.
		/// </summary>
		public int TotalPartsCount(IBarDefinition bar)
		{
			int num = 0;
			foreach (IBarPartDefinitionVariableReference partReference in bar.PartReferences)
			{
				num += partReference.GetUsedDefinitions().Count;
			}
			return num;
		}

		/// <summary>
		/// Each FindPart and FindItem overload searches the tree from MainFolder with the given
		/// predicate.
		/// </summary>
		public BarPartDefinition FindPart(PartDefinitionID id)
		{
			return MainFolder.FindItem((BarPartDefinition part) => part.Id == id);
		}

		public BarPartDefinition FindPart(CutClass cutClass)
		{
			return MainFolder.FindItem((BarPartDefinition part) => part.CutClass == cutClass);
		}

		public BarPartDefinition FindPart(ProfileItemNumber itemNumber)
		{
			return MainFolder.FindItem((BarPartDefinition part) => part.ProfileItemNumber == itemNumber);
		}

		public BarDefinition FindItem(BarDefinitionID id)
		{
			return MainFolder.FindItem((BarDefinition bar) => bar.Id == id);
		}

		/// <summary>
		/// The new name is checked only against sibling parts in the part's own folder. Returns
		/// false when the part is in no folder or the name is taken; blank names are not rejected.
		/// </summary>
		public bool Rename(IBarPartDefinition part, string newName)
		{
			BarPartDefinition barPartDefinition = part as BarPartDefinition;
			BarDefFolder folder = GetFolder(barPartDefinition);
			if (folder == null)
			{
				return false;
			}
			if (HasPartDefinition(folder, newName))
			{
				return false;
			}
			barPartDefinition.Name = newName;
			return true;
		}

		public bool Rename(IBarDefinition bar, string newName)
		{
			BarDefinition barDefinition = bar as BarDefinition;
			BarDefFolder folder = GetFolder(barDefinition);
			if (folder == null)
			{
				return false;
			}
			if (HasBarDefinition(folder, newName))
			{
				return false;
			}
			barDefinition.Name = newName;
			return true;
		}

		/// <summary>
		/// Returns true in both cases. When the base restore fails, the library is marked changed
		/// and a default-named folder is created under MainFolder.
		/// </summary>
		public override bool Restore(string folder = null)
		{
			if (base.Restore(folder))
			{
				IsChanged = false;
			}
			else
			{
				IsChanged = true;
				_ = CreateFolder(MainFolder);
			}
			return true;
		}

		protected override int GetActiveVersion()
		{
			return _CurrentVersion;
		}

		protected override void HandleDataVersion(int previousVersion)
		{
			_LoadedDataVersion = previousVersion;
		}

		/// <summary>
		/// The index is cleared before rebuilding so numbers from earlier data do not remain.
		/// RelinkBarParts runs first because it supplies the parts the loops below use.
		/// </summary>
		public override bool LoadFrom(string fullFileName)
		{
			if (!base.LoadFrom(fullFileName))
			{
				return false;
			}
			_ProfileItemNumbers.Clear();
			IReadOnlyCollection<IBarPartDefinition> readOnlyCollection = RelinkBarParts();
			// For version-0 data, registers the SHEET cut class once if any part uses it. This
			// happens before RestoreCutClass runs in the next loop.
			if (_LoadedDataVersion == 0)
			{
				foreach (IBarPartDefinition item in readOnlyCollection)
				{
					if (item.CutClass.Name == "SHEET")
					{
						Dictionary<string, string> labels = new Dictionary<string, string>
						{
							{ "de", "Blech" },
							{ "en", "Sheet" }
						};
						_ = CutClassLib.New("SHEET", labels);
						break;
					}
				}
			}
			foreach (IBarPartDefinition item2 in readOnlyCollection)
			{
				// The index is rebuilt from ItemNumber, whereas Add tests ProfileItemNumber.
				if (item2.ItemNumber.HasValue)
				{
					_ProfileItemNumbers.Add(item2);
				}
				BarPartDefinition.SetProfileDefinitionKey(item2 as BarPartDefinition);
				BarPartDefinition.RestoreCutClass(item2, CutClassLib);
			}
			return true;
		}

		/// <summary>
		/// Sets each bar's Source to this library and maps every part Id to its part, with a later
		/// duplicate Id replacing an earlier one. Each bar then restores its part links from that
		/// map. The returned collection has one part per distinct Id.
		/// </summary>
		public IReadOnlyCollection<IBarPartDefinition> RelinkBarParts()
		{
			ICollection<BarDefinition> collection = MainFolder.CollectBars();
			foreach (BarDefinition item in collection)
			{
				item.Source = this;
			}
			ICollection<BarPartDefinition> collection2 = MainFolder.CollectParts();
			Dictionary<PartDefinitionID, IBarPartDefinition> dictionary = new Dictionary<PartDefinitionID, IBarPartDefinition>();
			if (collection2 != null)
			{
				foreach (BarPartDefinition item2 in collection2)
				{
					dictionary[item2.Id] = item2;
				}
			}
			if (collection != null && collection.Count > 0)
			{
				foreach (BarDefinition item3 in collection)
				{
					item3.RestoreParts(dictionary);
				}
			}
			return new ReadOnlyCollection<IBarPartDefinition>(dictionary.Values.ToList());
		}

		/// <summary>
		/// Counts distinct bars, not references: the inner loop breaks on the first reference that
		/// uses the part, and the HashSet guards against counting a bar twice. Null used
		/// definitions map to a null Id.
		/// </summary>
		public int GetPartUsingsCount(IBarPartDefinition part)
		{
			HashSet<IBarDefinition> hashSet = new HashSet<IBarDefinition>();
			foreach (BarDefinition item in MainFolder.CollectBars())
			{
				foreach (IBarPartDefinitionVariableReference partReference in item.PartReferences)
				{
					if (partReference.GetUsedDefinitions().Select((IBarPartDefinition p) => p?.Id).Contains(part.Id))
					{
						hashSet.Add(item);
						break;
					}
				}
			}
			return hashSet.Count;
		}

		/// <summary>
		/// Every part Id is seeded first, so unused parts report 0. Each set holds distinct bars,
		/// so a bar using a part through several references counts once.
		/// </summary>
		public Dictionary<PartDefinitionID, int> GetPartUsingsCount()
		{
			Dictionary<PartDefinitionID, HashSet<IBarDefinition>> dictionary = new Dictionary<PartDefinitionID, HashSet<IBarDefinition>>();
			foreach (BarPartDefinition item in MainFolder.CollectParts())
			{
				if (item != null)
				{
					dictionary[item.Id] = new HashSet<IBarDefinition>();
				}
			}
			foreach (BarDefinition item2 in MainFolder.CollectBars())
			{
				foreach (IBarPartDefinitionVariableReference partReference in item2.PartReferences)
				{
					foreach (IBarPartDefinition item3 in partReference.GetUsedDefinitions())
					{
						if (item3 != null && dictionary.TryGetValue(item3.Id, out HashSet<IBarDefinition> value))
						{
							// A referenced Id with no part in the library has no entry here and
							// is skipped.
							value.Add(item2);
						}
					}
				}
			}
			Dictionary<PartDefinitionID, int> dictionary2 = new Dictionary<PartDefinitionID, int>();
			foreach (KeyValuePair<PartDefinitionID, HashSet<IBarDefinition>> item4 in dictionary)
			{
				if (item4.Key != null)
				{
					dictionary2[item4.Key] = item4.Value.Count;
				}
			}
			return dictionary2;
		}

		/// <summary>
		/// Both getters collect the whole tree from _MainFolder, not just CurrentFolder.
		/// </summary>
		public ICollection<BarPartDefinition> GetAllParts()
		{
			return _MainFolder.CollectParts();
		}

		public ICollection<BarDefinition> GetAllBars()
		{
			return _MainFolder.CollectBars();
		}

		public static void SetNewFolderName(string newFolderName)
		{
			_NewFolderStr = newFolderName;
		}
	}
}
