// The client calls the session API (SessionContext, ServerConnection.Intf) IStoreService where it hands it to
// profiles and export scopes (IServerContext.Service, RpcProfileAdapter): one type under two names.
global using IStoreService = SessionContext;
