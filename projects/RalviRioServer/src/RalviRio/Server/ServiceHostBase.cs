/*
 * Base of the service classes a host process runs (WindowsService): Program starts one in the
 * console, a service controller would start it as a Windows service.
 */
namespace RalviRio.Server {
    public abstract class ServiceHostBase {
    }
}
