/*
 * Maps a deployment environment to a Let's Encrypt ACME v2 directory URL, and holds an account
 * email with one private key per environment.
 */
using System;
using System.Collections.Generic;
using Certes;
using Certes.Acme;

static class AcmeServerExtensions
{
    public static Uri ToUrl(this DeploymentEnvironment value)
    {
        switch (value)
        {
            case DeploymentEnvironment.Staging:
                return WellKnownServers.LetsEncryptStagingV2;
            case DeploymentEnvironment.Production:
                return WellKnownServers.LetsEncryptV2;
            // Any value other than Staging or Production throws rather than defaulting to a
            // server.
            default:
                throw new InvalidOperationException();
        }
    }
}

internal sealed class LetsEncryptAccount
{
    private readonly Dictionary<DeploymentEnvironment, byte[]> privateKeys = new Dictionary<DeploymentEnvironment, byte[]>();

    public string EmailAddress { get; set; }

    /// <summary>
    /// Returns the field itself, so callers add or replace keys directly.
    /// </summary>
    public Dictionary<DeploymentEnvironment, byte[]> PrivateKeys => privateKeys;
}
