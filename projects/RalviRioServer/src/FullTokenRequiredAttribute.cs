/*
 * Empty marker that SessionAuthorizationFilter looks for to require the full token instead of the
 * reference token.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
internal sealed class FullTokenRequiredAttribute : Attribute
{
    public FullTokenRequiredAttribute()
    { }
}
