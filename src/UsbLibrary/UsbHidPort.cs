/*
 * Finds, opens and drops the HID device with the given vendor and product ids. CheckDevicePresent
 * and the device-change messages that ParseMessages receives raise the arrival and removal events
 * on the calling thread; received reports are raised on the device's reader thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using HidSharp;

namespace UsbLibrary
{
	/// <summary>
	/// Port to the HID device with VendorId and ProductId
	/// </summary>
	public class UsbHidPort
	{
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEARRIVAL = 0x8000;
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
		private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
		private static readonly Guid HidInterfaceGuid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

		[StructLayout(LayoutKind.Sequential)]
		private struct DevBroadcastDeviceInterface
		{
			public int Size;
			public int DeviceType;
			public int Reserved;
			public Guid ClassGuid;
			public short Name;
		}

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DevBroadcastDeviceInterface oFilter, int nFlags);

		private SpecifiedDevice m_oSpecifiedDevice;

		/// <summary> Raised when CheckDevicePresent has opened the device </summary>
		public event EventHandler OnSpecifiedDeviceArrived;
		/// <summary> Raised when CheckDevicePresent has dropped the gone device </summary>
		public event EventHandler OnSpecifiedDeviceRemoved;
		/// <summary> Raised for a device arrival message, before the device check </summary>
		public event EventHandler OnDeviceArrived;
		/// <summary> Raised for a device removal message, before the device check </summary>
		public event EventHandler OnDeviceRemoved;
		/// <summary> Raised on the reader thread for each input report </summary>
		public event DataRecievedEventHandler OnDataRecieved;
		/// <summary> Raised after each output report written </summary>
		public event EventHandler OnDataSend;

		/// <summary>
		/// Vendor id of the device to open
		/// </summary>
		public int VendorId { get; set; }

		/// <summary>
		/// Product id of the device to open
		/// </summary>
		public int ProductId { get; set; }

		/// <summary>
		/// The opened device, null while none is open
		/// </summary>
		public SpecifiedDevice SpecifiedDevice
		{
			get { return m_oSpecifiedDevice; }
		}

		/// <summary>
		/// Open the device when it is there and not yet open, drop it when it has gone;
		/// throws HIDDeviceException when it cannot be opened
		/// </summary>
		public void CheckDevicePresent()
		{
			HidSharp.HidDevice oFound = DeviceList.Local.GetHidDevices(VendorId, ProductId).FirstOrDefault();
			if (oFound == null && m_oSpecifiedDevice != null)
			{
				m_oSpecifiedDevice.Close();
				m_oSpecifiedDevice = null;
				OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty);
			}
			else if (oFound != null && m_oSpecifiedDevice == null)
			{
				m_oSpecifiedDevice = new SpecifiedDevice(oFound, DataRecieved, DataSend);
				OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Register the window for HID device arrival and removal messages
		/// </summary>
		public void RegisterHandle(IntPtr hWnd)
		{
			DevBroadcastDeviceInterface oFilter = new DevBroadcastDeviceInterface();
			oFilter.Size = Marshal.SizeOf(oFilter);
			oFilter.DeviceType = DBT_DEVTYP_DEVICEINTERFACE;
			oFilter.ClassGuid = HidInterfaceGuid;
			if (RegisterDeviceNotification(hWnd, ref oFilter, DEVICE_NOTIFY_WINDOW_HANDLE) == IntPtr.Zero)
			{
				throw HIDDeviceException.GenerateWithWinError("Failed to register device notification");
			}
		}

		/// <summary>
		/// Handle a window message: a device arrival or removal raises OnDeviceArrived or
		/// OnDeviceRemoved and checks the device; other messages change nothing
		/// </summary>
		public void ParseMessages(int msg, IntPtr wParam)
		{
			if (msg != WM_DEVICECHANGE)
			{
				return;
			}
			long nEvent = wParam.ToInt64();
			if (nEvent == DBT_DEVICEARRIVAL)
			{
				OnDeviceArrived?.Invoke(this, EventArgs.Empty);
			}
			else if (nEvent == DBT_DEVICEREMOVECOMPLETE)
			{
				OnDeviceRemoved?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				return;
			}
			try
			{
				CheckDevicePresent();
			}
			catch (HIDDeviceException)
			{
				// A device that cannot be opened yet is left to the next notice or the caller's check.
			}
		}

		private void DataRecieved(object sender, DataRecievedEventArgs args)
		{
			OnDataRecieved?.Invoke(this, args);
		}

		private void DataSend(object sender, EventArgs e)
		{
			OnDataSend?.Invoke(this, e);
		}
	}
}
