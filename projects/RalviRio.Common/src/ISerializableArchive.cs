/// <summary>
/// Objects that write themselves to an IArchive and read themselves back from one.
/// </summary>
internal interface ISerializableArchive
{
    void Serialize(IArchive dest);
    void Deserialize(IArchive source);
}
