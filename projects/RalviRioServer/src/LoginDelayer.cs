using System;
using System.Collections.Generic;

/// <summary>
/// Slows down guessing passwords: after failed log-ins of a user name, the next attempt is refused for a while
/// (more seconds with each further failure, at most MaximumDelaySeconds); a successful log-in clears it.
/// </summary>
internal static class LoginDelayer
{
	const int FreeFailures = 3;
	const int MaximumDelaySeconds = 60;

	static readonly object syncObj = new object();
	static readonly Dictionary<string, (int failures, DateTime retryAfterUtc)> failuresByUser = new Dictionary<string, (int, DateTime)>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Records the outcome of a log-in of userName and returns the seconds the next attempt must wait (0: none).
	/// </summary>
	public static int DelayLogin(string userName, bool succeeded)
	{
		if (userName == null)
			return 0;

		lock (syncObj)
		{
			if (succeeded)
			{
				failuresByUser.Remove(userName);
				return 0;
			}

			failuresByUser.TryGetValue(userName, out var entry);
			int failures = entry.failures + 1;
			int delay = failures <= FreeFailures ? 0 : Math.Min(MaximumDelaySeconds, (failures - FreeFailures) * 5);
			failuresByUser[userName] = (failures, DateTime.UtcNow.AddSeconds(delay));
			return delay;
		}
	}
}
