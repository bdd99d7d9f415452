// One thing, two names: FirebirdMailboxCache calls the archive service as its host reaches it ServiceContext; the
// server's other files call it ServiceHost (ArchiveComplianceService implements it).
global using ServiceContext = ServiceHost;
// The path helpers (PathUtils.PathHelper) are named PathHelper by the files that do not import PathUtils.
global using PathHelper = PathUtils.PathHelper;
