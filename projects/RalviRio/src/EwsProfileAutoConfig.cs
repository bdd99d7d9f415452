/*
 * Builds an Exchange import profile from the supplied credentials, choosing a journal-mailbox
 * profile or a regular one, and then tests it. A passing test yields an auto-config result
 * wrapping the profile's info. Any failure during the test is logged and turned into a null result
 * instead of an exception.
 */
using System;
using RalviRio.Common.Types;
using RalviRio.Common.Types.AutoConfig;
using RalviRio.Common;

internal sealed class EwsProfileAutoConfig {
    public static EwsAutoConfig AutoConfig( IServerContext profileHost, string owner, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors ) {
        ImportProfile2 profile = GetEwsImportProfile( profileHost, owner, mailAddress, userName, password, journalMailbox, ignoreSSLPolicyErrors );

        try {
            ((ITestable) profile).Test();

            return new EwsAutoConfig( profile.ToProfileInfo(), false );
        }
        catch( Exception ex) {
            Logger.Exception( ex );
        }

        // Null tells the caller that the test failed; the exception itself has already gone to the
        // log.
        return null;

    }

    private static ImportProfile2 GetEwsImportProfile(IServerContext profileHost, string owner, string mailbox, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors) {
        ImportProfile2 profile;

        // For either profile kind, a null user name falls back to the mailbox address as the login
        // name.
        if( journalMailbox) {
            profile = new ExchangeJournalImportProfile( profileHost) { Owner = owner, HttpMailbox = mailbox, UserName = userName ?? mailbox, Password = password, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors };
        } else {
            profile = new ExchangeProfile( profileHost) { Owner = owner, HttpMailbox = mailbox, UserName = userName ?? mailbox, Password = password, IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors };
        }

        profile.Owner = owner;
        profile.Password = password;

        return profile;
    }

}
