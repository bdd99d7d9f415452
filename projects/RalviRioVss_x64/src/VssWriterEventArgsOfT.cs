/*
 * Adds a typed Value payload; the Failure and Fatal defaults come from the base constructor.
 */
namespace RalviRio.Vss
{
	public class VssWriterEventArgs<T> : VssWriterEventArgs
	{
		public VssWriterEventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; set; }
	}
}
