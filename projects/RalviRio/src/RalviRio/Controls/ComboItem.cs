/// <summary>
/// An item of a combo or list box: the text shown and the value it stands for.
/// </summary>
public sealed class ComboItem<T>
{
	public ComboItem(string text, T value)
	{
		Text = text;
		Value = value;
	}

	public string Text { get; }

	public T Value { get; }

	public override string ToString()
	{
		return Text;
	}
}
