/*
 * Opens a connected mailbox for the export base class from the profile and user list. It also sets
 * each export scope to Eml output, leaving folder names unescaped for full-folder scopes.
 */
using RalviRio.Common;
using RalviRio.Common.Types;
using Rebex;
using Rebex.Mail;
using Rebex.Security.Certificates;

internal sealed class CloudZipFileSourceWorker : MailboxExportWorkerBase {

    public CloudZipFileSourceWorker(ExportProfile2 profile, UserInfoList users) : base( profile) {
        this.users = users;
        this.profile = profile;
    }

    protected override IMessageStore OpenMailbox() {
        CloudExportMailbox source = new CloudExportMailbox( profile, users );
        try {
            source.Connect();
        } catch {
            // A failed Connect disposes the mailbox before rethrowing, so callers only ever get a
            // connected store.
            DisposeHelper.DisposeAndNull( ref source );
            throw;
        }
        return source;
    }

    protected override void PrepareScope( ExportScope scope) {
        if( scope is FullScopeFolder) {
            (scope as FullScopeFolder).EscapeFolderNames = false;
        }
        scope.SetFormat( "Eml" );
    }

    private readonly ExportProfile2 profile;
    private readonly UserInfoList users;
}
