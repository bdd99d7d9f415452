/*
 * Runs a block in another locale: UseLocale sets the thread's culture and UI culture, and disposing the scope
 * restores the ones before.
 */
using System;
using System.Globalization;
using System.Threading;

public sealed class CultureScope : IDisposable
{
	private readonly CultureInfo previousCulture;
	private readonly CultureInfo previousUICulture;

	private CultureScope(CultureInfo culture)
	{
		previousCulture = Thread.CurrentThread.CurrentCulture;
		previousUICulture = Thread.CurrentThread.CurrentUICulture;
		Thread.CurrentThread.CurrentCulture = culture;
		Thread.CurrentThread.CurrentUICulture = culture;
	}

	public static CultureScope UseLocale(string name)
	{
		return new CultureScope(CultureInfo.GetCultureInfo(name));
	}

	public void Dispose()
	{
		Thread.CurrentThread.CurrentCulture = previousCulture;
		Thread.CurrentThread.CurrentUICulture = previousUICulture;
	}
}
