/*
 * Base type with no members; other reference kinds derive from it.
 */
using RalviRio.Core;


namespace RalviRio.Common.Mail
{
	public class MailAttachmentRef
	{
		public MailAttachmentRef()
		{
		}
	}
}
