using Lucene.Net.Store;

/// <summary>
/// thread-safe lock which effectively does not lock anything
/// </summary>
internal sealed class NoOpLock : Lock
{
    public override bool IsLocked()
    {
        return false;
    }

    public override bool Obtain()
    {
        return true;
    }

    protected override void Dispose(bool disposing)
    {
    }
}
