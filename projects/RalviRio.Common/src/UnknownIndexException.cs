using System;

/// <summary>
/// Occurs when an index does not exist in the archive
/// </summary>
internal sealed class UnknownIndexException : Exception
{
    #region Private data
    private uint _idx;
    #endregion
    #region External members
    public UnknownIndexException(uint idx)
    {
        this._idx = idx;
    }
    public override string Message
    {
        get
        {
            return string.Format("Index {0} is unknown.", _idx);
        }
    }
    #endregion
}
