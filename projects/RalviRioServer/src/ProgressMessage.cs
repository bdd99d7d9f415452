/// <summary>
/// Logs the start of a step of work and then its success or its failure; the arguments given at the start
/// (PrevArgs) can be used again in the closing message.
/// </summary>
internal sealed class ProgressMessage
{
	public ProgressMessage(string format, params object[] args)
	{
		PrevArgs = args;
		Logger.Info(format, args);
	}

	public object[] PrevArgs { get; }

	public void Success(string format, params object[] args)
	{
		Logger.Info(format, args);
	}

	public void Failure(string message)
	{
		Logger.Error("$", message);
	}
}
