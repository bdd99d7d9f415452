namespace Logging
{

	/// <summary>
	/// Defines a common logging interface
	/// </summary>
	public abstract class TextLogger
	{

		#region Public interface

		/// <summary>
		/// Writes a line of text to the log
		/// </summary>
		/// <param name="line">Text to be written</param>
		public abstract void WriteLine(string line);

		#endregion

	}

}
