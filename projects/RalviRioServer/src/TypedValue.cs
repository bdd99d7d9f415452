/// <summary>
/// A string value together with its token kind.
/// </summary>
internal sealed class TypedValue
{
    public TypedValue(TokenKind type, string value)
    {
        Type = type;
        Value = value;
    }

    /// <summary>
    /// Kind of the value.
    /// </summary>
    public TokenKind Type { get; private set; }

    /// <summary>
    /// The value itself.
    /// </summary>
    public string Value { get; private set; }
}
