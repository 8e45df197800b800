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
}
