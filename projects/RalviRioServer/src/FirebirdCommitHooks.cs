/*
 * Declares a constant naming the Firebird SQL scripts namespace and two commit hooks whose bodies
 * are empty, so calling them has no effect.
 */
using FirebirdSql.Data.FirebirdClient;

#nullable disable
internal sealed class FirebirdCommitHooks
{
  public const string SqlScriptsNamespace = "RalviRio.FileGroups.Firebird.SQL";

  internal static void BeforeCommit(FirebirdEmbeddedDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion)
  {
  }

  internal static void AfterCommit(FirebirdEmbeddedDatabase db, string upgradingVersion)
  {
  }
}
