using System;

internal static class EnvironmentExtensions {

    /// <summary>
    /// Returns the respective ACMEv2 URL for the requested Let's Encrypt environment.
    /// </summary>
    public static Uri ToUrl (this DeploymentEnvironment value) {
        switch (value) {
            case DeploymentEnvironment.Production:
            return Certes.Acme.WellKnownServers.LetsEncryptV2;
            case DeploymentEnvironment.Staging:
            return Certes.Acme.WellKnownServers.LetsEncryptStagingV2;
        }
        throw new InvalidOperationException ();
    }
}
