/*
 * Carries a before-and-after pair of POP3 channel states for a state-change notification. Both
 * values are fixed by the constructor and only read afterwards. Nothing forces them to differ, so
 * a pair with equal states is stored as given.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Provides data for <see cref="Pop3.StateChanged"/> event.
	/// </summary>
	[ComVisible(false), Serializable()]
	public class Pop3StateChangedEventArgs : EventArgs
	{
		private Pop3State _oldState;
		private Pop3State _newState;


		/// <summary>
		/// Gets the old state of the POP3 channel.
		/// </summary>
		/// <value>The old state.</value>
		public Pop3State OldState {
			get {
				return _oldState;
			}
		}

		/// <summary>
		/// Gets the new state of the POP3 channel.
		/// </summary>
		/// <value>The new state.</value>
		public Pop3State NewState {
			get {
				return _newState;
			}
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3StateChangedEventArgs"/> class.</summary>
		/// <param name="oldState">The old state.</param>
		/// <param name="newState">The new state.</param>
		public	Pop3StateChangedEventArgs(Pop3State oldState, Pop3State newState)
		{
			// The order of the constructor arguments decides which value is old and which is new;
			// swapping them reverses the reported transition.
			_oldState = oldState;
			_newState = newState;
		}

	}//class Pop3StateChangedEventArgs

}//namespace Rebex.Net
