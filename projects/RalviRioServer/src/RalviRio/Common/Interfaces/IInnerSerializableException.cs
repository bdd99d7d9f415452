/*
 * Lets an exception write and read its inner state in binary form.
 */
namespace RalviRio.Common.Interfaces
{
	using System.IO;

	internal interface IInnerSerializableException
	{
		void SerializeInner(BinaryWriter writer);
		void DeserializeInner(BinaryReader reader);
	}
}
