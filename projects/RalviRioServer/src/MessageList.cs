// The readable line calls the IMAP listener's message list MessageList, the server contract ImapMessageList (Common).
global using MessageList = global::ImapMessageList;
