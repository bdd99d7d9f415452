/*
 * Pairs a short field number with a text value and defines equality and ordering over both: values
 * are equal when field and text both match exactly, and sorting goes by field first, then by
 * ordinal comparison of the text.
 */
using System;
using System.Diagnostics;

namespace FieldValues
    {
    [DebuggerDisplay("Field = {Field}; Text = {Text}")]
    public class FieldText : IComparable<FieldText>, IEquatable<FieldText>, IComparable
        {
        short _Field;
        string _Text;

        public short Field
            {
            get { return _Field; }
            set { _Field = value; }
            }

        public string Text
            {
            get { return _Text; }
            set { _Text = value; }
            }

        public FieldText(short field, string text)
            {
            Field = field;
            Text = text;
            }

        public override int GetHashCode()
            {
            return Field.GetHashCode() * 71 & Text.GetHashCode();
            }

        public bool Equals(FieldText other)
            {
            return Field == other.Field && Text == other.Text;
            }

        public override bool Equals(object other)
            {
            // A null argument or an object of another type gives false rather than an error.
            FieldText fieldText = other as FieldText;
            if (fieldText == null)
                {
                return false;
                }
            return Equals(fieldText);
            }

        public int CompareTo(FieldText other)
            {
            // For example, (1, "b") sorts before (2, "a") because the fields differ, and (2, "B")
            // sorts before (2, "a") because ordinal comparison puts uppercase first.
            if (Field == other.Field)
                {
                return string.CompareOrdinal(Text, other.Text);
                }
            return Field.CompareTo(other.Field);
            }

        public int CompareTo(object other)
            {
            // An argument that is not a FieldText makes the cast throw InvalidCastException.
            return CompareTo((FieldText)other);
            }
        }
    }
