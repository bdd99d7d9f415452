using RalviRio.Common.Mail;
using RalviRio.Common.Types;

/// <summary>
/// Opens an archived message for web access's pages and resources: the archive's information and the whole MIME
/// entity tree (with content) from the session, as the shared mail model. The client calls it MessageLoader.
/// </summary>
internal static class MessageOpener
{
	public static ArchivedMessage OpenMessageForDisplay(SessionContext service, int gid, long mid)
	{
		MessageArchiveInfo archiveInfo;
		EmailValidator mimeEntity;
		service.MessageRetrieve(gid, mid, true, true, out archiveInfo, out mimeEntity);
		try
		{
			return new ArchivedMessage(archiveInfo, new MailMessageOnMimeEntity(gid, mid, mimeEntity), mimeEntity);
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mimeEntity);
			throw;
		}
	}
}
