/*
 * Answers a version query without authentication by comparing one normalized query-string value
 * with a fixed string, replying with status 200 either way.
 */
using RalviRio.Core;
using PathUtils;
using Backup;
using App.Http;

namespace SettingsHandlers
{
    public class VersionHandler : AuthenticatingHandler
    {
        public VersionHandler(BackupSource service) : base(service) { }

        /// <summary>
        /// Overrides the base setting so requests reach this handler without authentication.
        /// </summary>
        protected override bool AuthenticationRequired
        {
            get
            {
                return false;
            }
        }

        public override void WrappedProcessRequest(RequestContext context)
        {
            string str = DelimitedText.Normalize(context.QueryString[string.Intern(array_init.field_2F39932B129BB90C2A0B3E04EF1C8BF04C561E4E)]);
            // Only when the normalized value equals the fixed string does the reply carry
            // MSEnv.AppVersion after a fixed prefix; every other value gets a different fixed
            // reply.
            context.Respond(200, string.Intern(array_init.field_0A1F4374B6193A07C5AFC8FD16527B907B4560CA), (str == string.Intern(array_init.field_79A00FD76337B9A594CBF274A6679688B963FEA2)) ? (string.Intern(array_init.field_A817BAEE1789A5EF37E9F914B328E8F0216B029F) + MSEnv.AppVersion) : string.Intern(array_init.field_13A11160523E6613E82A1E536C65011ED0B83AD1));
        }
    }
}
