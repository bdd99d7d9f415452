// The login, frames and settings pages of web access speak HandlerBase.2's names for the classes the built HandlerBase
// line uses: one class, two names.
global using RequestContext = global::HttpRequestContext;
global using ClientIdentity = global::RemoteClientInfo;
global using IServerProxy = global::SessionContext;
global using EditionInfo = global::ProductInfo;
global using SortableStringList = global::ArgumentList;
