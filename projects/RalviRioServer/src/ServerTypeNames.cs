// One thing, two names: FirebirdMailboxCache calls the archive service as its host reaches it ServiceContext; the
// server's other files call it ServiceHost (ArchiveComplianceService implements it).
global using ServiceContext = ServiceHost;
