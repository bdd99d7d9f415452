/// <summary>
/// A profile that deletes messages from the source after archiving them under a condition.
/// </summary>
internal interface IDeleteConditionSource
{
    string DeleteCondition { get; set; }
}
