using RalviRio.Common.Types;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it: a time zone the server knows (its ID,
/// display name, whether it is the server's local time or UTC), shown by its display name.
/// </summary>
public class TimeZoneItem
{
    public string ID { get; set; }

    public string DisplayName { get; set; }

    public bool Local { get; set; }

    public bool Utc { get; set; }

    public override string ToString()
    {
        return DisplayName;
    }
}
