/*
 * Holds an account email address and a raw private key per deployment environment, kept in one
 * dictionary that is exposed by reference so callers edit it in place.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using Certes.Acme;
using Certes.Acme.Resource;

using Rebex.Security.Cryptography;

internal sealed class LetsEncryptAccount {

    public string EmailAddress { get; set; }

    public Dictionary<DeploymentEnvironment, byte[]> PrivateKeys => privateKeys;

    private readonly Dictionary<DeploymentEnvironment, byte[]> privateKeys = new Dictionary<DeploymentEnvironment, byte[]> ();
}
