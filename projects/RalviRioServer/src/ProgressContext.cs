/// <summary>
/// A part of a long operation's progress: the range of percentages (of the whole) it covers. A step divides its
/// range among its sub-steps (GetChildContext) and turns its own counts into a percentage of the whole
/// (GetProgressPercentage), which the operation reports through ProgressReporter.SetPercentProgress.
/// </summary>
internal sealed class ProgressContext
{
	readonly double from;
	readonly double to;

	/// <summary>
	/// The whole operation: 0 to 100 percent.
	/// </summary>
	public static ProgressContext Default => new ProgressContext();

	public ProgressContext()
		: this(0, 100)
	{
	}

	ProgressContext(double from, double to)
	{
		this.from = from;
		this.to = to;
	}

	/// <summary>
	/// The range of the index-th of count equal sub-steps.
	/// </summary>
	public ProgressContext GetChildContext(int index, int count)
	{
		if (count <= 0)
			return this;
		double width = (to - from) / count;
		return new ProgressContext(from + width * index, from + width * (index + 1));
	}

	/// <summary>
	/// The percentage of the whole when done of total items of this step are done.
	/// </summary>
	public int GetProgressPercentage(int done, int total)
	{
		if (total <= 0)
			return (int)to;
		double percent = from + (to - from) * done / total;
		return (int)System.Math.Max(from, System.Math.Min(to, percent));
	}
}
