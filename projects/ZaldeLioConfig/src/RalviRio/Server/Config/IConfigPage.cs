/*
 * A config page bound to a host, with close and save queries.
 */
namespace RalviRio.Server.Config
{
    public interface IConfigPage
    {
        IConfigPageHost Host { get; set; }
        void Initialize();
        bool CloseQuery();
        bool SaveQuery();
    }
}
