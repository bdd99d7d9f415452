/// <summary>
/// Import profile that only sets its folder rule: received and sent mail both go under NULL
/// followed by the source folder placeholder.
/// </summary>
internal sealed class PlaceholderImportProfile : ImportProfile2
{
	public PlaceholderImportProfile(IServerContext host)
		: base(host)
	{
	}

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		context.TargetFolderPatternReceived = "NULL/{folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}
}
