/*
 * Holds HID input reports: SetData stores the raw bytes through the base buffer and then runs
 * ProcessData, which SpecifiedInputReport uses to expose them unchanged as Data.
 */
using System;

namespace UsbLibrary
{
    public abstract class InputReport : Report
    {
        public abstract void ProcessData();

        public InputReport(HIDDevice oDev) : base(oDev)
        {
        
        }

        public void SetData(Byte[] arrData)
        {
            this.SetBuffer(arrData);
            this.ProcessData();
        }
    }

    public class SpecifiedInputReport : InputReport
    {
        byte[] arrData;
        public SpecifiedInputReport(HIDDevice oDev) : base(oDev)
        {

        }

        public override void ProcessData()
        {
            // Data stays null until ProcessData has run, which SetData triggers.
            arrData = Buffer;
        }

        public byte[] Data
        {
            get
            {
                return arrData;
            }
        }
    }
}
