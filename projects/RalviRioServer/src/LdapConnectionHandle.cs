using System;
using System.DirectoryServices.Protocols;

/// <summary>
/// We'll retrieve LDAP connections via this class to make sure nobody tries
/// to dispose it while we're still using it
/// </summary>
internal sealed class LdapConnectionHandle : IDisposable
{
    private LdapConnectionHolder _connection;
    private bool _valid;
        
    public bool Valid
    {
        get { return _valid; }
    }

    internal LdapConnectionHandle(LdapConnectionHolder connection)
    {
        _connection = connection;
        _valid = _connection.AddReference();
    }

    public void Dispose()
    {
        if (_valid)
        {
            _valid = false;
            _connection.RemoveReference();
        }
    }

    public DirectoryResponse SendRequest(DirectoryRequest request)
    {
        return _connection.SendRequest(request);
    }
}
