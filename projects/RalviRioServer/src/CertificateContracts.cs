/*
 * Declares deployment environments, a callback that receives an environment's private key, an HTTP
 * request processor, and two bit-flag sets for certificate revocation checks and TLS server
 * options.
 */
using System;

internal enum DeploymentEnvironment
{
	Staging = 0,
	Production = 1,
}

internal delegate void EnvironmentKeyHandler(DeploymentEnvironment environment, byte[] privateKey);

internal interface IHttpRequestProcessor
{
	void ProcessRequest(HttpRequestContext context);
}

[Flags]
internal enum CertificateRevocationFlags : uint
{
	NoCheck = 1u,
	CachedOnly = 2u,
	UseDefaultRevocationFreshnessTime = 4u,
	NoUsage = 65536u,
}

[Flags]
internal enum TlsServerFlags : uint
{
	UseDsMapper = 1u,
	NegotiateClientCert = 2u,
	NoRawFilter = 4u,
}
