/*
 * Event data for one input report read from the specified device, and the delegate that
 * UsbHidPort.OnDataRecieved uses; data holds the report's bytes, report ID byte first.
 */
using System;

namespace UsbLibrary
{
	/// <summary>
	/// Carries the bytes of one received input report
	/// </summary>
	public class DataRecievedEventArgs : EventArgs
	{
		/// <summary>
		/// The report's bytes, byte 0 being the report ID
		/// </summary>
		public readonly byte[] data;

		/// <summary>
		/// Construct the event data around the report's bytes
		/// </summary>
		public DataRecievedEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// Handler for a received input report
	/// </summary>
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
}
