using System;
using System.Globalization;
using System.Threading;

/// <summary>
/// Runs code under another culture (formats and resource strings) and restores the thread's cultures when disposed.
/// </summary>
internal sealed class LocaleScope : IDisposable
{
	private readonly CultureInfo _culture;
	private readonly CultureInfo _uiCulture;

	private LocaleScope(string name)
	{
		_culture = Thread.CurrentThread.CurrentCulture;
		_uiCulture = Thread.CurrentThread.CurrentUICulture;
		CultureInfo culture = CultureInfo.GetCultureInfo(name);
		Thread.CurrentThread.CurrentCulture = culture;
		Thread.CurrentThread.CurrentUICulture = culture;
	}

	public static LocaleScope UseLocale(string name)
	{
		return new LocaleScope(name);
	}

	public void Dispose()
	{
		Thread.CurrentThread.CurrentCulture = _culture;
		Thread.CurrentThread.CurrentUICulture = _uiCulture;
	}
}
