/*
 * Holds state that setup wizard pages share: the license activation choice and data, telemetry and
 * update options, firewall handling, and certificate action and mode. UpdateUI is a call back into
 * the wizard.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalviRio.Server.Config
{
    public interface ISetupWizard
    {
        LicenseActivationMode LicenseActivationMode { get; set; }
        LicenseDetails ExistingLicense { get; }
        string LicenseInfo { get; set; }
        bool SendTelemetry { get; set; }
        bool AutomaticUpdateCheck { get; set; }
        bool AutoConfigureFirewall { get; set; }
        bool AutomaticLicenseUpdateCheck { get; set; }
        OnlineActivationData OnlineActivationData { get; set; }
        CertificateAction CertificateAction { get; set; }
        CertificateMode CertificateMode { get; set; }
        void UpdateUI();
        /// <summary>
        /// Each entry is a Func&lt;Task&gt;, so a cleanup step does not start until a caller
        /// invokes it and awaits the task.
        /// </summary>
        List<Func<Task>> SetupCanceledCleanUpTasks { get; }
    }
}
