/// <summary>
/// The client's connection to the server, for the whole process (set after the login).
/// </summary>
internal static class ClientContext
{
    /// <summary>
    /// The connection of the signed-in user.
    /// </summary>
    public static ServerConnection Current;
}
