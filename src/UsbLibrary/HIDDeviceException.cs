/*
 * Exception raised by the HID layer, built directly or through two factories that prefix the text
 * with "Msg:"; the Win32 variant also appends the calling thread's last Win32 error, so it must
 * run right after the failing native call.
 */
using System;

namespace UsbLibrary
{
	/// <summary>
	/// HIDDeviceException is thrown when HID device specific exceptions happen
	/// </summary>
	public class HIDDeviceException : ApplicationException
	{
		/// <summary>
		/// Construct the HIDDeviceException with user error message
		/// </summary>
		public HIDDeviceException(string strMessage)
			: base(strMessage)
		{
		}

		/// <summary>
		/// Construct the HIDDeviceException with user error message and Win32 last error code
		/// </summary>
		public static HIDDeviceException GenerateWithWinError(string strMessage)
		{
			// Error code 5 gives "Msg:text WinEr:00000005".
			return new HIDDeviceException(String.Format("Msg:{0} WinEr:{1:X8}", strMessage, System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
		}

		/// <summary>
		/// Construct the HIDDeviceException with user error message
		/// </summary>
		public static HIDDeviceException GenerateError(string strMessage)
		{
			return new HIDDeviceException(String.Format("Msg:{0}", strMessage));
		}

	}
}
