/*
 * Builds a new list of mail user agents on each call, putting the client-specific ones first.
 */
using System.Collections.Generic;


internal static class MailUserAgentRegistry {
    public static List<MailUserAgentBase> GetUserAgents() {
        List<MailUserAgentBase> retList = new List<MailUserAgentBase>();
        retList.AddRange(OutlookUserAgent.GetUserAgents());
        retList.AddRange(ThunderbirdMailUserAgent.GetUserAgents());
        // The generic EML and IMAP agents are always added last, even when the client lists are
        // empty.
        retList.Add(new GenericEmlUserAgent());
        retList.Add(new ImapUserAgent());
        return retList;
    }
}
