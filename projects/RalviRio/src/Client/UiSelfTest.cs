/// <summary>
/// Set while the client's UI self test builds its forms and pages without a server (their Load and Resize work then
/// stays undone); nothing sets it in a normal start.
/// </summary>
internal static class UiSelfTest
{
	public static bool __UISelfTestContext;
}
