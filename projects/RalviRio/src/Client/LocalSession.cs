/// <summary>
/// A session with the program's own archive on this computer (no server): the single-user edition's kind of session,
/// which the scheduled-task wizard starts the command line for with --cmd. This client always works through a server
/// (ClientContext.Current is a ServerConnection), so no instance is ever made.
/// </summary>
internal sealed class LocalSession
{
    private LocalSession()
    {
    }
}
