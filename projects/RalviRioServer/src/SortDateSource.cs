// The kind of a search index document (its "documenttype" field, DocumentExtensions and LuceneMessageIndex).
internal enum SortDateSource
{
	Message = 0,
	ArchiveDate = 1,
}
