using Microsoft.Win32;

/// <summary>
/// The client's own settings of the current user (window position, last mail program, last file type saved), kept
/// in the registry under Software\RalviRio\Client.
/// </summary>
internal sealed class SettingsStore
{
	public const string MainWindowPositionName = "MainWindowPosition";
	public const string MainWindowVertSplitterName = "MainWindowVertSplitter";
	public const string LastMUAName = "LastMUA";
	public const string LastSaveAsFileExtensionName = "LastSaveAsFileExtension";

	private const string KeyName = @"Software\RalviRio\Client";

	public static readonly SettingsStore Instance = new SettingsStore();

	public string Get(string name)
	{
		return RegistryReader.GetStringValue(RegistryHive.CurrentUser, KeyName, name, RegistryView.Default);
	}

	public int Get(string name, int defaultValue)
	{
		return int.TryParse(Get(name), out int value) ? value : defaultValue;
	}

	public void Set(string name, string value)
	{
		RegistryReader.SetStringValue(RegistryHive.CurrentUser, KeyName, name, value, RegistryView.Default);
	}

	public void Set(string name, int value)
	{
		Set(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}
}
