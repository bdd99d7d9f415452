/// <summary>
/// JSON value kinds: String, Number, Object, Array and Boolean, with no null member.
/// </summary>
internal enum JsonValueType
{
	String,
	Number,
	Object,
	Array,
	Boolean
}
