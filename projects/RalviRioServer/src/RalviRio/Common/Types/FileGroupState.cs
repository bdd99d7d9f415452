namespace RalviRio.Common.Types
{
	internal enum FileGroupState
	{
		[XmlValue("disabled")]
		Disabled = 0,
		[XmlValue("writeProtected")]
		WriteProtected,
		[XmlValue("normal")]
		Normal,
		[XmlValue("current")]
		Current
	}
}
