/*
 * Defines the shapes System.Text.Json fills from Graph mail responses: a paging wrapper, messages
 * with flag and extended properties, folders and a bare id. Most classes are marked to skip
 * unmapped members, so extra JSON properties are ignored.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// https://learn.microsoft.com/en-us/graph/api/resources/flagstatus?view=graph-rest-1.0
/// </summary>
internal sealed class MessageFlag
{
	/// <summary>
	/// A plain string, so any status value deserializes.
	/// </summary>
	[JsonPropertyName("flagStatus")]
	public string FlagStatus { get; set; }
}

/// <summary>
/// T is the type bound to value, such as a list. ODataNextLink stays null when the response has no
/// next link.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Skip)]
internal sealed class ODataPage<T>
{
	[JsonPropertyName("@odata.context")]
	public string ODataContext { get; set; }
	[JsonPropertyName("@odata.nextLink")]
	public string ODataNextLink { get; set; }
	[JsonPropertyName("value")]
	public T Value { get; set; }
}

/// <summary>
/// https://learn.microsoft.com/en-us/graph/api/resources/singlevalueextendedproperty?view=graph-rest-1.0
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Skip)]
internal sealed class ExtendedPropertyValue
{
	[JsonPropertyName("id")]
	public string Id { get; set; }
	[JsonPropertyName("value")]
	public string Value { get; set; }
}

/// <summary>
/// https://learn.microsoft.com/en-us/graph/api/resources/message?view=graph-rest-1.0
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Skip)]
internal sealed class GraphMessage
{
	[JsonPropertyName("id")]
	public string Id { get; set; }
	[JsonPropertyName("subject")]
	public string Subject { get; set; }
	[JsonPropertyName("flag")]
	public MessageFlag Flag { get; set; }
	[JsonPropertyName("internetMessageId")]
	public string InternetMessageId { get; set; }
	/// <summary>
	/// The timestamps are nullable, so a missing field stays null.
	/// </summary>
	[JsonPropertyName("receivedDateTime")]
	public DateTimeOffset? ReceivedDateTime { get; set; }
	[JsonPropertyName("sentDateTime")]
	public DateTimeOffset? SentDateTime { get; set; }
	[JsonPropertyName("lastModifiedDateTime")]
	public DateTimeOffset? LastModifiedDateTime { get; set; }
	/// <summary>
	/// Nullable, so an omitted isRead can be told apart from false.
	/// </summary>
	[JsonPropertyName("isRead")]
	public bool? IsRead { get; set; }
	[JsonPropertyName("singleValueExtendedProperties")]
	public List<ExtendedPropertyValue> SingleValueExtendedProperties { get; set; }
}

/// <summary>
/// https://learn.microsoft.com/en-us/graph/api/resources/mailfolder?view=graph-rest-1.0
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Skip)]
internal sealed class GraphFolder
{
	[JsonPropertyName("id")]
	public string Id { get; set; }
	[JsonPropertyName("displayName")]
	public string DisplayName { get; set; }
	/// <summary>
	/// Nullable, so a missing count stays null instead of becoming zero.
	/// </summary>
	[JsonPropertyName("childFolderCount")]
	public int? ChildFolderCount { get; set; }
}

[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Skip)]
internal sealed class ResourceId
{
	/// <summary>
	/// Has no JsonPropertyName, so a lowercase id binds only under case-insensitive options such as
	/// GraphClient's.
	/// </summary>
	public string Id { get; set; }
}
