using System;

/// <summary>
/// A stretch of progress from Minimum to Maximum percent: how far (in percent of the whole) a step of a count is.
/// </summary>
internal sealed class ProgressRange
{
	public ProgressRange(int minimum, int maximum)
	{
		Minimum = minimum;
		Maximum = maximum;
	}

	public int Minimum { get; }

	public int Maximum { get; }

	/// <summary>
	/// The percentage (0–100) of step of count, clamped.
	/// </summary>
	public int GetProgressPercentage(int step, int count)
	{
		if (count <= 0)
			return 100;
		return Math.Max(0, Math.Min(100, (int)((long)step * 100 / count)));
	}
}
