/*
 * Records which part definition is chosen for each variant occurrence of a bar definition, and
 * stores that choice as XML text under the VARIANT key of a generic data store. Only the bar ID
 * and the map from occurrence ID to part ID are serialized. The map of selected part objects is
 * rebuilt from those IDs when Create attaches a bar definition through the BarDefinition setter.
 * AddSelection and UpdateSelection keep both maps in step. GetConstReference resolves an
 * occurrence to its chosen part, or else to the occurrence's own default part. Copy, GetMergedCopy
 * and Clone build new instances against the same bar or one with the same ID.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIBEREN.Model.Geometry;
using System.Collections;

#endregion

namespace PRIBEREN.Model.Definitions {
	[DataContract(Namespace = "")]
	public class BarVariantDefinition : IBarVariantDefinition {
		/// <summary>
		/// Key under which Save writes the XML text and Create reads it back.
		/// </summary>
		private const string VARIANT = "VARIANT";
		/// <summary>
		/// Persisted ID of the bar; after deserialization it is the only link to the bar until the
		/// BarDefinition setter runs.
		/// </summary>
		[DataMember] private BarDefinitionID _BarDefinitionId;
		/// <summary>
		/// Serialized selection for each variant occurrence. A null value records a cleared
		/// selection, and GetConstReference still treats the key as selected.
		/// </summary>
		[DataMember] private Dictionary<BarPartDefinitionOccurenceID, PartDefinitionID> _VariantSelectionIDs = new Dictionary<BarPartDefinitionOccurenceID, PartDefinitionID>();
		/// <summary>
		/// Not serialized; it is set by the constructor, or by Create through the BarDefinition
		/// setter.
		/// </summary>
		private IBarDefinition _BarDefinition;
		// for easier access
		private Dictionary<BarPartDefinitionOccurenceID, IBarPartDefinition> _VariantSelections = new Dictionary<BarPartDefinitionOccurenceID, IBarPartDefinition>();

		/// <summary>
		/// Captures both the bar object and its ID; a null bar leaves the ID null as well.
		/// </summary>
		public BarVariantDefinition(IBarDefinition barDefinition) {
			_BarDefinition = barDefinition;
			_BarDefinitionId = barDefinition?.Id;
		}

		public IBarDefinition BarDefinition 
		{
			get { return _BarDefinition; }
			// Assigning the same reference does nothing. A different bar discards all resolved
			// parts and rebuilds them: each stored occurrence ID is looked up on the new bar, and
			// the part with the stored ID is picked from that occurrence's used definitions. The
			// ID map itself is left untouched.
			private set 
			{
				if (_BarDefinition != value) 
				{
					_BarDefinition = value;
					_VariantSelections.Clear();
					if (_BarDefinition != null) 
					{
						foreach (KeyValuePair<BarPartDefinitionOccurenceID, PartDefinitionID> barPartDefinitionOccurenceIDPartDefinitionIDKeyValuePair in _VariantSelectionIDs) {
							IBarPartDefinitionVariableReference variablePartRef = _BarDefinition.GetVariablePartRef(barPartDefinitionOccurenceIDPartDefinitionIDKeyValuePair.Key);
							ICollection<IBarPartDefinition> list = variablePartRef.GetUsedDefinitions();
							_VariantSelections[variablePartRef.Id] = list.Get(barPartDefinitionOccurenceIDPartDefinitionIDKeyValuePair.Value);
						}
					}
				}
			}
		}

	    /// <summary>
	    /// Returns null when gen is null, when the stored text is missing or empty, when it does
	    /// not deserialize to this type, or when any step throws. Otherwise the deserialized
	    /// selections are bound to barDefinition.
	    /// </summary>
	    public static IBarVariantDefinition Create(IGenData gen, IBarDefinition barDefinition)
	    {
	        if (gen != null)
	        {
	            using (MemoryStream memoryStream = new MemoryStream())
	            {
	                var str = gen.Get(VARIANT, "");
	                if (string.IsNullOrEmpty(str)) return null;
	                try
	                {
	                    // The text is written into the memory stream and rewound, so the
	                    // serializer reads it from the start.
	                    var sw = new StreamWriter(memoryStream);
	                    sw.Write(str);
	                    sw.Flush();
	                    memoryStream.Position = 0;

	                    var serializer = new DataContractSerializer(typeof(BarVariantDefinition));
	                    if (!(serializer.ReadObject(memoryStream) is BarVariantDefinition variantDefinition)) return null;

	                    // After deserialization _BarDefinition is null and the part map is empty,
	                    // so this assignment through the private setter rebuilds the resolved
	                    // parts from the stored IDs.
	                    variantDefinition.BarDefinition = barDefinition;
	                    return variantDefinition;
	                }
	                catch
	                {
	                    return null;
	                }
	            }
	        }

	        return null;
	    }

	    /// <summary>
	    /// Serializes with the runtime type and stores the XML text under VARIANT, replacing any
	    /// previous value.
	    /// </summary>
	    public void Save(IGenData gen)
	    {
	        using (MemoryStream memoryStream = new MemoryStream())
	        {
	            var serializer = new DataContractSerializer(GetType());
	            serializer.WriteObject(memoryStream, this);
	            memoryStream.Position = 0;
	            using (var sr = new StreamReader(memoryStream))
	            {
	                var str = sr.ReadToEnd();
	                gen.Set(VARIANT, str);
	            }
	        }
	    }

	    /// <summary>
	    /// Two instances are equal when both are this concrete type, hold the same bar ID, and
	    /// their resolved parts match pairwise by Id and VersionID in enumeration order. A null
	    /// entry matches only another null. Any other implementation of the interface compares
	    /// unequal.
	    /// </summary>
	    public bool IsEqualTo(IBarVariantDefinition other) 
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			BarVariantDefinition sa = other as BarVariantDefinition; 
			if (sa != null) 
			{
				// Compares the stored bar IDs, which are kept even when other was built without a bar.
				if (_BarDefinitionId != sa._BarDefinitionId) return false;
				List<IBarPartDefinition> variants1 = _VariantSelections.Values.ToList();
				List<IBarPartDefinition> variants2 = sa._VariantSelections.Values.ToList();
				if (variants1.Count != variants2.Count) 
				{
					return false;
				}
				for (int k = 0; k < variants1.Count; k++) 
				{
					IBarPartDefinition variant1 = variants1[k];
					IBarPartDefinition variant2 = variants2[k];
					if (variant1?.Id != variant2?.Id) 
					{
						return false;
					}
					if (variant1?.VersionID != variant2?.VersionID) 
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds selections for barDefinition, or for the current bar when it is null. A non-null
		/// bar must carry the same ID or an exception is thrown. For each variant occurrence with
		/// at least one alternative, the chosen part is carried over. It is taken directly when the
		/// target is the same bar object, and otherwise found through FindMatchingOcc on this
		/// instance's bar.
		/// </summary>
		public IBarVariantDefinition Copy(IBarDefinition barDefinition) 
		{
			if (barDefinition != null) 
			{
				if (_BarDefinition.Id != barDefinition.Id) 
				{
					throw new Exception("Wrong barDefinition");
				}
			}
			var def = barDefinition ?? _BarDefinition;
			var result = new BarVariantDefinition(def);
			foreach (var variableOccurence in def.PartReferences) 
			{
				if (variableOccurence is BarPartDefinitionVariantOccurence variantOccurence && (variantOccurence.Variants.Count > 0)) 
				{
					IBarPartDefinitionVariableReference other;
					if (ReferenceEquals(def, _BarDefinition)) 
					{
						other = variantOccurence;
					}
					else 
					{
						other = FindMatchingOcc(variantOccurence);
					}
					// No matching occurrence was found. The new instance has no selection of its
					// own yet, so it stores the occurrence's default part.
					if (other == null) 
					{
						result.AddSelection(variableOccurence, result.GetConstReference(variantOccurence).PartDefinition);
					}
					else 
					{
						// The chosen part is mapped onto the target bar's own part object by ID,
						// searching the alternatives plus the default part. First throws if no ID
						// matches.
						IBarPartDefinition myPartDef = GetConstReference(other).PartDefinition;
						var defs = variantOccurence.Variants.ToList();
						defs.Add(variableOccurence.PartDefinition);
						result.AddSelection(variableOccurence, defs.First(p => p.Id == myPartDef.Id));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Finds an occurrence in this instance's bar whose alternative IDs, followed by its
		/// default part ID, equal those of the given occurrence in the same order. The first match
		/// wins, and null means none. Example: alternatives [A, B] with default C match only [A, B]
		/// with C, not [B, A] with C.
		/// </summary>
		private IBarPartDefinitionVariableReference FindMatchingOcc(BarPartDefinitionVariantOccurence otherVariantOcc) 
		{
			IEnumerable<PartDefinitionID> GetVariantIds(List<IBarPartDefinition> variants) 
			{
				return variants.Select(v => v.Id);
			}
			foreach (BarPartDefinitionVariantOccurence barPartDefinitionVariantOccurence in _BarDefinition.PartReferences.OfType<BarPartDefinitionVariantOccurence>())
			{
				// The count check filters cheaply before the ID lists are built.
				if (barPartDefinitionVariantOccurence.Variants.Count == otherVariantOcc.Variants.Count) 
				{
					List<PartDefinitionID> ids1 = GetVariantIds(barPartDefinitionVariantOccurence.Variants).ToList();
					ids1.Add(barPartDefinitionVariantOccurence.PartDefinition.Id);
					List<PartDefinitionID> ids2 = GetVariantIds(otherVariantOcc.Variants).ToList();
					ids2.Add(otherVariantOcc.PartDefinition.Id);
					if (ids1.SequenceEqual(ids2)) 
					{
						return barPartDefinitionVariantOccurence;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when mergeWith belongs to a bar with another ID. For each variant
		/// occurrence with alternatives, the result takes this instance's resolved part. Only when
		/// that part is null does it fall back to the part from mergeWith.
		/// </summary>
		public IBarVariantDefinition GetMergedCopy(IBarVariantDefinition mergeWith) {
			if (mergeWith != null && mergeWith.BarDefinition.Id != _BarDefinition.Id) return null;
			var result = new BarVariantDefinition(_BarDefinition);
			foreach (var variableOccurence in _BarDefinition.PartReferences) 
			{
				if (variableOccurence is BarPartDefinitionVariantOccurence variantOccurence && (variantOccurence.Variants.Count > 0)) 
				{
					IBarPartDefinition src = GetConstReference(variantOccurence).PartDefinition;	// we may know it?
					if (src == null && mergeWith != null) 
					{
						src = mergeWith.GetConstReference(variantOccurence).PartDefinition;	// or from other?
					}
					result.AddSelection(variableOccurence, src);
				}
			}
			return result;
		}

		/// <summary>
		/// The cloned bar is a different object, so Copy matches its occurrences through
		/// FindMatchingOcc. The clone must keep the bar's ID, or Copy throws.
		/// </summary>
		public IBarVariantDefinition Clone() {
			var tempdef = _BarDefinition.Clone();
			return Copy(tempdef);
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context) 
		{
			// DataContractSerializer runs no field initializers or constructors, so without this
			// step the non-serialized map would be null.
			_VariantSelections = new Dictionary<BarPartDefinitionOccurenceID, IBarPartDefinition>();
		}

		/// <summary>
		/// Writes both maps. A null selection stores a null ID and a null part, which
		/// GetConstReference then returns in place of the default.
		/// </summary>
		public void AddSelection(IBarPartDefinitionVariableReference variableOccurence, IBarPartDefinition selection) {
			if (variableOccurence == null) return;	// nothing to do
			_VariantSelectionIDs[variableOccurence.Id] = selection?.Id;
			_VariantSelections[variableOccurence.Id] = selection;
		}
		/// <summary>
		/// Example: an occurrence stored as part A and updated with A keeps A. Updated with B
		/// instead, it is cleared to null in both maps. An occurrence with no entry takes the new
		/// selection.
		/// </summary>
		public void UpdateSelection(IBarPartDefinitionVariableReference variableOccurence, IBarPartDefinition selection) {
			if (variableOccurence == null) return;	// nothing to do
			if (_VariantSelectionIDs.ContainsKey(variableOccurence.Id)) {
				if(_VariantSelectionIDs[variableOccurence.Id] != selection.Id) {
					_VariantSelectionIDs[variableOccurence.Id] = null;
					_VariantSelections[variableOccurence.Id] = null;
					return;
				}
			}
			_VariantSelectionIDs[variableOccurence.Id] = selection.Id;
			_VariantSelections[variableOccurence.Id] = selection;
		}
		/// <summary>
		/// Returns null for references that are not variant occurrences. A stored key, even with a
		/// null value, takes precedence over the occurrence's default part.
		/// </summary>
		public IBarPartDefinitionConstReference GetConstReference(IBarPartDefinitionVariableReference variableOccurence) 
		{
			if (variableOccurence is BarPartDefinitionVariantOccurence variantOccurence) 
			{
				if (_VariantSelectionIDs.ContainsKey(variantOccurence.Id)) 
				{
					return new BarPartDefinitionConstReference(variableOccurence, _VariantSelections[variableOccurence.Id]);
				}
				else 
				{
					return new BarPartDefinitionConstReference(variableOccurence, variantOccurence.PartDefinition);
				}
			}
			return null;
		}
	}
}
