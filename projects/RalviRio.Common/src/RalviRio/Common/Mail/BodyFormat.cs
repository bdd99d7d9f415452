/*
 * Which body a mail message shows: its plain text or its HTML (the server's mail model calls it MailBodyFormat
 * and MailMessageFormat).
 */
public enum BodyFormat
{
    PlainText,
    Html,
}
