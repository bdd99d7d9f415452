/*
 * File group states; Disabled is 0 and the rest take values 1 to 3.
 */
namespace RalviRio.Common.Types
{
	public enum FileGroupState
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
