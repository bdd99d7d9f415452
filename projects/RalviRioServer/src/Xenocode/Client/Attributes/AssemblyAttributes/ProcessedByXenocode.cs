/*
 * Marker attribute without members; usable on modules, repeatable, not inherited.
 */
using System;

namespace Xenocode.Client.Attributes.AssemblyAttributes
{
    [AttributeUsage(AttributeTargets.Module, Inherited = false, AllowMultiple = true)]
    internal class ProcessedByXenocode : Attribute
    {
    }
}
