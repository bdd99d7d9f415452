namespace RalviRio.Client
{
    /// <summary>
    /// Marks the pages that can be the client's home page (StartPage, PageFolderView).
    /// </summary>
    public interface IHomepage
    {
    }
}
