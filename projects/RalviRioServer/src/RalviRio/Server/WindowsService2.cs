/*
 * A service as its host runs it: its names, and Start and Stop.
 */
namespace RalviRio.Server {
    internal interface WindowsService2 {
        string ServiceName { get; }

        string DisplayName { get; }

        void Start();

        void Stop();
    }
}
