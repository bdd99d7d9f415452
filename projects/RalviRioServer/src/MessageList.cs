// The session contract (SessionContext.MessageListImap) and UidInfoProvider call the IMAP message list MessageList;
// Common calls it ImapMessageList.
global using MessageList = global::ImapMessageList;
