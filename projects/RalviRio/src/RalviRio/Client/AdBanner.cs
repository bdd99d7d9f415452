namespace RalviRio.Client
{
    /// <summary>
    /// An advertisement the start page shows: its image and the link under it.
    /// </summary>
    public sealed class AdBanner
    {
        public string ImageUrl { get; set; }

        public string LinkUrl { get; set; }

        public string LinkDescription { get; set; }
    }
}
