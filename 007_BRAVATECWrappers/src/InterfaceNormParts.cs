/*
 * Converts native unit and norm-filter codes into the managed AthUnitTypes and NORM_FILTER values,
 * and defines the containers that describe standard parts. NormDataTree links
 * DataContainerMetaData, DataContainerVariants and lists of DataContainerNominalSize into a tree.
 * Each node's child list is created on its first Add, and Add sets the child's parent link.
 * FastenerFilter holds a stack, variant, nominal size and length but compares on stack and nominal
 * size only. Both converters are static and read the native value through an int pointer before
 * switching on it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIBEREN.NetMath;
using priberen.norm_parts;

namespace BRAVATEC.Wrappers
{
    public class FastenerFilter
    {
        /// <summary>
        /// Copies all four fields; the strings are shared references, and .NET strings cannot
        /// change in place.
        /// </summary>
        public FastenerFilter(FastenerFilter a)
        {
            _Stack = a._Stack;
            _Variant = a._Variant;
            _NominalSize = a._NominalSize;
            _Length = a._Length;
        }

        public  FastenerFilter( string stack, string variant, string nominalSize, double length)
        {
            _Stack = stack;
            _Variant = variant;
            _NominalSize = nominalSize;
            _Length = length;
        }

        /// <summary>
        /// Matches on stack and nominal size only, using ordinal string equality, so variant and
        /// length play no part, and two null strings count as equal. This overload does not
        /// override object.Equals or GetHashCode.
        /// </summary>
        public bool Equals(string stack, string nominalSize)
        {
            return _Stack == stack && _NominalSize == nominalSize ? true : false;
        }

        private string _Stack;
        private string _Variant;
        private string _NominalSize;
        private double _Length;
    }


    /// <summary>
    /// Holds three values exactly as passed; nothing here checks that _min does not exceed _max or
    /// that _len lies between them.
    /// </summary>
    public class KLMInfos
    {
        public KLMInfos(double len, double min, double max)
        {
            _len = len;
            _min = min;
            _max = max;
        }

        public double _len;
        public double _min;
        public double _max;
};

    public class DataContainerMetaData
    {
        public string _Prefix;
        public string _Mark;
        public string _NormText;
        public string _Stack;
        public string _Type;
        public string _Material;

        /// <summary>
        /// Backed by the private _IsScord, which the constructor sets to false; the public fields
        /// start null, zero or false.
        /// </summary>
        public bool IsScord { get { return _IsScord; } set { _IsScord = value; } }

        public NORM_FILTER _NormFilter;
        public bool _IsObsolete;

        // private data members
        private bool _IsScord;


        public DataContainerMetaData()
        {
            // set default for private data members
            _IsScord = false;
        }
    }

    public class DataContainerScordPart
    {
        public string _Stack;
        public string _Material;
        public string _NominalSize;
        public string _Variant;
        public string _PrefixDIN;
        public string _Label;
        public double _StdLength;

        /// <summary>
        /// Values that come from ConvertUnits can only be kUnitsInches, kUnitsMillimeters or
        /// kUnitsOther.
        /// </summary>
        public AthUnitTypes _INSUNIT;
        public List<double> _ScordMatrix;
        public bool _IsMultiMaterial;

        /// <summary>
        /// Only _IsMultiMaterial is set explicitly; the strings and _ScordMatrix start null,
        /// _StdLength starts at 0 and _INSUNIT at kUnitsOther.
        /// </summary>
        public DataContainerScordPart()
        {
            _IsMultiMaterial = false;
        }
    }

    public class DataContainerVariants
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without a null
        /// check; nothing here keeps the two lists the same length.
        /// </summary>
        public DataContainerVariants()
        {
            _InternalNames = new List<string>();
            _DisplayTexts = new List<string>();
        }

        public List<string> _InternalNames;
        public List<string> _DisplayTexts;
    }

    public class DataContainerNominalSize
    {
        /// <summary>
        /// Only the radius bounds are set, to 0; _UnitType defaults to kUnitsOther because that
        /// member is 0, and the name and both lists stay null.
        /// </summary>
        public DataContainerNominalSize()
        {
            _radiusMin = 0;
            _radiusMax = 0;
        }

        public string _nominalSizeName;
        public AthUnitTypes _UnitType;
        public List<double> _lengthEntries;
        public List<KLMInfos> _KLM_Entries;
        public double _radiusMin;
        public double _radiusMax;
        public bool _IsScord;
    }
    
    public class NormDataTree
    {
        /// <summary>
        /// _Nodes stays null until the first Add, so a leaf holds null rather than an empty list;
        /// _Parent is null on the root.
        /// </summary>
        public List<NormDataTree> _Nodes;
        public NormDataTree _Parent;

        public DataContainerMetaData _MetaData;
        public DataContainerVariants _Variants;
        public List<DataContainerNominalSize> _NominalSize;

        public NormDataTree(DataContainerMetaData metaData, DataContainerVariants variants, List<DataContainerNominalSize> nominalSize)
        {
            this._Parent = null;
            this._Nodes = null;

            this._MetaData = metaData;
            this._Variants = variants;
            this._NominalSize = nominalSize;
        }

        public NormDataTree()
        {
            this._Parent = null;
            this._Nodes = null;

            this._MetaData = null;
            this._Variants = null;
            this._NominalSize = null;
        }

        /// <summary>
        /// Creates the child list on demand, then sets the child's _Parent before appending it;
        /// adding the same node twice appends it twice.
        /// </summary>
        public void Add(NormDataTree node)
        {
            if (this._Nodes == null)
                this._Nodes = new List<NormDataTree>();

            node._Parent = this;
            this._Nodes.Add(node);
        }
        
        /// <summary>
        /// Builds a node from the three containers and passes it to Add(NormDataTree), so the
        /// parent link is set the same way as for a ready-made node.
        /// </summary>
        public void Add(DataContainerMetaData metaData, DataContainerVariants variants, List<DataContainerNominalSize> nominalSize)
        {
            if (this._Nodes == null)
                this._Nodes = new List<NormDataTree>();

            NormDataTree node = new NormDataTree(metaData, variants, nominalSize);
            this.Add(node);
        }
    }

    public partial class InterfaceNormParts
    {
        /// <summary>
        /// Reads the pointed-to native enum as an int so it can be compared with the int-cast case
        /// labels. Only inches and millimeters have managed matches; every other unit returns
        /// kUnitsOther.
        /// </summary>
        unsafe private static AthUnitTypes ConvertUnits(Bravatec.lUnit* lUnit)
        {
            switch (*((int*)lUnit))
            {
                case (int)Bravatec.lUnit.inches:
                    return AthUnitTypes.kUnitsInches;
                case (int)Bravatec.lUnit.millimeters:
                    return AthUnitTypes.kUnitsMillimeters;
            }

            return AthUnitTypes.kUnitsOther;
        }

        /// <summary>
        /// With useOnlyDIN_EN_ISO_MANUFACTURER set, only the manufacturer and DIN/EN/ISO codes
        /// pass (profile categories always pass); every other code, including unknown ones,
        /// yields NORM_FILTER_NONE.
        /// </summary>
        unsafe private static NORM_FILTER ConvertNormFilter(NORM_FILTER_N* normFilter, bool useOnlyDIN_EN_ISO_MANUFACTURER)
        {
            // Dereferences the native value as an int; codes that the restriction rejects break
            // out of the switch and reach the final NORM_FILTER_NONE return.
            switch (*((int*)normFilter))
            {
                case (int)NORM_FILTER_N.DEPRECATED:
                    // For example, CHINA with useOnlyDIN_EN_ISO_MANUFACTURER set to false returns
                    // CHINA, while with true it breaks out and the method returns
                    // NORM_FILTER_NONE; DEPRECATED, RUSSIA, ENGLAND, SWISS, USA and EUROPE follow
                    // the same pattern.
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.DEPRECATED;
                    break;
                // The manufacturer code passes whatever the flag says and maps to
                // NORM_FILTER_COMP_NATIONAL, not to a value of the same name.
                case (int)NORM_FILTER_N.MANUFACTURER:
                    return NORM_FILTER.NORM_FILTER_COMP_NATIONAL;
                case (int)NORM_FILTER_N.CHINA:
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.CHINA;
                    break;
                case (int)NORM_FILTER_N.RUSSIA:
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.RUSSIA;
                    break;
                case (int)NORM_FILTER_N.ENGLAND:
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.ENGLAND;
                    break;
                case (int)NORM_FILTER_N.SWISS:
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.SWISS;
                    break;
                case (int)NORM_FILTER_N.USA:
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.USA;
                    break;
                // The native combined DIN/EN/ISO-and-manufacturer code maps to the managed
                // NORM_FILTER_DIN_EN value.
                case (int)NORM_FILTER_N.DIN_EN_ISO_MANUFACTURER:
                    return NORM_FILTER.NORM_FILTER_DIN_EN;
                case (int)NORM_FILTER_N.EUROPE:
                    if (!useOnlyDIN_EN_ISO_MANUFACTURER)
                        return NORM_FILTER.EUROPE;
                    break;
                // Profile categories.
                case (int)NORM_FILTER_N.NORMAL_TRAGPROFIL:
                    return NORM_FILTER.NORMAL_TRAGPROFIL;
                case (int)NORM_FILTER_N.LAGENPROFIL:
                    return NORM_FILTER.LAGENPROFIL;
                case (int)NORM_FILTER_N.STUETZENPROFIL:
                    return NORM_FILTER.STUETZENPROFIL;
                case (int)NORM_FILTER_N.RINNENPROFIL:
                    return NORM_FILTER.RINNENPROFIL;
                case (int)NORM_FILTER_N.SONDERPROFIL:
                    return NORM_FILTER.SONDERPROFIL;
                case (int)NORM_FILTER_N.TRAPEZBLECHPROFIL:
                    return NORM_FILTER.TRAPEZBLECHPROFIL;
                case (int)NORM_FILTER_N.ZUBEHOER:
                    return NORM_FILTER.ZUBEHOER;

            }

            return NORM_FILTER.NORM_FILTER_NONE;
        }
    }
}
