/*
 * Converts an Intel HEX firmware image into a flat 64 KB binary image. The raw bytes passed to the
 * constructor are decoded as ASCII text in loadBinBuff, and ConvertToBin copies each data record
 * into BinBuffer at its 16-bit address. Unwritten bytes stay 0xFF, and max_add records the end of
 * the highest data written.
 */
using System;
using System.Text;

namespace ChargeMaster
{
    /// <summary>
    /// Firmware file
    /// </summary>
    public class FrimwareFile
    {
        /// <summary>
        /// Content of firmware
        /// </summary>
        public string content
        {
            get;
            set;
        }
        /// <summary>
        /// ID of firmware
        /// </summary>
        public int id
        {
            get;
            set;
        }
        /// <summary>
        /// Current version of firmware
        /// </summary>
        public int version
        {
            get;
            set;
        }
        /// <summary>
        /// Covers the whole 16-bit address space a record address can name.
        /// </summary>
        private byte[] BinBuffer = new byte[0x10000];

        private byte[] buff;
        /// <summary>
        /// contstructor
        /// </summary>
        public FrimwareFile(byte[] buff, int id)
        {
            this.buff = buff;
            this.id = id;
        }

        /// <summary>
        /// Parses the image again on each call and returns the same buffer instance.
        /// </summary>
        public byte[] loadBinBuff()
        {
            HexRead = Encoding.ASCII.GetString(buff);
            ConvertToBin();

            return BinBuffer;
        }

        /// <summary>
        /// Set to one past the highest data address written, e.g. a 4-byte record at 0x0100 gives
        /// 0x0104; it stays 0 when there are no data records.
        /// </summary>
        public int max_add = 0;        
        private void ConvertToBin()
        {
            int index = 0;
            int len = 0;
            int address = 0;
            String s = null;

            max_add = 0;
            for (int i = 0; i < 0x10000; i++)
                BinBuffer[i] = 0xFF;

            // Text not starting with ':' leaves an all-0xFF image.
            if (HexRead[index] != ':') 
                return;

            while (index < HexRead.Length)
            {
                if (HexRead[index] == ':')//开始行
                {
                    index++;
                    s = HexRead.Substring(index, 2);
                    len = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    index += 2;
                    s = HexRead.Substring(index, 4);
                    address = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    index += 4;
                    s = HexRead.Substring(index, 2);
                    index += 2;

                    // Only record type 00 (data) is copied; other record types are passed over.
                    if (int.Parse(s, System.Globalization.NumberStyles.HexNumber) == 0)//数据行
                    {
                        for (int i = 0; i < len; i++)
                        {
                            s = HexRead.Substring(index, 2);
                            index += 2;

                            BinBuffer[address++] = (byte)(int.Parse(s, System.Globalization.NumberStyles.HexNumber));
                        }
                        // Moves past the record's checksum byte.
                        s = HexRead.Substring(index, 2);
                        index += 2;
                        if (max_add <= address)
                            max_add = address;
                    }
                }

                // Steps past one character after each record or stray character, so the scan moves
                // forward until it reaches the next ':'.
                index++;
            }
        }
        //此文本记录了十六进制文件中的每一行信息，在此文本中前九位信息是表示此每行的长度及信息状态。
        /// <summary>
        /// content of hex file
        /// </summary>
        private string HexRead;

        private char[] hexchar = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        /// <summary>
        /// Formats a byte as two uppercase hex digits, e.g. 171 gives 'A' (171 / 16 = 10) and 'B'
        /// (171 % 16 = 11).
        /// </summary>
        private string ConvertToHex (byte data)
        {
            char str1, str2;
            string getstring = null;
            str1 = hexchar[data / 16];//取高4位
            str2 = hexchar[data % 16];//取低4位
            getstring += str1;
            getstring += str2;

            return getstring;
        }
    }
}
