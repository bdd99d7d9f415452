/*
 * Marker attribute without members; usable once per assembly, not inherited.
 */
using System;

namespace Xenocode.Client.Attributes.AssemblyAttributes
{
	[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
	internal class SuppressDisassembly : Attribute
	{
	}
}
