/*
 * Serializes a list by storing each element under its index, written as an invariant-culture
 * string key, and rebuilds it by adding each stored value back in the order the info enumerates
 * them.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Rebex
{
	[Serializable]
	sealed class ArrayListExt : ArrayList, ISerializable
	{
		public ArrayListExt()
			: base()
		{
		}

		private ArrayListExt(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// Keys are ignored here: elements are appended in enumeration order, and that order is
			// what restores the original sequence.
			foreach (SerializationEntry entry in info)
				Add(entry.Value);
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			int i = 0;
			foreach (object o in this)
			{
				info.AddValue(i.ToString(CultureInfo.InvariantCulture), o);
				i++;
			}
		}
	}
}
