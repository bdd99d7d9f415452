/*
 * Turns an exception into a user-facing message when it is a Firebird client exception, and
 * returns false for any other exception so the caller can handle it another way. The error code
 * comes from the inner IscException; the no-privilege code gets its own text.
 */
using FirebirdSql.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Storage.FirebirdEmbedded;
using System;

internal static class FirebirdErrorMapper
{
	/// <summary>
	/// no permission for access to database
	/// </summary>
	const int isc_no_priv = 335544352;

	/// <summary>
	/// Inspect exception ex. If it was a Firebird-related exception, returns true
	/// and fills the outputs with human-readable, detailed information about the
	/// exception, together with a flag indicating whether it could indicate a
	/// bug in RalviRio Server.
	/// </summary>
	public static bool AnalyzeFbException(Exception ex, ref string text, ref bool possiblyBug)
	{
		var fbEx = ex as FbException;
		if (fbEx == null)
		{
			return false;
		}

		// Stays 0 when there is no inner IscException, so the generic text then reports code 0.
		int errorCode = 0;

		// FirebirdClient 10 keeps IscException internal; FbException.ErrorCode is the inner IscException's code.
		if (fbEx.InnerException != null)
		{
			errorCode = fbEx.ErrorCode;
		}

		if (errorCode == isc_no_priv)
		{
			text = SR.ExFbNoPriv;
		}
		else
		{
			text = SR.ExFbGeneric(errorCode, ex.Message);
		}

		possiblyBug = false;

		return true;
	}
}
