//interface file for dataprotocol

using System;

namespace ValviDor.Framework.IO
{
	#region Common Delegates
		#region Device Comms

		//Connection Oriented Device
		public delegate void TransportDataReceivedEventHandler(object sender, TransportDataReceivedEventArgs e);
		#endregion		
	#endregion

	#region Common Interfaces

    /// <summary>
    /// This interface is used to define how comms messages are structured.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// The command associated with the message
        /// </summary>
        byte Command{get; set;}

        /// <summary>
        /// The data associated with the message
        /// </summary>
        byte[] Data{get; set;}

        /// <summary>
        /// The status of the command message, containing severity and error code
        /// </summary>
        ushort Status{get; }

        /// <summary>
        /// Gets the error message associated with the supplied error code.
        /// </summary>
        /// <param name="code">The error code to find the message for.</param>
        /// <returns>Returns the error message associated with the supplied error code.</returns>
        string GetErrorMessage(ushort code);
    }
    
    /// <summary>
	/// Message Packetizer Interface - defines a packetizer to be used by a Connection Port
	/// </summary>
	public interface IPacketizer<T>
    {
		//Packs a message to be sent to the device
		byte[] Pack(byte command, byte [] data);
		//Unpacks a response/message from the device, returns true if the message has been successfully unpacked
		//This function is called each time data is available, and should be handled this way
		//When a full message is received, Msg is set to the constructed message, BufSize is set to the remaining bytes in the buffer
		bool Unpack(byte [] Buffer, ref int BufSize, out T Msg);
		//Converts a packet into a readable string form
		string ToString(byte [] packet);
	}

	/// <summary>
	/// Device Port Interface - this defines a basic connection device type e.g. Rs232, Usb
	/// </summary>
	public interface ITransport
	{
		//Event for when data has arrived asynchronously from the device
		event TransportDataReceivedEventHandler DataReceived;
		//Opens the connection; returns true if OK
		bool Open();
		//Closes the connection
		void Close();
		//Sends binary data through the connection; returns true if OK
		bool Send(byte [] data, int offset, int count);
		//Indicates whether the connection is open
		bool IsOpen{get;}
	}

	#endregion
}
