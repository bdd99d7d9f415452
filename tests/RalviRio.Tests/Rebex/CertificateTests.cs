using Xunit;

namespace RalviRio.Tests.Rebex
{
	/// <summary>
	/// A stored credential's certificate (PFX data in its JSON, through the Rebex Certificate stand-in) as the archive
	/// stores and reads it back.
	/// </summary>
	public class CertificateTests
	{
		[Fact]
		public void ACredentialsCertificateIsReadBackWithItsPrivateKey()
		{
			var certificate = CertificateFactory.CreateNewSelfSignedCertificate("Signed envelopes", 1);
			var settings = new SignedEnvelopeSettings { Certificate = certificate };

			var read = SignedEnvelopeSettings.Deserialize(settings.Serialize()).Certificate;

			Assert.Equal(certificate.Thumbprint, read.Thumbprint);
			Assert.True(read.HasPrivateKey());
		}
	}
}
