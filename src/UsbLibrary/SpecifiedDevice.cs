/*
 * The device UsbHidPort opened for its vendor and product ids. Each input report passes through a
 * SpecifiedInputReport to the port's data handler; SendData fills a SpecifiedOutputReport from
 * byte 1 of the given array on, writes it and then calls the port's send handler.
 */
using System;

namespace UsbLibrary
{
	/// <summary>
	/// The HID device with the port's vendor and product ids
	/// </summary>
	public class SpecifiedDevice : HIDDevice
	{
		private readonly DataRecievedEventHandler m_oDataRecieved;
		private readonly EventHandler m_oDataSend;

		/// <summary>
		/// Open the device and start reading; throws HIDDeviceException when it cannot be opened
		/// </summary>
		internal SpecifiedDevice(HidSharp.HidDevice oDevice, DataRecievedEventHandler oDataRecieved, EventHandler oDataSend)
			: base(oDevice)
		{
			m_oDataRecieved = oDataRecieved;
			m_oDataSend = oDataSend;
			BeginRead();
		}

		/// <summary>
		/// Send data; it must hold at least OutputReportLength bytes, and byte 0 is not sent
		/// </summary>
		public void SendData(byte[] data)
		{
			SpecifiedOutputReport oReport = new SpecifiedOutputReport(this);
			oReport.SendData(data);
			Write(oReport);
			m_oDataSend(this, EventArgs.Empty);
		}

		/// <summary>
		/// Hand a received report through a SpecifiedInputReport to the data handler
		/// </summary>
		protected override void HandleDataReceived(byte[] arrData)
		{
			SpecifiedInputReport oReport = new SpecifiedInputReport(this);
			oReport.SetData(arrData);
			m_oDataRecieved(this, new DataRecievedEventArgs(oReport.Data));
		}
	}
}
