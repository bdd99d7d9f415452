using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Thread cultures: setting them from a client's culture names, and carrying them into other threads.
/// </summary>
public static class CultureHelper
{
	public static bool CurrentThreadUICultureIsGerman
	{
		get { return CultureSetup.CurrentThreadUICultureIsGerman; }
	}

	/// <summary>
	/// Sets the current thread's culture and UI culture to the named ones; a null or unknown name leaves that culture as it is.
	/// </summary>
	public static void SafeSetCulturesIfNotNull(string culture, string uiCulture)
	{
		CultureInfo c;
		if (TryGetCulture(culture, out c))
			Thread.CurrentThread.CurrentCulture = c;
		if (TryGetCulture(uiCulture, out c))
			Thread.CurrentThread.CurrentUICulture = c;
	}

	private static bool TryGetCulture(string name, out CultureInfo culture)
	{
		culture = null;
		if (string.IsNullOrEmpty(name))
			return false;
		try
		{
			culture = CultureInfo.GetCultureInfo(name);
			return true;
		}
		catch (CultureNotFoundException)
		{
			return false;
		}
	}

	public static Thread CreateSafeThread(ThreadStart start)
	{
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
		return ThreadFactory.CreateSafeThread(() =>
		{
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = uiCulture;
			start();
		});
	}

	/// <summary>
	/// Runs the action on a thread-pool thread with the caller's cultures and waits for it (its exception is passed on).
	/// </summary>
	public static void ThreadPoolInvoke(Action action)
	{
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
		Task.Run(() =>
		{
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = uiCulture;
			action();
		}).GetAwaiter().GetResult();
	}

	/// <summary>
	/// Runs the action for each item, at most maxDegreeOfParallelism at once, each with the caller's cultures.
	/// </summary>
	public static void ForEach<T>(IEnumerable<T> items, int maxDegreeOfParallelism, Action<T> action)
	{
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
		Parallel.ForEach(items, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, maxDegreeOfParallelism) }, item =>
		{
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = uiCulture;
			action(item);
		});
	}
}
