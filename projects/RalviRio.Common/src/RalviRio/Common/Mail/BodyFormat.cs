/*
 * Which body a mail message shows: its plain text or its HTML (001's mail model calls it MailBodyFormat
 * and MailMessageFormat).
 */
public enum BodyFormat
{
    PlainText,
    Html,
}
