/*
 * Holds caller-supplied display text for each drawing column and sheet state, keyed by the two
 * enums, so labels are looked up rather than hard-coded.
 */
namespace Model.Impl.Inventor
{

    public class ManufacturingDrawingTexts
    {

        public enum Columns
        {
            Amount,
            PartNumber,
            Description,
            Material,
            CutLength,
        }

        public enum States
        {
            ProcessSheet,
            RemoveSheet,
            UpdateSheet,
            Deleted,
        }


        /// <summary>
        /// Both dictionaries are stored as given, with no null check and no check that every enum
        /// member has an entry, so a lookup for a missing key can fail later.
        /// </summary>
        public ManufacturingDrawingTexts(System.Collections.Generic.IReadOnlyDictionary<Columns, string> columnNames, System.Collections.Generic.IReadOnlyDictionary<States, string> stateNames)
        {
            ColumnNames = columnNames;
            StateNames = stateNames;
        }


        public System.Collections.Generic.IReadOnlyDictionary<Columns, string> ColumnNames { get; }

        public System.Collections.Generic.IReadOnlyDictionary<States, string> StateNames { get; }

    }

}
