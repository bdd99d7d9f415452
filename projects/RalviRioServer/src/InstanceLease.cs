/*
 * Pairs a lock handle with the archive manager it guards; disposing releases the lock and makes
 * Instance throw from then on, so the manager cannot be reached after the lease ends.
 */
using RalviRio;
using RalviRio.Core;

using System;

internal sealed class InstanceLease : IDisposable
{
    public InstanceLease(IDisposable lockHandle, ArchiveFileGroupManager instance)
    {
        _instance = instance;
        _lockHandle = lockHandle;
    }

    public ArchiveFileGroupManager Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new InvalidOperationException();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Safe to call twice: the fields are cleared after the first call, so a second call does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (_lockHandle != null)
        {
            _lockHandle.Dispose();
        }

        _instance = null;
        _lockHandle = null;

        GC.SuppressFinalize(this);
    }

    private ArchiveFileGroupManager _instance;
    private IDisposable _lockHandle;
}
