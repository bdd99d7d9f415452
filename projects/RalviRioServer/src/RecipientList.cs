using System.Collections.Generic;

/// <summary>
/// The envelope recipients (SMTP RCPT TO addresses) a delivery report names.
/// </summary>
internal sealed class RecipientList : List<string>
{
}
