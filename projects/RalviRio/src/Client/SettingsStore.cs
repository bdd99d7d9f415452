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

	/// <summary>
	/// The sub key of the progress dialogs' expanded/collapsed output, one value per dialog.
	/// </summary>
	public const string TerminalExpandedKey = "TerminalExpanded";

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

	/// <summary>
	/// A yes/no setting under a sub key ("1"/"0"); defaultValue when unset.
	/// </summary>
	public bool Get(string subKey, string name, bool defaultValue)
	{
		string value = RegistryReader.GetStringValue(RegistryHive.CurrentUser, KeyName + @"\" + subKey, name, RegistryView.Default);
		return value == null ? defaultValue : value == "1";
	}

	public void Set(string subKey, string name, bool value)
	{
		RegistryReader.SetStringValue(RegistryHive.CurrentUser, KeyName + @"\" + subKey, name, value ? "1" : "0", RegistryView.Default);
	}
}
