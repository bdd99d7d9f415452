using System;
using System.Reflection;

/// <summary>
/// Late-bound calls on a scripting object (a COM object through IDispatch, or any object): a method, a property read, a
/// property write, each by name.
/// </summary>
internal static class ComHelper
{
    public static object ComInvoke(object target, string method, object[] args)
    {
        return target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);
    }

    public static object ComGet(object target, string property)
    {
        return target.GetType().InvokeMember(property, BindingFlags.GetProperty, null, target, null);
    }

    public static void ComSet(object target, string property, object value)
    {
        target.GetType().InvokeMember(property, BindingFlags.SetProperty, null, target, new[] { value });
    }
}
