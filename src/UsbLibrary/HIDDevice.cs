/*
 * Base of an opened HID device. The constructor opens it through HidSharp and records its output
 * report length, also in the static OutputLength; BeginRead starts a background thread that reads
 * input reports until the stream fails or is closed, which ends the thread quietly.
 */
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace UsbLibrary
{
	/// <summary>
	/// An opened HID device that reads its input reports in the background
	/// </summary>
	public abstract class HIDDevice
	{
		/// <summary>
		/// Output report length, report ID byte included, of the device opened last
		/// </summary>
		public static int OutputLength;

		private readonly HidStream m_oStream;
		private readonly int m_nOutputReportLength;
		private readonly int m_nInputReportLength;

		/// <summary>
		/// Open the device; throws HIDDeviceException when it cannot be opened
		/// </summary>
		protected HIDDevice(HidSharp.HidDevice oDevice)
		{
			if (!oDevice.TryOpen(out m_oStream))
			{
				throw HIDDeviceException.GenerateError("Failed to open device " + oDevice.DevicePath);
			}
			m_oStream.ReadTimeout = Timeout.Infinite;
			m_nOutputReportLength = oDevice.GetMaxOutputReportLength();
			m_nInputReportLength = oDevice.GetMaxInputReportLength();
			OutputLength = m_nOutputReportLength;
		}

		/// <summary>
		/// Output report length of this device, report ID byte included
		/// </summary>
		public int OutputReportLength
		{
			get { return m_nOutputReportLength; }
		}

		/// <summary>
		/// Called on the reader thread with the bytes of each input report
		/// </summary>
		protected abstract void HandleDataReceived(byte[] arrData);

		/// <summary>
		/// Start reading input reports on a background thread
		/// </summary>
		protected void BeginRead()
		{
			Thread oReader = new Thread(ReadReports);
			oReader.IsBackground = true;
			oReader.Start();
		}

		/// <summary>
		/// Write an output report's buffer to the device
		/// </summary>
		protected void Write(OutputReport oReport)
		{
			m_oStream.Write(oReport.Buffer);
		}

		/// <summary>
		/// Close the device, which also ends the reader thread
		/// </summary>
		internal void Close()
		{
			m_oStream.Close();
		}

		private void ReadReports()
		{
			byte[] arrBuffer = new byte[m_nInputReportLength];
			try
			{
				int nCount;
				while ((nCount = m_oStream.Read(arrBuffer)) > 0)
				{
					byte[] arrData = new byte[nCount];
					Array.Copy(arrBuffer, arrData, nCount);
					HandleDataReceived(arrData);
				}
			}
			catch (IOException)
			{
				// The device was unplugged; the removal notice drops it.
			}
			catch (ObjectDisposedException)
			{
				// The device was closed.
			}
		}
	}
}
