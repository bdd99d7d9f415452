using System;

/// <summary>
///   An object ObjectPool keeps open between uses (the search index directories, the content store's container
///   files): its owner and key find it again, the pool counts its users and when it was last used, and Maintenance
///   tells the pool when it may go.
/// </summary>
internal interface IKeyed<TKey> : IDisposable
{
	object Owner { get; }

	TKey Key { get; }

	DateTime LastAccessTimeUtc { get; set; }

	int RefCount { get; set; }

	bool IsDisposed { get; }

	void Maintenance(out bool removeMe);
}
