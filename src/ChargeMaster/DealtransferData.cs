/*
 * Builds and checks the USB frames exchanged with the charger. sendData fills a 65-byte frame with
 * a product byte, start byte 0x0f, a length byte, the command, a sub-byte, the command's payload,
 * a one-byte additive checksum and two 0xff end bytes, then passes it to MainWindow.SendUsbData.
 * getReplyData and getData read frames through MainWindow.getUsbData, and getData verifies them
 * with CreateCheckSum using the same layout before copying out the payload. A one-byte array
 * stands for no data or failure on the reading side.
 */
using System;
using UsbLibrary;


namespace ChargeMaster
{
    public class DealtransferData
    {
        public const byte DATA_END1 = 0xff;		//结构数据末尾
        public const byte DATA_END2 = 0xff;		//结构数据末尾

        public const byte CMD_PHONE_TO_MCU_START_CHARGER = 0x05;
        public const byte CMD_PHONE_TO_MCU_STOP_CHARGER = 0xfe;
        public const byte CMD_PHONE_TO_MCU_SYSTEM_SET_SAVE = 0x11;
        public const byte CMD_PHONE_TO_MCU_TAKE_DATA = 0x55;
        public const byte CMD_PHONE_TO_MCU_SYSTEM_FEED = 0x5A;
        public const byte CMD_PHONE_TO_MCU_STATUS_FEED = 0x5F;
        public const byte CMD_PHONE_TO_MCU_EN_BUZZ = 0x80;

        public const byte product_ID = 0x00;
        public const byte CHAGE_MOVDATA_ST = 0x04;
        public const byte CHAGE_MOVCMD_ST = 0x02;
        public const byte CHAGE_MOVSYS_ST = 0x05;
        public const byte UART_DATA_START = 0x0f;
        public const byte SEND_DATA_ST = 0x04;
        public const byte CMD_USB_UPDATE = 0x88;
        public const byte CMD_PHONE_TO_MCU_MACHINE_ID = 0x57;

        /// <summary>
        /// Start-charger and set-save read fields of data, so this null overload suits only the
        /// commands that carry no payload.
        /// </summary>
        static public bool sendData(byte CMD) { return sendData(CMD, null); }

        static public bool sendData(byte CMD, ChargeData data)
        {

            // Sized to match the 65-byte output report length checked below; unused trailing bytes
            // stay zero.
            byte[] buf = new byte[65];
            // Kept as a byte, so the running sum wraps modulo 256; it covers every byte from index
            // 3 up to the last payload byte.
            byte totle_size=0;
            // Counts the bytes from the command at index 3 through the checksum; with no payload
            // that is command, sub-byte and checksum, so 3.
            int buf_size=3;
            int start = 0;
            // Nothing is sent and false is returned when USB is not connected or the output report
            // length is not 65.
            if(MainWindow.usbStatus == false){
                return false;
            }
            if (HIDDevice.OutputLength != 65)
                return false;

            ///////公共数据部分
            buf[0] = product_ID;			//这是写死的，和USB识别码一致，不动就行
            buf[1] = UART_DATA_START;			//这是写死的，起始数据
            buf[3] = CMD;
            buf[4] = 0;
            totle_size += buf[3];
            totle_size += buf[4];
            start = 5;
            ///////////////////


            switch (CMD)
            {
                // Payload fills indexes 5 to 23; 16-bit values go high byte first, so CCurrent
                // 1500 becomes 5 and 220. Convert.ToByte throws OverflowException for any value
                // above 255, so each high part must stay below 256.
                case CMD_PHONE_TO_MCU_START_CHARGER:
                    buf[start] = Convert.ToByte(data.BattType);				//充电方式
                    buf[start + 1] = Convert.ToByte(data.Cell);				//串数
                    // Picks the PWM field by enum order: types below NiMH use LiPwmMode, NiMH up
                    // to but not including PB use NiPwmMode, PB and above use PbPwmMode.
                    if (data.BattType < DealData.Battery_Type.NiMH)
                        buf[start + 2] = Convert.ToByte(data.LiPwmMode);			//PWM模式
                    else if (data.BattType < DealData.Battery_Type.PB)
                        buf[start + 2] = Convert.ToByte(data.NiPwmMode);			//PWM模式
                    else
                        buf[start + 2] = Convert.ToByte(data.PbPwmMode);			//PWM模式
                    buf[start + 3] = Convert.ToByte(data.CCurrent / 256);			//充电电流
                    buf[start + 4] = Convert.ToByte(data.CCurrent % 256);
                    buf[start + 5] = Convert.ToByte(data.DCurrent / 256);			//放电电流
                    buf[start + 6] = Convert.ToByte(data.DCurrent % 256);

                    buf[start + 7] = Convert.ToByte(data.CellVoltage / 256);		//充电末端电压
                    buf[start + 8] = Convert.ToByte(data.CellVoltage % 256);
                    buf[start + 9] = Convert.ToByte(data.EndVoltage / 256);		//放电末端电压
                    buf[start + 10] = Convert.ToByte(data.EndVoltage % 256);

                    // Only nickel types with a PWM mode past Fast fill these two bytes; any other
                    // mode in that range leaves them at the zero the fresh array holds.
                    if ((data.NiPwmMode > DealData.NiCharge_PWM_Mode.Fast) && (data.BattType >= DealData.Battery_Type.NiMH) && (data.BattType < DealData.Battery_Type.PB))
                    {
                        if (data.NiPwmMode == DealData.NiCharge_PWM_Mode.Auto)
                        {
                            buf[start + 11] = Convert.ToByte(data.R_PeakCount);			//循环次数
                            buf[start + 12] = 0;
                        }
                        else if (data.NiPwmMode == DealData.NiCharge_PWM_Mode.Cycle)
                        {
                            buf[start + 11] = Convert.ToByte(data.CycleType);			//循环类型
                            buf[start + 12] = Convert.ToByte(data.Cyc_count);			//循环次数
                        }
                    }
                    else
                    {
                        buf[start + 11] = 0;
                        buf[start + 12] = 0;
                    }

                    buf[start + 13] = Convert.ToByte(data.Trickle / 256);				//涓流值
                    buf[start + 14] = Convert.ToByte(data.Trickle % 256);

                    // These four bytes are always sent as zero.
                    buf[start + 15] = 0;
                    buf[start + 16] = 0;
                    buf[start + 17] = 0;
                    buf[start + 18] = 0;


                    // Adds all 19 payload bytes to the checksum that already holds the command and
                    // sub-byte.
                    for (int i = start; i < (start + 19); i++)
                        totle_size += buf[i];

                    // Length becomes 22 and start 24, so the checksum lands at index 24 and the
                    // end bytes at 25 and 26.
                    buf_size += 19;
                    start += 19;

                    break;

                // Sends header, command, zero and checksum only, e.g. 00 0F 03 FE 00 FE FF FF.
                case CMD_PHONE_TO_MCU_STOP_CHARGER:		//停止充电			//0xfe
                    break;

                case CMD_PHONE_TO_MCU_SYSTEM_SET_SAVE:		//设置保存		//0x11
                    // The sum restarts because index 4 now carries cmd1 instead of zero and an
                    // extra zero byte is added at index 5.
                    totle_size = 0;
                    buf[3] = CMD;
                    buf[4] = data.cmd1;
                    buf[5] = 0;

                    totle_size += buf[3];
                    totle_size += buf[4];
                    totle_size += buf[5];
                    start = 6;
                    // Each case appends its bytes and adds them to the checksum; cases 4 and 0x15
                    // and any other cmd1 append nothing.
                    switch (data.cmd1)
                    {
                        case 0:					//保存时间
                            buf[start++] = Convert.ToByte(data.CycleTime);		//循环时间
                            totle_size += buf[start - 1];
                            break;
                        case 1:					//保存时间保护
                            buf[start++] = Convert.ToByte(data.TimeLimitEnable);	//使能
                            totle_size += buf[start - 1];
                            buf[start++] = Convert.ToByte(data.TimeLimit / 256);	//时间值
                            totle_size += buf[start - 1];
                            buf[start++] = Convert.ToByte(data.TimeLimit % 256);
                            totle_size += buf[start - 1];
                            break;
                        case 2:					//保存容量限制
                            buf[start++] = Convert.ToByte(data.CapLimitEnable);	//使能
                            totle_size += buf[start - 1];
                            buf[start++] = Convert.ToByte(data.CapLimit / 256);		//容量值
                            totle_size += buf[start - 1];
                            buf[start++] = Convert.ToByte(data.CapLimit % 256);
                            totle_size += buf[start - 1];
                            break;

                        case 3:					//保存蜂鸣
                            buf[start++] = Convert.ToByte(data.KeyBuzz);			//按键蜂鸣
                            totle_size += buf[start - 1];
                            buf[start++] = Convert.ToByte(data.SysBuzz);			//系统蜂鸣
                            totle_size += buf[start - 1];
                            break;

                        case 5:					//保存温度
                            buf[start++] = Convert.ToByte(data.TempLimit);
                            totle_size += buf[start - 1];
                            break;

                        case 4:					//保存主机ID


                            break;

                        case 0x15:					//设备自编号


                            break;
                    }
                    // With cmd1 1 three bytes leave start at 9, so the length is 3 + 9 - 5 = 7 and
                    // the checksum sits at index 9, which is length + 2.
                    buf_size = buf_size + start - 5;
                    break;

                // These commands carry no payload and produce the same frame shape as stop.
                case CMD_PHONE_TO_MCU_TAKE_DATA:			//0x55
                case CMD_PHONE_TO_MCU_SYSTEM_FEED:			//0x5a
                case CMD_PHONE_TO_MCU_STATUS_FEED:			//0x5F
                case CMD_USB_UPDATE:						//升级
                        break;
                default:
                    break;


            }

            // The checksum always follows the last payload byte at index length + 2, which
            // getData's CreateCheckSum call relies on.
            buf[2] = Convert.ToByte(buf_size);
            buf[start++] = totle_size;
            buf[start++] = DATA_END1;
            buf[start] = DATA_END2;


            return MainWindow.SendUsbData(buf);
        }


        /// <summary>
        /// True only for an acknowledgment frame holding 0xf0 at index 1 followed by two 0xff end
        /// bytes; a one-byte buffer means nothing was read.
        /// </summary>
        static public bool getReplyData()
        {

            byte[] buf = MainWindow.getUsbData();
            if (buf.Length==1)
                return false;
          
            if ((buf[1] == 0xf0) && (buf[2] == DATA_END1) && (buf[3] == DATA_END2))
            {
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Returns the payload of the received frame for the given command, or a one-byte array
        /// when the frame is too short, its length byte puts the checksum past the buffer, the
        /// checksum fails or the command has no reply.
        /// </summary>
        static public byte[] getData(byte CMD)
        {
            byte[] buf = MainWindow.getUsbData();
            if (buf.Length < 7)
			{
				return new byte[1];
			}
		
			if (buf[2] + 2 >= buf.Length)
			{
				return new byte[1];
			}

            // With length byte n this sums indexes 3 to n+1 and compares the result with index
            // n+2, matching the layout sendData writes.
            if (CreateCheckSum(buf[2], buf, 3) == true)
            {
                    switch (CMD)
                    {
                        // Copies n-4 bytes from index 6, so n = 10 yields six bytes from indexes 6
                        // to 11, ending just before the checksum.
                        case CMD_PHONE_TO_MCU_MACHINE_ID:
                            byte[] buf2 = new byte[buf[2] - 4];
                            for (byte i = 0; i < buf2.Length; i++)
                            {
                                buf2[i] = buf[i + 6];
                            }
                            return buf2;

                        case CMD_PHONE_TO_MCU_TAKE_DATA:			//取数据
                        case CMD_PHONE_TO_MCU_SYSTEM_FEED:			//系统心跳
                        case CMD_PHONE_TO_MCU_STATUS_FEED:			//工作状态
                            // Copies n-3 bytes from index 5, so n = 10 yields seven bytes from
                            // indexes 5 to 11.
                            byte[] buf3 = new byte[buf[2] - 3];
                            for (byte i = 0; i < buf3.Length; i++)
                            {
                                buf3[i] = buf[i + 5];
                            }
                            return buf3;
                        case CMD_PHONE_TO_MCU_STOP_CHARGER:
                            // Returns a fixed two-byte zero array; no reply bytes are copied.
                            byte[] buf4 = new byte[2];//停止充电

                            return buf4;
                        default:	//没有相应的命令与响应
                            break;

                    }
            }



            return  new byte[1];
        }

        /// <summary>
        /// Sums p[st] through p[i] and compares the result with p[i+1]; e.g. i = 5 and st = 3 sums
        /// indexes 3 to 5 against index 6. Any i of 2 or less gives false.
        /// </summary>
        static public bool CheckSum(byte i, byte[] p, byte st)
        {
            byte sum = 0;
            byte j = 0;
            bool isok = false;

            if (i > 2)
            {
                for (j = st; j < (i + 1); j++)
					sum += p[j];

				if (sum == p[j])
                    isok = true;

            }

            return isok;

        }

        /// <summary>
        /// Sums p[st] through p[i+1] and compares the result with p[i+2]; for the stop frame, i = 3
        /// and st = 3 sum FE and 00 against buf[5] = FE, giving true. Any i of 2 or less gives
        /// false.
        /// </summary>
        static public bool CreateCheckSum(byte i, byte[] p, byte st)
        {
		    byte sum = 0;
		    byte j = 0;
		    bool isok = false;
            if (i > 2)
            {
                for (j = st; j < (i+2); j++)
                    sum += p[j];

                if (sum == p[j])
                    isok = true;
            }
   
		    return isok;

        }
    }
}
