/*
 * Throws a plain Exception naming the given location whenever the condition is false.
 */
using System;

internal static class Guard
{
    public static void Check(bool condition, string location)
    {
        if (!condition)
        {
            throw new Exception("Internal check error. Location: " + location);
        }
    }
}
