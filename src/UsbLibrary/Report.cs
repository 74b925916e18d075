using System;

namespace UsbLibrary
{
	/// <summary> Base class for all reports </summary>
	public abstract class Report
	{
        private byte[] m_arrBuffer;
        private int m_nLength;

        public Report(HIDDevice oDev)
        {
        }

        protected void SetBuffer(byte[] arrBytes)
        {
            m_arrBuffer = arrBytes;
            m_nLength = m_arrBuffer.Length;
        }

        public byte[] Buffer
        {
            get { return m_arrBuffer; }
            set { m_arrBuffer = value;}
        }
        public int BufferLength
        {
            get { return m_nLength; }
        }
	}

    /// <summary> Base class for all output reports </summary>
    public abstract class OutputReport : Report
    {
        public OutputReport(HIDDevice oDev) : base(oDev)
        {
            // Size buffer
            SetBuffer(new byte[oDev.OutputReportLength]);
        }
    }

    /// <summary> Output report that allows programmatic modification of output buffer </summary>
    public class SpecifiedOutputReport : OutputReport
    {
        public SpecifiedOutputReport(HIDDevice oDev) : base(oDev)
        {

        }
        public bool SendData(byte[] data)
        {
            byte[] _buffer = this.Buffer; // First byte of buffer is unused,
            // According to HID Spec it should contain ReportID which is not used here
            for (int ctr = 1; ctr < _buffer.Length; ctr++)
            {
                _buffer[ctr] = data[ctr];
            }

            return true;
        }
    }
}
