/*
 * Holds one column's name, data type, maximum character length and nullability, with a one-line
 * text form and an equality check that compares all four.
 */
using System;

sealed class ColumnInfo : IEquatable<ColumnInfo>
{
    string _columnName;
    public string ColumnName { get { return _columnName; } set { _columnName = value; } }
    string _dataType;
    public string DataType { get { return _dataType; } set { _dataType = value; } }
    int _characterMaxLength;
    public int CharacterMaxLength { get { return _characterMaxLength; } set { _characterMaxLength = value; } }
    bool _nullable;
    public bool Nullable { get { return _nullable; } set { _nullable = value; } }

    public override string ToString()
    {
        // A nullable column Name of type nvarchar and length 50 prints as "Name nvarchar 50 NULL".
        return ColumnName + " " + DataType + " " + CharacterMaxLength + " " + (Nullable ? "NULL" : "NOT NULL");
    }

    public bool Equals(ColumnInfo other)
    {
        return (ColumnName == other.ColumnName &&
                DataType == other.DataType &&
                CharacterMaxLength == other.CharacterMaxLength &&
                Nullable == other.Nullable);
    }
}
