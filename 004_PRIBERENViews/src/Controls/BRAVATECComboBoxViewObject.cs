/*
 * Immutable combo box entry that carries a name, a display label, a selectable flag and a value,
 * and whose identity for equality and hashing rests on the value alone.
 */
namespace PRIBEREN.Views.Controls
{
    using System;
    using System.Collections.Generic;

    public class BRAVATECComboBoxViewObject : IEquatable<BRAVATECComboBoxViewObject>
    {
        public BRAVATECComboBoxViewObject(string name, string label, bool isSelectable, object value)
        {
            Name = name;
            Label = label;
            IsSelectable = isSelectable;
            Value = value;
        }

        public string Name { get; }

        public string Label { get; }

        public object Value { get; }

        public bool IsSelectable { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as BRAVATECComboBoxViewObject);
        }

        /// <summary>
        /// Name, Label and IsSelectable play no part, so two entries count as equal whenever their
        /// values are equal by the default comparer, including when both values are null.
        /// </summary>
        public bool Equals(BRAVATECComboBoxViewObject other)
        {
            return other != null &&
                   EqualityComparer<object>.Default.Equals(Value, other.Value);
        }

        /// <summary>
        /// The hash comes only from Value, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return -1937169414 + EqualityComparer<object>.Default.GetHashCode(Value);
        }
    }
}
