using System;

/// <summary>
/// The program's shared random numbers (e.g. the jitter of retry pauses); safe to call from any thread.
/// </summary>
public static class Rnd
{
	private static readonly Random Random = new Random();

	public static int Next(int maxValue)
	{
		lock (Random)
		{
			return Random.Next(maxValue);
		}
	}
}
