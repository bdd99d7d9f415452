/*
 * Keeps export settings in the base profile's string-keyed store: credential id, target folder and
 * maximum zip size. It ties the profile to its connector and to a worker that gets the service's
 * user list. It also signs byte data with a certificate loaded from the stored credential on first
 * use, using SHA-256 with PSS padding.
 */
using System;

using RalviRio.Common;
using RalviRio.Common.Types;
using Rebex.IO;
using Rebex.IO.Compression;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal sealed class ExportProfile2 : ExportProfile {

    #region constructor & destructor

    public ExportProfile2( IServerContext host ) : base( host ) {
    }

    #endregion

    #region properties

    public System.Nullable<long> CredentialId { get { return GetInt64( "credentialId" ); } set { this["credentialId"] = value.HasValue ? value.Value.ToString() : null; } }
    public string TargetFolder { get { return this["targetFolder"]; } set { this["targetFolder"] = value; } }

    public long MaxZipFileSizeMB {
        get {
            long? currentValue = GetInt64( "maxZipFileSizeMB" );
            // With no stored value the writer's default limit applies, so an untouched profile
            // still has a size cap.
            return currentValue.HasValue ? currentValue.Value : ZipExportWriter.MaxStreamSizeMB;
        }
        set {
            this["maxZipFileSizeMB"] = value.ToString();
        }
    }

    #endregion
    #region overrides

    public override bool RunOnServerSide => false;

    protected override Connector CreateConnector() {
        return new ExportBundleConnector();
    }

    public override bool ExportSupportsAnyFiles => false;

    public override ExportWorker CreateExportWorker() {
        UserInfoList users = ProfileHost.Service.UserList( false, true );
        return new CloudZipFileSourceWorker( this, users );
    }

    public override ArchiveSettings GetSummary() {
        ArchiveSettings summary = base.GetSummary();
        summary.Mailbox = TargetFolder;
        return summary;
    }

    #endregion
    #region signing

    private Certificate certificate;

    private readonly SignatureParameters parameters = new SignatureParameters {
        HashAlgorithm = HashingAlgorithmId.SHA256, PaddingScheme = SignaturePaddingScheme.Pss
    };

    public byte[] SignData( byte[] data ) {
        // The certificate is fetched once and then cached for later calls. CredentialId must be
        // set before the first call, because .Value throws when it is null.
        if( certificate == null) {
            Credential credential = ProfileHost.Service.CredentialGet( CredentialId.Value );
            certificate = credential.SettingAs<CredentialSettings2>().Certificate;
        }
        return certificate.SignMessage( data, parameters);
    }

    #endregion
}
