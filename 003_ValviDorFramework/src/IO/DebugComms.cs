using System;

namespace ValviDor.Framework.IO
{
	#region Enumerations
		/// <summary>
		/// Defines the DebugComms' Type reference
		/// </summary>
		public enum DebugCommsType { Transmit = 0, Receive = 1, Error = 2};
	#endregion

	// Define an event handler delegate
	public delegate void DebugCommsEventHandler(object sender, DebugCommsEventArgs e);

	/// <summary>
	/// Carries one traced communications event: its direction and the packet or message as text.
	/// </summary>
	public class DebugCommsEventArgs : EventArgs
	{
		public DebugCommsEventArgs(DebugCommsType type, string text)
		{
			Type = type;
			Text = text;
		}

		public DebugCommsType Type { get; private set; }

		public string Text { get; private set; }
	}
}
