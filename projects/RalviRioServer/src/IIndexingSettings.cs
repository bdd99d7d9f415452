/// <summary>
/// Indexing settings: target folder, attachment list, attachment flag and recursion depth.
/// </summary>
internal interface IIndexingSettings
{
	string BaseTargetFolder { get; set; }

	string[] IndexAttachments { get; set; }
	bool AttachmentsShouldBeIndexed { get; set; }
	int RecursionDepth { get; set; }
}
