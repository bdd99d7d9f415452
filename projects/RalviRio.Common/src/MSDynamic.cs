/*
 * Late-bound member access by name (properties, methods, static methods, enum values), for types
 * the code only reaches by reflection: System.DirectoryServices.AccountManagement (AccountManagementReflection)
 * and the WebBrowser's HTML DOM (the client's MessageBodyView).
 */
using System;
using System.Reflection;

public static class MSDynamic
{
    const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
    const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase;

    public static object Get(object target, string name)
    {
        return Get(target, name, null);
    }

    /// <summary>The property's value (index arguments optional); a COM object's through IDispatch.</summary>
    public static object Get(object target, string name, object[] index)
    {
        return target.GetType().InvokeMember(name, Instance | BindingFlags.GetProperty, null, target, index ?? new object[0]);
    }

    public static void Set(object target, string name, object value)
    {
        target.GetType().InvokeMember(name, Instance | BindingFlags.SetProperty, null, target, new[] { value });
    }

    public static object Invoke(object target, string name, params object[] args)
    {
        return target.GetType().InvokeMember(name, Instance | BindingFlags.InvokeMethod, null, target, args ?? new object[0]);
    }

    public static object InvokeStatic(Type type, string name, params object[] args)
    {
        return type.InvokeMember(name, Static | BindingFlags.InvokeMethod, null, null, args ?? new object[0]);
    }

    /// <summary>The value of enumType whose number is value.</summary>
    public static object GetEnumValue(Type enumType, int value)
    {
        return Enum.ToObject(enumType, value);
    }
}
