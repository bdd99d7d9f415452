// Names the server's other connectors and mailboxes use for types the server has under another name. One type each, two names.
// The in-memory mailbox cache (MailboxEntryCache) is a mailbox cache: what its base CacheBase names is IMailboxCache.
global using CacheBase = global::IMailboxCache;
// The Microsoft 365 profiles read the endpoints of the worldwide and the China cloud from CloudEndpoints: the client's
// EndpointRegistry (in the common library).
global using CloudEndpoints = global::EndpointRegistry;
// The Microsoft 365 profiles read their stored credential's app registration as AzureCredentialSettings: the server's
// Office365Credentials (tenant, application, certificate).
global using AzureCredentialSettings = global::Office365Credentials;
