/*
 * Runs an interactive command console on a page. Each entered line is trimmed and split at its
 * first space into a command name and argument text, then dispatched through CommandRegistry;
 * exceptions are printed, not thrown. RunWithTerminal runs the given delegate on a separate thread
 * against a new server terminal. Meanwhile the UI thread polls that terminal's messages, pumps
 * window events and shows the Cancel button. While it runs, isBusy makes the console ignore new
 * commands and CloseQuery refuse closing.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;
using RalviRio.Common;
using RalviRio.Controls;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("")]
	public partial class PageManagementShell
		: MSUserControl, IPage2, IConsole
	{
		#region IPage implementation

		public IPageHost Host
		{
			get
			{
				return this.hostPage;
			}
			set
			{
				this.hostPage = value;
			}
		}

		void IPage.Initialize()
		{
			// Only the overload with arguments is supported; calling this one through IPage
			// throws.
			throw new InvalidOperationException();
		}

		public void Initialize(object[] args)
		{
			if (UiSelfTest.__UISelfTestContext)
				return;

			// The banner is printed once; later calls on the same instance keep the console
			// history.
			if (this._isFirstInitialize == false)
				return;

			this._isFirstInitialize = false;
			this.console.Clear();
			this.console.WriteLine();
			this.console.WriteLine("*******************************************************************");
			this.console.WriteLine();
			this.console.WriteLine("      " + ProductInfo.GetFullAppName(false) + " Management Shell");
			this.console.WriteLine();
			this.console.WriteLine("      Version " + MSEnv.AppVersion);
			this.console.WriteLine();
			this.console.WriteLine("*******************************************************************");
			this.console.WriteLine();
			this.console.WriteLine("Type help for a list of available commands.");
			this.console.WriteLine();
			this.console.WritePrompt();
		}

		public void InitializedAndShown()
		{
		}
		#endregion

		#region Console members

		private void console_CommandEntered(object sender, CommandEventArgs e)
		{
			string command = e.Command.Trim();

			// Do nothing on empty commads
			if (command == string.Empty)
			{
				return;
			}

			// Do nothing while a command is still running
			if (this.IsBusy)
			{
				return;
			}

			if (command == "crashnow")
			{
				throw new InvalidOperationException("User has typed crashnow!");
			}

			// Example: "set  a b" gives actionName "set" and actionArgsRaw " a b"; Trim above
			// ensures the name is never empty.
			int spaceIndex = command.IndexOf(' ');
			string actionName;
			string actionArgsRaw;
			if (spaceIndex == -1)
			{
				actionName = command;
				actionArgsRaw = String.Empty;
			}
			else
			{
				actionName = command.Substring(0, spaceIndex);
				actionArgsRaw = command.Substring(spaceIndex + 1);
			}

			CommandArguments actionArgs = new CommandArguments(actionArgsRaw);
			ExecuteCommand(actionName, actionArgs);
		}
		#endregion

		#region Rendering

		public void ExecuteCommand(string commandname, CommandArguments commandargs)
		{
			try
			{
				// Any exception from lookup or invocation is written to the console, and a blank
				// line follows every command.
				CommandRegistry.GetCommand(commandname).Invoke(this, commandargs);
			}
			catch (Exception ex)
			{
				this.console.WriteLine(ExceptionHelper.Format(ex));
			}

			this.console.WriteLine();
		}

		#endregion

		#region IConsole implementation

		public void Clear()
		{
			this.console.Clear();
		}

		public void WriteLine(string line)
		{
			this.console.WriteLine(line);
		}

		public void WriteLine(string line, params object[] args)
		{
			this.console.WriteLine(line, args);
		}

		public void RunWorker(ProfileWorker worker, long? profileID)
		{
			// Relies on Host being set before a command calls this.
			this.Host.RunWorker(worker, profileID);
		}

		public bool IsBusy
		{
			get { return this.isBusy; }
			set { this.isBusy = value; }
		}

		public object RunWithTerminal(TerminalRunDelegate method)
		{
			this.IsBusy = true;

			try
			{
				this.activeTerminalID = ClientContext.Current.Intf.TerminalCreate();
				this.btnCancel.Visible = true;

				try
				{
					// The command runs inside a separate thread
					object result = null;
					Exception error = null;

					// result and error are captured by the closure and read only after the worker
					// ends, through IsAlive or Join, so an exception from method reaches this
					// thread.
					Thread execThread = ThreadFactory.CreateSafeThread(delegate
					{
						try
						{
							result = method(this.activeTerminalID);
						}
						catch (Exception ex)
						{
							error = ex;
						}
					});
					execThread.Start();

					// Print command output
					bool showConsole = false;

					while (showConsole == false)
					{
						// Leave the loop after this pass if the thread has finished
						if (execThread.IsAlive == false)
						{
							showConsole = true;
						}

						bool foundDone = false;

						try
						{
							TerminalMessage[] messages = ClientContext.Current.Intf.TerminalReadMessages(
								this.activeTerminalID, 100, true);

							if (messages != null)
							{
								System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();

								foreach (TerminalMessage message in messages)
								{
									if (message is TerminalCompletionMessage)
									{
										foundDone = true;
										continue;
									}

									string text = message.ToString();

									if (text != null)
									{
										messageBuilder.AppendLine(text);
									}
								}

								if (messageBuilder.Length > 0)
								{
									this.console.WriteText(messageBuilder.ToString());
								}
							}
						}
						catch (Exception ex)
						{
							// Since this can potentionally happen very often, don't print many lines.
							this.console.WriteLine(ExceptionHelper.Format(ex));

							Thread.Sleep(1000);
						}

						// Keeps the page responsive during the loop, which is what lets a Cancel
						// click reach btnCancel_Click.
						Application.DoEvents();

						// Stop printing output if the remote command has notified that it has finished
						if (foundDone)
						{
							// Join waits for the worker so result and error are final before they
							// are read.
							execThread.Join();
							break;
						}

					}

					// If the execution finished because of an exception, re-throw it
					if (error != null)
					{
						// As this exception propagates, the inner finally still closes the
						// terminal and hides Cancel.
						ExceptionHelper.PreserveStackTraceBeforeRethrow(error);
						throw error;
					}

					return result;
				}
				finally
				{
					ClientContext.Current.Intf.TerminalClose(this.activeTerminalID);
					this.activeTerminalID = Guid.Empty;
					this.btnCancel.Visible = false;
				}
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		public bool Verbose
		{
			// Always false; assignments are ignored.
			get { return false; }
			set { }
		}
		#endregion

		#region IExitable implementation

		public bool CloseQuery()
		{
			return this.IsBusy == false;
		}

		#endregion


		#region Data members

		private IPageHost hostPage;
		private bool _isFirstInitialize = true;
		private bool isBusy;
		/// <summary>
		/// Holds a real ID only during RunWithTerminal; btnCancel_Click passes it to
		/// TerminalCancelAsync.
		/// </summary>
		private Guid activeTerminalID = Guid.Empty;
		#endregion
	}
}
