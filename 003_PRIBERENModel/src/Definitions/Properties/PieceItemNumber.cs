/*
 * Holds an item number value for piece parts such as fasteners. It forwards the string to
 * ItemNumber and adds two shared instances.
 */
using System;

namespace PRIBEREN.Model.Definitions.Properties
{
    // Repräsentiert einfach einen Stückzahlen- bzw. ItemNumber-Wert.
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    public class PieceItemNumber : ItemNumber
    {
        #region Construction

        public PieceItemNumber(String value)
            : base(value)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Empty holds "", which HasItemNumber in the item number store always treats as absent.
        /// </summary>
        public static PieceItemNumber Empty = new PieceItemNumber("");
        public static PieceItemNumber Different = new PieceItemNumber("Different");

        #endregion
    }
}
