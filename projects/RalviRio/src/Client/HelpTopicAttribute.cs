using System;

/// <summary>
/// Names the help topic of a dialog or page class.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
internal sealed class HelpTopicAttribute : Attribute
{
    public HelpTopicAttribute(string topicId)
    {
        TopicId = topicId;
    }

    public string TopicId { get; }
}
