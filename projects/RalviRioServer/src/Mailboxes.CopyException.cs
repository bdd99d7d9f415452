/*
 * Exception that carries the name of a file that was expected but not found.
 */
using System;

internal sealed class MissingFileException : Exception
{
    private string _filename;

    public string Filename
    {
        get { return _filename; }
        private set { _filename = value; }
    }

    public MissingFileException(string filename)
    {
        Filename = filename;
    }
}
