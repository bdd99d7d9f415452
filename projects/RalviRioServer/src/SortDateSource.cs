// Moved from projects/RalviRioServer/src/StorageContracts.cs: the search index's document types (DocumentExtensions, LuceneMessageIndex)
// build before the store's contracts do.
internal enum SortDateSource
{
	Message = 0,
	ArchiveDate = 1,
}
