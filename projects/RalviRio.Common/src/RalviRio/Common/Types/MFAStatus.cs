/*
 * MFA states Disabled, Pending and Active, each with a lowercase XmlValue name.
 */
namespace RalviRio.Common.Types
{
	internal enum MFAStatus
	{
		[XmlValue("disabled")]
		Disabled = 0,

		[XmlValue("pending")]
		Pending = 1,

		[XmlValue("active")]
		Active = 2,
	}
}
