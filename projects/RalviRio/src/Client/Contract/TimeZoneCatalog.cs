using System;
using System.Collections.Generic;
using RalviRio.Common.Types;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it: the time zones the server knows.
/// </summary>
public class TimeZoneCatalog : List<TimeZoneItem>
{
    /// <summary>
    /// The time zone with that ID; if there is none, null or (throwIfNotFound) an exception.
    /// </summary>
    public TimeZoneItem FindTimeZoneById(string id, bool throwIfNotFound)
    {
        TimeZoneItem result = Find(x => x.ID == id);
        if (result == null && throwIfNotFound)
        {
            throw new ArgumentException("Unknown time zone: " + id, nameof(id));
        }
        return result;
    }
}
