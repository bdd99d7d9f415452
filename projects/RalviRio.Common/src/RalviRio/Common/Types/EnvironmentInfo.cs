/*
 * What the server tells a client about itself (ServerGetEnvironmentInfo): its product, where it
 * writes the audit log, its instance in a cloud (service provider edition; otherwise null) and who
 * provides the software. The client's copy reads the same values.
 */
namespace RalviRio.Common.Types
{
    public sealed class EnvironmentInfo
    {
        public ProductType ProductType { get; set; }

        public AuditLogType AuditLogType { get; set; }

        public string CloudInstanceID { get; set; }

        public string SoftwareProvidedBy { get; set; }
    }
}
