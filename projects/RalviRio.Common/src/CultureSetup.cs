using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using RalviRio.Core;

/// <summary>
/// The user interface languages of the product and the one chosen (kept in the current user's registry).
/// </summary>
public static class CultureSetup
{
	private const string RegistryValueUILanguage = "UILanguage";

	public static readonly string[] LanguagesCodes = { "en", "de" };

	public static CultureInfo[] Cultures
	{
		get { return LanguagesCodes.Select(code => CultureInfo.GetCultureInfo(code)).ToArray(); }
	}

	/// <summary>
	/// The languages as shown in a language choice, each in its own language.
	/// </summary>
	public static string[] LanguageNames
	{
		get { return Cultures.Select(c => c.TextInfo.ToTitleCase(c.NativeName)).ToArray(); }
	}

	private static int _defaultIndex;

	/// <summary>
	/// Name (one of LanguageNames) of the chosen language.
	/// </summary>
	public static string DefaultUILanguage
	{
		get { return LanguageNames[_defaultIndex]; }
		set
		{
			int index = Array.IndexOf(LanguageNames, value);
			if (index >= 0)
				_defaultIndex = index;
		}
	}

	public static string DefaultUILanguageCode
	{
		get { return LanguagesCodes[_defaultIndex]; }
	}

	public static CultureInfo DefaultUICultureInfo
	{
		get { return CultureInfo.GetCultureInfo(DefaultUILanguageCode); }
	}

	public static bool CurrentThreadUICultureIsGerman
	{
		get { return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de"; }
	}

	/// <summary>
	/// Chooses the language for the culture name (its language, else the one saved in the registry, else English)
	/// and makes it the user interface culture of this and all new threads.
	/// </summary>
	public static void InitializeCulture(string cultureName)
	{
		int index = -1;
		if (!string.IsNullOrEmpty(cultureName))
		{
			string code = cultureName.Split('-')[0].ToLowerInvariant();
			index = Array.IndexOf(LanguagesCodes, code);
			if (index < 0)
				index = Array.IndexOf(LanguageNames, cultureName);
		}
		if (index < 0)
			index = Array.IndexOf(LanguagesCodes, ReadFromRegistry());
		_defaultIndex = index < 0 ? 0 : index;
		Thread.CurrentThread.CurrentUICulture = DefaultUICultureInfo;
		CultureInfo.DefaultThreadCurrentUICulture = DefaultUICultureInfo;
	}

	private static string ReadFromRegistry()
	{
		try
		{
			using (var key = Registry.CurrentUser.OpenSubKey(MSConstants.RegistryRalviRioLoginKey))
			{
				return key?.GetValue(RegistryValueUILanguage) as string;
			}
		}
		catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is System.IO.IOException)
		{
			return null;
		}
	}

	/// <summary>
	/// Saves the chosen language for the next start.
	/// </summary>
	public static void WriteToRegistry()
	{
		using (var key = Registry.CurrentUser.CreateSubKey(MSConstants.RegistryRalviRioLoginKey))
		{
			key.SetValue(RegistryValueUILanguage, DefaultUILanguageCode);
		}
	}
}
