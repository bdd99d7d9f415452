/*
 * Gives configuration pages a host: it takes change reports, exposes the product key, raises
 * service running and stopped events, and saves changes.
 */
using System;
using System.ServiceProcess;

namespace RalviRio.Server.Config
{
    public interface IConfigPageHost
    {
        void ConfigModified();
        string ProductKey { get; }
        void RefreshProductKey();
        event EventHandler ServiceIsRunning;
        event EventHandler ServiceIsStopped;
        /// <summary>
        /// The return type is nullable, so a caller may get no status at all.
        /// </summary>
        ServiceControllerStatus? GetServiceStatus();
        /// <summary>
        /// Flags value, so modified and needs-recovery can both be set.
        /// </summary>
        ConfigStatus ConfigStatus { get; set; }
        void SaveChanges();
    }
}
