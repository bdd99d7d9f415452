/// <summary>
/// Asks whether a page is showing, optionally as a test only, and whether it accepts.
/// </summary>
internal interface IPageVisibility
{
    bool PageShowing(bool testOnly);
    bool PageAccepting();
}
