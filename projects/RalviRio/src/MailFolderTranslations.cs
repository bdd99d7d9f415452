/// <summary>
/// Holds one static array of the names a sent-items folder can carry across several languages.
/// Alternate wordings and capitalizations in the same language appear as separate entries.
/// </summary>
internal static class MailFolderTranslations {
    public static readonly string[] Translations = new string[] {
        "Sent Items",
        "Sent",
        "Gesendete Elemente",
        "Gesendete Objekte",
        "Elementos enviados",
        "Éléments envoyés",
        "Küldemények",
        "Elküldött elemek",
        "Posta inviata",
        "Elementi inviati",
        "送信済みアイテム",
        "Verzonden items",
        "Elementy wysłane",
        "Wysłane elementy",
        "Itens enviados",
        "Itens Enviados",
        "Gönderilmiş Öğeler",
        "Gönderilen Öğeler",
        "Gönderilmiş öğeler",
        "已发送邮件",
        "已发送的邮件",
        "寄件備份"
    };
}
