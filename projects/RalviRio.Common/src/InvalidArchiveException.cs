using System;

/// <summary>
/// occurs when a program tries tp serialize an archive that is invalid
/// </summary>
internal sealed class InvalidArchiveException : Exception
{
    private string _msg;
    public InvalidArchiveException(string msg)
    {
        _msg = msg;
    }

    public override string Message
    {
        get
        {
            return _msg;
        }
    }
}
