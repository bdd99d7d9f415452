/*
 * Describes one table column by its name, type, maximum character length and nullability, and
 * compares two such descriptions field by field, for example when checking an existing schema
 * against an expected one.
 */
using az = RalviRio.Localization.TranslationBroker;

namespace RalviRio.Storage.FirebirdEmbedded
{
    using System;

    public sealed class FirebirdColumnMetadata : IEquatable<FirebirdColumnMetadata>
    {
        private string _columnName;

        private string _dataType;

        private int _characterMaxLength;

        private bool _nullable;

        public string ColumnName
        {
            get
            {
                return _columnName;
            }
            set
            {
                _columnName = value;
            }
        }

        public string DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
            }
        }

        public int CharacterMaxLength
        {
            get
            {
                return _characterMaxLength;
            }
            set
            {
                _characterMaxLength = value;
            }
        }

        public bool Nullable
        {
            get
            {
                return _nullable;
            }
            set
            {
                _nullable = value;
            }
        }

        public override string ToString()
        {
            // Joins the four values with commas. The last value is one of two localized texts,
            // chosen by Nullable.
            return _columnName + ", " + _dataType + ", " + _characterMaxLength + ", " + (Nullable ? az.Get(az.Util.CommonString, 200033) : az.Get(az.Util.CommonString, 200020));
        }

        public bool Equals(FirebirdColumnMetadata otherMetadata)
        {
            // Names and types compare ordinally and case-sensitively, so a column that differs
            // only in letter case counts as different. All four fields must match for the result
            // to be true.
            return otherMetadata != null && _columnName == otherMetadata._columnName && _dataType == otherMetadata._dataType && _characterMaxLength == otherMetadata._characterMaxLength && _nullable == otherMetadata._nullable;
        }
    }
}
