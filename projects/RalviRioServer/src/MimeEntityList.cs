using System.Collections.Generic;

/// <summary>
/// The MIME entities of one stored message as read from the file group's MimeEntity table, flat (before
/// FileGroup2.MessageReadArrangeMimeEntities hangs each below its parent).
/// </summary>
internal sealed class MimeEntityList : List<EmailValidator>
{
}
