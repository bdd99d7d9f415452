using System;

/// <summary>
/// Event data carrying one value.
/// </summary>
public class EventPayload<T> : EventArgs
{
    public EventPayload()
    {
    }

    public EventPayload(T value)
    {
        Value = value;
    }

    public T Value { get; set; }
}
