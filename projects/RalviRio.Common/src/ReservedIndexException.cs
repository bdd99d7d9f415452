using System;
using System.Globalization;

/// <summary>
/// Thrown when a field index of an MSRC archive is one the archive keeps for itself.
/// </summary>
internal sealed class ReservedIndexException : Exception
{
    public ReservedIndexException(uint index)
        : base(string.Format(CultureInfo.InvariantCulture, "The field index 0x{0:X} is reserved.", index))
    {
        Index = index;
    }

    public uint Index { get; }
}
