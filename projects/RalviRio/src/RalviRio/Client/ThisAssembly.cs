/*
 * Registers three console commands that each open a debug window by creating a new UI object and
 * calling Show on it; the commands are in the registry only after Initialize runs.
 */
namespace RalviRio.Client
{
	public static class ThisAssembly
	{
		public static void Initialize()
		{
			CommandRegistry.Register("x-mailbox-ui", DoXMailboxUI);
			CommandRegistry.Register("x-server-worker-ui", DoXServerWorkerUI);
			CommandRegistry.Register("x-html-sanitizer-ui", DoXHtmlSanitizerUI);
		}

		/// <summary>
		/// Like the other two handlers, this ignores its console and arguments, so every call
		/// creates a new window object.
		/// </summary>
		private static void DoXMailboxUI(IConsole console, CommandArguments args)
		{
			new RalviRio.Common.DebugUI.MailboxUI().Show();
		}

		private static void DoXServerWorkerUI(IConsole console, CommandArguments args)
		{
			new RalviRio.Common.DebugUI.ServerWorkerUI().Show();
		}

		private static void DoXHtmlSanitizerUI(IConsole console, CommandArguments args)
		{
			new RalviRio.Common.DebugUI.HtmlSanitizerUI().Show();
		}
	}
}
