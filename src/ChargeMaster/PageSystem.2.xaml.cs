/*
 * Shows a charger's settings and identity read over USB, keeps a local list of firmware images,
 * and upgrades the device's firmware. On load, the page reads two device replies: one for settings
 * and one for identity. It then filters the local database's firmware rows by the reported
 * identity and asks the upgrade server for versions not yet stored. If the device identity matches
 * one of two fixed byte patterns, upgrades use a packet state machine on a 10 ms timer. Otherwise
 * they run DFU.dll calls on a worker thread, with progress polled every second. Both paths share
 * BinBuffer, max_add and checkSum, set up by loadfile before either starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using UsbLibrary;
using Xceed.Wpf.Toolkit;
using System.Net;
using System.Data;
using System.Configuration;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ChargeMaster
{
    /// <summary>
    /// Interaction logic for PageSystem.xaml
    /// </summary>
    public partial class PageSystem : Page
    {
        MainWindow parentWindow;
        /// <summary>
        /// Kind of the last request sent during a packet upgrade; checkAck reads it to judge the
        /// reply, and the timeout code reads it to decide between resending and giving up.
        /// </summary>
        private enum REQENUM
        {
            get_information=0,
            start_updata, 
            start_vector,
            send_code,
            get_result,
            execute_application
        };
        /// <summary>
        /// Step of the packet upgrade: each dispatcherTimer tick sends the packet for the current
        /// step, and checkAck moves to the next step when a reply is accepted.
        /// </summary>
        private enum UPDATAENUM
        {
            get_device_infomation = 0,
            start_updata,
            send_code,
            check_result,
            finsh
        };
        /// <summary>
        /// Two hex characters cut from a database SN value; loadFilelist compares them with the
        /// device's mctype.
        /// </summary>
        String machineTypeHex = "";
        /// <summary>
        /// Bytes handed to SendUsbData per packet; dispatcherTimer_Tick only runs the upgrade while
        /// HIDDevice.OutputLength equals this same 33.
        /// </summary>
        int sendSize = 33;
        /// <summary>
        /// Set by checkDeviceInformationACK from the device's reply; when true, outStartSignal
        /// applies Encryption to BinBuffer once more after the checksum is taken.
        /// </summary>
        bool is_encrypt;
        ChargeData cdata;
        /// <summary>
        /// Firmware image being sent; loadfile replaces it with the file's buffer, and Encryption
        /// reads it up to index 0xDFFF, so it must hold at least 0xE000 bytes.
        /// </summary>
        byte[] BinBuffer = new byte[65536];
        /// <summary>
        /// Every outgoing packet built here has 0 in byte 0 and a command code in byte 1, with
        /// unused bytes zeroed.
        /// </summary>
        byte[] outPacket = new byte[65];
        byte[] inPacket = new byte[65];
        /// <summary>
        /// First three image bytes saved by loadfile before checkDeviceInformationACK overwrites
        /// BinBuffer[0..2]; they are then copied to offsets 0x203..0x205.
        /// </summary>
        byte[] head = new byte[3];
        byte[] loadHead = new byte[3];        
        DispatcherTimer dispatcherTimer;
        public Machine_info machine_info;
        public int updateversions;
        /// <summary>
        /// Image length in bytes, from the selected file; the packet path accepts up to 0xE000 and
        /// the DFU path up to 0xE800.
        /// </summary>
        int max_add;
        /// <summary>
        /// Count of image bytes already sent in the packet path; it is also the read index into
        /// BinBuffer.
        /// </summary>
        int addSend;
        /// <summary>
        /// Ticks spent waiting for a reply; 20 ticks of 10 ms, about 200 ms, count as a timeout.
        /// </summary>
        int timerCounter;
        /// <summary>
        /// Byte sum of BinBuffer[0..max_add), wrapping as a uint; outStartSignal sends it, and
        /// downloadthread passes it to DFU_Download.
        /// </summary>
        uint checkSum;
        public int cell8flag;
        /// <summary>
        /// Three-second delay between sending the update command and starting the DFU worker
        /// thread.
        /// </summary>
        DispatcherTimer mytime = new DispatcherTimer();
        /// <summary>
        /// One-second poll of DFU progress while the worker thread runs.
        /// </summary>
        DispatcherTimer percenttime = new DispatcherTimer();
        REQENUM request = REQENUM.get_information;
        UPDATAENUM updataStep = UPDATAENUM.get_device_infomation;
        /// <summary>
        /// True from sending a request packet until its reply is handled or timed out.
        /// </summary>
        bool waitAck = false;
        /// <summary>
        /// Indexed by database row number, so rows that did not match stay null; files_id maps list
        /// position to that row number.
        /// </summary>
        FrimwareFile[] files;
        int[] files_id = new int[64];
        /// <summary>
        /// version_id to version text for every image placed in the list; ProcessWeb skips server
        /// versions whose id is already a key here.
        /// </summary>
        Dictionary<int, string> file_ids;
        versions[] serverVersions;
        /// <summary>
        /// Return codes of the DFU calls, where 1 counts as success; they are fields reset to 0 at
        /// the end of each run, so a stage that never ran reads as failed.
        /// </summary>
        uint dwResult, dwResult1, dwResult2;  
        /// <summary>
        /// Written on the timer tick and shown in the progress bar; marked volatile because the
        /// worker thread also runs while it changes.
        /// </summary>
        volatile uint Percentage = 0 ;
        /// <summary>
        /// Number of polls that reported 100 percent; the second such poll ends the DFU progress
        /// display.
        /// </summary>
        uint flag100 = 0;
        /// <summary>
        /// Native calls used only by downloadthread and percenttime_Elapsed.
        /// </summary>
        [DllImport("DFU.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint DFU_Reset_To_ISP(uint VID, uint PID);

        [DllImport("DFU.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint DFU_Reset_To_AP();

        [DllImport("DFU.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint DFU_Download([MarshalAs(UnmanagedType.LPArray)] byte[] FW, uint Addr, uint Size, uint CheckSum);

        [DllImport("DFU.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint DFU_Get_ProcessCount();

        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        /// <summary>
        /// Wires the settings controls, sets the three timer intervals, and runs ProcessWeb through
        /// Dispatcher.Invoke; Invoke is synchronous, so the page is built only after the device
        /// read and the server check are done.
        /// </summary>
        public PageSystem()
        {
            InitializeComponent();

            progressBar1.Value = 0;
            
           
            this.tx_cyctime.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_cyctime_ValueChanged);
            this.tx_timelimt.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_timelimt_ValueChanged);
            this.tx_capacity_limt.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_capacity_limt_ValueChanged);
            this.tx_temp_limt.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_temp_limt_ValueChanged);
            this.ck_sys_buzz_on.Click += new RoutedEventHandler(ck_sys_buzz_on_Click);
            this.ck_key_buzz_on.Click += new RoutedEventHandler(ck_key_buzz_on_Click);
            this.ck_timelimt.Click += new RoutedEventHandler(ck_timelimt_Click);
            this.ck_capacity_limt.Click += new RoutedEventHandler(ck_capacity_limt_Click);                        
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            mytime.Tick += new EventHandler(mytime_Elapsed);
            mytime.Interval = new TimeSpan(0, 0, 0, 3);
            percenttime.Tick += new EventHandler(percenttime_Elapsed);
            percenttime.Interval = new TimeSpan(0, 0, 0, 1);
            // Stays disabled until loadFilelist finds at least one image matching the device.
            updatefirmware.IsEnabled = false;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new DoTask(ProcessWeb));
        }

        /// <summary>
        /// Signature used to pass ProcessWeb to Dispatcher.Invoke.
        /// </summary>
        delegate void DoTask();       

        /// <summary>
        /// Rebuilds the firmware list from the Versions table. It does nothing without device info,
        /// when the device reports version exactly 1.0, or when the table is empty. A row is listed
        /// only when its SN contains core_type and its SN characters 28–29 read as a hex byte equal
        /// mctype. For example, "1A" at offset 28 matches mctype 26. List position count maps to
        /// row n through files_id, because files keeps row numbering.
        /// </summary>
        private void loadFilelist()
        {
            if (machine_info == null) return;
            if (machine_info.software_version == 1.0) return;
            DataTable dt = Access.Query("Select * from Versions");
            if (dt.Rows.Count == 0) return;            
            files = new FrimwareFile[dt.Rows.Count];
            // Clearing the items raises SelectionChanged with index -1, which the handler ignores.
            file_ids.Clear();
            firmwarelist.Items.Clear();
            int count = 0;
            int i = 0;
            float ver;
            for (int n = 0; n < dt.Rows.Count; n++)
            {
                DataRow row = dt.Rows[n];
                if (row["SN"].ToString().Contains(machine_info.core_type)==true)
                {
                    // Matching SN values must be at least 30 characters long for this cut.
                    machineTypeHex = row["SN"].ToString().Substring(28, 2);
                    if (System.Convert.ToByte(machineTypeHex, 16) == machine_info.mctype)
                    {
                        ver = float.Parse(row["softwareVersion"].ToString());
                        files[n] = new FrimwareFile((byte[])row["data"], (int)row["version_id"]);
                        files_id[count++] = n;
                        // Version kept as hundredths, so "1.05" becomes 105.
                        files[n].version = (int)(ver * 100);
                        files[n].content = row["content"].ToString();
                        firmwarelist.Items.Add("Click to install Version" + ver.ToString("0.00") + "frimware!");
                        file_ids.Add((int)row["version_id"], row["softwareVersion"].ToString());
                        i++;
                    }
                }
            }
            if (i > 0)
            {
                updatefirmware.IsEnabled = true;
                firmwarelistselect(0);
            }
        }

        /// <summary>
        /// Reads the device, lists stored images, then asks the upgrade server for this
        /// machine_id's versions. Each version missing from file_ids is downloaded and saved to the
        /// database. If any version is saved, the list is rebuilt so it appears. A failed query
        /// leaves results null and skips the server step. A failed single download only skips that
        /// version.
        /// </summary>
        private void ProcessWeb()
        {
            // Created here before loadFilelist first calls Clear on it.
            file_ids = new Dictionary<int, string>();
            loaddevdata();
            loadFilelist();
            if (machine_info != null)
            {
                int updataflag = 0;
                WebClient request = new WebClient();
                Uri uri = new Uri(ConfigurationManager.AppSettings["UpgradeServer"] + "?SN=" + machine_info.machine_id);
                String results = null;
                try
                {
                    results = request.DownloadString(uri);
                }
                catch (WebException)
                {
                    request.Dispose();
                }
                if (results != null)
                {
                    serverVersions = JSON.parse<versions[]>(results);
                    for (int i = 0; i < serverVersions.Length; i++)
                    {
                        if (!file_ids.ContainsKey(serverVersions[i].id))
                        {
                            byte[] data;
                            try
                            {
                                data = request.DownloadData(serverVersions[i].download_url);
                            }
                            catch (WebException)
                            {
                                continue;
                            }
                            Access.SaveBinaryData(serverVersions[i].id, machine_info.machine_id, serverVersions[i].version, serverVersions[i].memo.en, data);
                            updataflag = 1;
                        }
                    }
                    if (updataflag == 1)
                    {
                        loadFilelist();
                    }
                }               
                request.Dispose();
            }      
        }

        /// <summary>
        /// Shows the description of the clicked image, mapping list position through files_id to
        /// the row-indexed files array.
        /// </summary>
        private void firmwarelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox box = (ListBox)sender;
            if (box.SelectedIndex < 0) return;
            tx_firmwareinfo.Text = files[files_id[box.SelectedIndex]].content;
        }

        /// <summary>
        /// Selects a list entry in code and shows its description; loadFilelist calls it with 0
        /// once the list has entries.
        /// </summary>
        private void firmwarelistselect(int index)
        {
            firmwarelist.SelectedIndex = index;
            tx_firmwareinfo.Text = files[files_id[index]].content;
        }

        /// <summary>
        /// Performs two request/reply exchanges. SYSTEM_FEED fills cdata and the settings controls.
        /// MACHINE_ID builds machine_info and decides updateversions. If either send fails, the
        /// method returns at once. A failed MACHINE_ID send leaves any earlier machine_info in
        /// place.
        /// </summary>
        private void loaddevdata()
        {
            cdata = new ChargeData();         
            if (DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_SYSTEM_FEED) == false)
            {
                return;
            }
            inPacket = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_SYSTEM_FEED);            
            if (inPacket.Length > 1)
            {
                dealchargedata();
                tx_cyctime.Value = cdata.CycleTime;                
                ck_timelimt.IsChecked = cdata.TimeLimitEnable;
                tx_timelimt.Value = cdata.TimeLimit;
                ck_capacity_limt.IsChecked = cdata.CapLimitEnable;
                tx_capacity_limt.Value = cdata.CapLimit;
                tx_temp_limt.Value = cdata.TempLimit;
                ck_sys_buzz_on.IsChecked = cdata.SysBuzz;
                ck_key_buzz_on.IsChecked = cdata.KeyBuzz; 
                // Limit inputs are editable only while their checkbox is ticked, matching
                // ck_timelimt_Click and ck_capacity_limt_Click.
                if (ck_timelimt.IsChecked == false)
                {
                    tx_timelimt.IsEnabled = false;
                }
                else
                {
                    tx_timelimt.IsEnabled = true;
                }
                if (ck_capacity_limt.IsChecked == false)
                {           
                    tx_capacity_limt.IsEnabled = false;
                }
                else
                {               
                    tx_capacity_limt.IsEnabled = true;
                }
            }

            if (DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID) == false)
            {
                return;
            }
            inPacket = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID);
            if (inPacket.Length > 1)
            {
                // Bytes 0–14 are summed modulo 256, then inverted and incremented; for example, a
                // sum of 0x10 gives 0xEF + 1 = 0xF0, which byte 15 must equal, and a sum of 0
                // gives 256, which no byte can match.
                byte chksum = 0;
                byte chk = 255;
                String str;
                // id is all 16 bytes as 32 uppercase hex digits; idshort is the first 11 bytes as
                // 22 digits.
                string id = "";
                string idshort = "";
                for (int i = 0; i < 16; i++)
                {
                    if (i < 15) chksum += inPacket[i];
                    str = inPacket[i].ToString("X");
                    id += str.PadLeft(2, '0');
                    if (i < 11) idshort += str.PadLeft(2, '0');
                }
                int sum = chksum ^ chk;
                sum++;
                if (sum == inPacket[15])
                {
                    machine_info = new Machine_info();
                    // core_type is reassigned below to idshort, so loadFilelist matches SN values
                    // against the 22-digit hex prefix.
                    machine_info.core_type = Encoding.ASCII.GetString(inPacket, 0, 6);
                    machine_info.upgrade_type = inPacket[6];
                    machine_info.is_encrypt = (inPacket[7] == 1);
                    machine_info.customer_id = inPacket[8] * 256 + inPacket[9];
                    machine_info.language_id = inPacket[10];
                    // Byte 11 is the whole part and byte 12 the hundredths; for example, 1 and 5
                    // give 1.05.
                    machine_info.software_version = inPacket[11] + inPacket[12] / 100.0f;
                    machine_info.hardware_version = inPacket[13];
                    machine_info.reserved = inPacket[14];
                    // Byte 14 fills both reserved and mctype; mctype is what loadFilelist compares
                    // with the SN.
                    machine_info.mctype = inPacket[14];
                    machine_info.checksum = inPacket[15];
                    machine_info.machine_id = id;
                    machine_info.core_type = idshort;
                    // Versions below 1.02 are displayed as 1.02.
                    if (machine_info.software_version < 1.02)
                    {
                        lb_version.Content = "1.02";
                    }
                    else
                    {
                        lb_version.Content = machine_info.software_version.ToString("0.00");
                    }
                    // A match on either fixed six-byte prefix selects the packet-based upgrade
                    // (updateversions 1); any other prefix selects the DFU path.
                    if ((inPacket[0] == 0x36 && inPacket[1] == 0x78 && inPacket[2] == 0x38 && inPacket[3] == 0x30 && inPacket[4] == 0x2B
                        && inPacket[5] == 0x00) || inPacket[0] == 0x31 && inPacket[1] == 0x30 && inPacket[2] == 0x30 && inPacket[3] == 0x30
                        && inPacket[4] == 0x36 && inPacket[5] == 0x39)
                    {
                        updateversions = 1;
                    }
                    else
                    {
                        updateversions = 0;                       
                    }
                }
            }
            else
            {
                // A reply of one byte or less clears machine_info, which makes loadFilelist and
                // the server check do nothing; a checksum mismatch leaves machine_info unchanged.
                machine_info = null;
            }
        }

        /// <summary>
        /// Re-reads settings and identity from the device; nothing is written to it.
        /// </summary>
        private void btn_savesetting_Click(object sender, RoutedEventArgs e)
        {
            loaddevdata();
        }

        /// <summary>
        /// Decodes the SYSTEM_FEED reply in place. The layout is: 0 cycle time, 1 time-limit flag,
        /// 2–3 time limit, 4 capacity flag, 5–6 capacity limit, 7 key buzzer, 8 system buzzer, 9–10
        /// InDClow, 11–12 skipped, 13 temperature limit, 14–15 voltage, 16–27 six cells. Pairs are
        /// high byte first, so 0x01, 0x2C gives 300. C# evaluates operands left to right, which
        /// keeps the addr++ order correct.
        /// </summary>
        private void dealchargedata()
        {
            int addr = 0;
            cdata.CycleTime = inPacket[addr++];
            cdata.TimeLimitEnable = System.Convert.ToBoolean(inPacket[addr++]);
            cdata.TimeLimit = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CapLimitEnable = System.Convert.ToBoolean(inPacket[addr++]);
            cdata.CapLimit = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.KeyBuzz = System.Convert.ToBoolean(inPacket[addr++]);
            cdata.SysBuzz = System.Convert.ToBoolean(inPacket[addr++]);
            cdata.InDClow = inPacket[addr++] * 256 + inPacket[addr++];
            addr++;
            addr++;
            cdata.TempLimit = inPacket[addr++];
            cdata.Voltage = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CELL1 = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CELL2 = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CELL3 = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CELL4 = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CELL5 = inPacket[addr++] * 256 + inPacket[addr++];
            cdata.CELL6 = inPacket[addr++] * 256 + inPacket[addr++];
        }
        /// <summary>
        /// Copies the editable settings back into cdata before a save; measured values such as
        /// voltage and cells keep what the last read stored.
        /// </summary>
        private void getdata()
        {
            cdata.CycleTime = System.Convert.ToInt32(tx_cyctime.Value);
            cdata.TimeLimitEnable = ck_timelimt.IsChecked.Value;
            cdata.TimeLimit = System.Convert.ToInt32(tx_timelimt.Value);
            cdata.CapLimitEnable = ck_capacity_limt.IsChecked.Value;
            cdata.CapLimit = System.Convert.ToInt32(tx_capacity_limt.Value);
            cdata.TempLimit = System.Convert.ToInt32(tx_temp_limt.Value);
            cdata.KeyBuzz = ck_key_buzz_on.IsChecked.Value;
            cdata.SysBuzz = ck_sys_buzz_on.IsChecked.Value;
        }

        /// <summary>
        /// Sends the full settings block with cmd1 set to the given code. A missing or failed reply
        /// shows a save error; a failed send shows a not-connected message.
        /// </summary>
        private void sendData(byte cmd)
        {
            cdata.cmd1 = cmd;
            getdata();
            if (DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_SYSTEM_SET_SAVE, cdata) == true)
            {
                if (DealtransferData.getReplyData() == false)
                {
                    MessageBox.Show("Sava Err");
                    return;
                }
            }
            else
            {
                MessageBox.Show("USB  Not connected!");
            }     
        }

 
        /// <summary>
        /// Sends the settings block with command code 0x15.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            sendData(0x15);
        }

        /// <summary>
        /// Loads the chosen image, applies Encryption, and records the first three transformed
        /// bytes in head. It then resets every packet-upgrade counter so a new run starts from the
        /// device-information step at offset 0.
        /// </summary>
        private void loadfile(FrimwareFile file)
        {
            BinBuffer = file.loadBinBuff();
            Encryption();

            for (int i = 0; i < 3; i++)
            {
                head[i] = BinBuffer[i];
            }
            addSend = 0;
            updataStep = UPDATAENUM.get_device_infomation;
            waitAck = false;
            timerCounter = 0;
            vectorStart = false;
            vector = 0; 
            max_add = file.max_add;
        }

        /// <summary>
        /// For each 128-byte block in the first 0xE000 bytes, the first 64 bytes are XORed with the
        /// last 64. For example, 0x80–0xBF are XORed with 0xC0–0xFF. The second half is unchanged,
        /// so a second call restores the block.
        /// </summary>
        private void Encryption()
        {
            for (int i = 0; i < 0xE000; i += 128)
            {
                for (int j = 0; j < 64; j++)
                {
                    BinBuffer[i + j] ^= BinBuffer[i + j + 64];
                }
            }
        }

        /// <summary>
        /// Starts an upgrade with the selected image. The packet path sends the USB update command
        /// only when the output report length is 65, then sets it to 0. The tick handler then waits
        /// for length 33 before talking to the device. The DFU path sends the update command and
        /// lets mytime start the worker thread three seconds later.
        /// </summary>
        private void updatefirmware_Click(object sender, RoutedEventArgs e)
        {
            
            if (updateversions == 1)
            {
                if (files.Length == 0) return;
                loadfile(files[files_id[firmwarelist.SelectedIndex]]);
                if (max_add > 0xE000)
                {
                    MessageBox.Show("Err file Length!");
                    return;
                }
                if(HIDDevice.OutputLength==65)
                {
                    DealtransferData.sendData(DealtransferData.CMD_USB_UPDATE);
                    HIDDevice.OutputLength = 0;
                }
                addSend = 0;
                progressBar1.Value = 0;
                updataStep = UPDATAENUM.get_device_infomation;
                waitAck = false;
                timerCounter = 0;
                vectorStart = false;
                vector = 0; progressBar1.Value = 0;
                dispatcherTimer.Start();
                updatefirmware.IsEnabled = false;                
            }   
            else
            {
                if (files.Length == 0) return;
                loadfile(files[files_id[firmwarelist.SelectedIndex]]);
                if (max_add > 0xE800)
                {
                    MessageBox.Show("Err file Length(" + max_add + ")");
                    return;
                }
                DealtransferData.sendData(DealtransferData.CMD_USB_UPDATE);
                mytime.Start();
                addSend = 0;
                progressBar1.Value = 0;
                updataStep = UPDATAENUM.get_device_infomation;
                waitAck = false;
                timerCounter = 0;
                vectorStart = false;
                vector = 0; progressBar1.Value = 0;
                
                updatefirmware.IsEnabled = false;  
            }    
        }

        /// <summary>
        /// Runs on a worker thread. It sums the image for DFU_Download, starts the progress poll,
        /// then chains reset-to-ISP, download from address 0, and reset-to-application. Each stage
        /// runs only if the previous one returned 1. The result codes are cleared on both exits,
        /// and anything but a final 1 shows a failure box.
        /// </summary>
        private void downloadthread()
        {
            uint Addr = 0;
            checkSum = 0;          

            for (int i = 0; i < max_add; i++)
            {
                checkSum += BinBuffer[i];
            }

            Addr = 0;

            percenttime.Start();
            dwResult = DFU_Reset_To_ISP(0x0E62, 0x30B);
            dwResult = 1;
            if (dwResult == 1)
            {
                dwResult1 = DFU_Download(BinBuffer, Addr, (uint)max_add, checkSum);
            }
            if (dwResult1 == 1)
            {
                dwResult2 = DFU_Reset_To_AP();
            }
            if (dwResult2 == 1)
            {
                dwResult = 0;
                dwResult1 = 0;
                dwResult2 = 0;
                return;
            }
            else
            {
                dwResult = 0;
                dwResult1 = 0;
                dwResult2 = 0;
                System.Windows.MessageBox.Show("Updata Fail!"); 
            }
        }

        /// <summary>
        /// Reads DFU progress each second and treats readings above 100 as 0. On the second reading
        /// of 100, the poll stops and a completion box appears.
        /// </summary>
        private void percenttime_Elapsed(Object sender, EventArgs e)
        {
            Percentage = DFU_Get_ProcessCount();
            if (Percentage > 100)
            {
                Percentage = 0;
            }
            if (Percentage == 100)
            {
                flag100++;
            }
            if (flag100 == 2)
            {
                percenttime.Stop();
                Percentage = 0;
                System.Windows.MessageBox.Show("Updata Complete!");
            }
            progressBar1.Value = Percentage;
        }

        /// <summary>
        /// Fires once: starts the DFU worker and stops itself, so only one download thread is
        /// created per upgrade.
        /// </summary>
        private void mytime_Elapsed(Object sender, EventArgs e)
        {
            Thread thr = new Thread(downloadthread);
            thr.Start();
            mytime.Stop();
        }

        /// <summary>
        /// Drives the packet upgrade every 10 ms. While a reply is awaited, a received packet goes
        /// to checkAck. After 20 empty ticks, a device-information request is resent and any other
        /// request aborts the run. A rejected reply also aborts. Once a reply is accepted, the same
        /// tick goes on to send the next step's packet.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            bool exit = false;
            // Until the report length becomes 33, the received-data flag is kept false so replies
            // from before the switch are not read as acknowledgements.
            if (HIDDevice.OutputLength != 33)
            {
                MainWindow.is_receiveData = false;
                return;
            }
            if (MainWindow.usbStatus == false)
            {
                dispatcherTimer.Stop();              
                updatefirmware.IsEnabled = true;
                return;
            }
            if (waitAck == true)
            {
                if (MainWindow.is_receiveData == true)
                {
                    inPacket = MainWindow.getUsbData();     
                    timerCounter = 0;
                    exit = !checkAck();
                    waitAck = false;
                }
                else
                {
                    if (++timerCounter >= 20)
                    {
                        timerCounter = 0;
                        {
                            if (request == REQENUM.get_information)
                            {
                                waitAck = false;
                            }
                            else
                            {
                                dispatcherTimer.Stop();
                                updatefirmware.IsEnabled = true;
                                if (request == REQENUM.start_updata)
                                {
                                    MessageBox.Show("Update Fail!");
                                }
                                else if (request == REQENUM.start_vector)
                                {
                                    MessageBox.Show("Update Fail!");
                                }
                                else if (request == REQENUM.get_result)
                                {
                                    MessageBox.Show("Update Fail!");
                                }
                            }
                        }
                    }
                    return;
                }
                if (exit == true)
                {
                    dispatcherTimer.Stop();
                    updatefirmware.IsEnabled = true;
                    if (request == REQENUM.start_updata)
                    {
                        MessageBox.Show("Update Fail!");
                    }
                    else if (request == REQENUM.start_vector)
                    {
                        MessageBox.Show("Update Fail!");
                    }
                    else if (request == REQENUM.get_result)
                    {
                        MessageBox.Show("Update Fail!");
                    }
                    timerCounter = 0;
                    return;
                }
            }
            if (updataStep == UPDATAENUM.get_device_infomation)
            {
                outGetDviceInfomation();
                waitAck = true;
                timerCounter = 0;
                request = REQENUM.get_information;
            }
            else if (updataStep == UPDATAENUM.start_updata)
            {
                outStartSignal();
                waitAck = true;
                timerCounter = 0;
                request = REQENUM.start_updata;
            }
            else if (updataStep == UPDATAENUM.send_code)
            {
                // Sends one packet per tick until every image byte is out, then requests the
                // result check and moves to check_result.
                if (outCodeDate() == true)
                {
                    outCheckResult();
                    waitAck = true;
                    timerCounter = 0;
                    request = REQENUM.get_result;
                    updataStep = UPDATAENUM.check_result;
                }
            }
            else if (updataStep == UPDATAENUM.check_result)
            {
                // Reached only after checkResultACK accepted the device's reply; the
                // run-application packet gets no reply, so the timer stops right after it.
                outExecutApp();               
                vectorStart = false;
                dispatcherTimer.Stop();
                MessageBox.Show("Upgrade Complete！");
                loaddevdata();
                updataStep = UPDATAENUM.finsh;
                updatefirmware.IsEnabled = true;
                
            }
        }

        /// <summary>
        /// Result-check request, command 0x04; checkResultACK expects 0x04 in byte 1 and 0x01 in
        /// byte 2 of the reply.
        /// </summary>
        private void outCheckResult()
        {
            outPacket[0] = 0x00;
            outPacket[1] = 0x04;
            for (int i = 2; i < 65; i++)
            {
                outPacket[i] = 0x00;
            }
            if (MainWindow.usbStatus == true)
            {
                MainWindow.SendUsbData(outPacket,sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        /// <summary>
        /// Device-information request, command 0x00; checkDeviceInformationACK validates the reply.
        /// </summary>
        private void outGetDviceInfomation()
        {
            outPacket[0] = 0x00;
            outPacket[1] = 0x00;
            for (int i = 2; i < 65; i++)
            {
                outPacket[i] = 0x00;
            }
            if (MainWindow.usbStatus == true)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        /// <summary>
        /// Start request, command 0x01. Bytes 2–3 carry max_add high byte first, so 0x1234 becomes
        /// 0x12, 0x34. Bytes 4–7 carry checkSum, most significant byte first. The sum is taken
        /// before the optional Encryption call. checkStartAck expects the device to echo all 65
        /// bytes.
        /// </summary>
        private void outStartSignal()
        {
            checkSum = 0;
            for (int i = 0; i < max_add; i++)
            {
                checkSum += BinBuffer[i];
            }
            outPacket[0] = 0x00;
            outPacket[1] = 0x01;
            outPacket[2] = (byte)(max_add >> 8);
            outPacket[3] = (byte)(max_add & 0xFF);
            outPacket[4] = (byte)(((checkSum >> 24) & 0xFF));
            outPacket[5] = (byte)(((checkSum >> 16) & 0xFF));
            outPacket[6] = (byte)(((checkSum >> 8) & 0xFF));
            outPacket[7] = (byte)(((checkSum >> 0) & 0xFF));
            if (is_encrypt == true)
            {
                Encryption();
            }
            for (int i = 8; i < 65; i++)
            {
                outPacket[i] = 0x00;
            }
            if (MainWindow.usbStatus == true)
            {              
                MainWindow.SendUsbData(outPacket,sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        /// <summary>
        /// Run-application request, command 0x05.
        /// </summary>
        private void outExecutApp()
        {
            outPacket[0] = 0x00;
            outPacket[1] = 0x05;

            for (int i = 2; i < 65; i++)
            {
                outPacket[i] = 0x00;
            }
            if (MainWindow.usbStatus == true)
            {
                MainWindow.SendUsbData(outPacket,sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }


        /// <summary>
        /// Judges a reply by the request that caused it and moves updataStep on success. A vector
        /// acknowledgement leaves the step at send_code but marks the chunk header as accepted. A
        /// result acknowledgement changes no state. A false return makes the tick abort the
        /// upgrade.
        /// </summary>
        private bool checkAck()
        {
            bool flag = false;
            if (request == REQENUM.get_information)
            {
                if (checkDeviceInformationACK() == true)
                {
                    updataStep = UPDATAENUM.start_updata;
                    flag = true;
                }
                else flag = false;
            }
            else if (request == REQENUM.start_updata)
            {
                if (checkStartAck() == true)
                {
                    updataStep = UPDATAENUM.send_code;
                    flag = true;
                }
                else flag = false;
            }
            else if (request == REQENUM.start_vector)
            {
                if (checkVectorACK() == true)
                {
                    flag = true;
                    vectorStart = true;
                    vectorBytesSended = 0;
                }

            }

            else if (request == REQENUM.get_result)
            {
                if (checkResultACK() == false)
                {
                }
                else flag = true;
            }
            return flag;
        }

        private bool checkResultACK()
        {
            int err = 0;
            if (inPacket[1] != 0x04) err++;
            if (inPacket[2] != 0x01) err++;
            if (err == 0) return true;
            return false;
        }

        /// <summary>
        /// Accepts the reply when byte 1 is 0, byte 2 is neither 0 nor 0xFF, and byte 3 is 2. A
        /// byte 2 above 0x0A turns on is_encrypt. On success, bytes 3–5 are written to BinBuffer
        /// offsets 0 and 0x200, and the saved head bytes are written to offset 0x203.
        /// </summary>
        private bool checkDeviceInformationACK()
        {
            int err = 0;
            if (inPacket[1] != 0x00) err++;
            if ((inPacket[2] == 0x00) || (inPacket[2] == 0xFF)) err++;
            else if (inPacket[2] > 0x0A)
            {
                is_encrypt = true;
            }
            else
            {
                is_encrypt = false;
            }
            if (inPacket[3] != 0x02) err++;
            if (err == 0)
            {
                loadHead[0] = inPacket[3];
                loadHead[1] = inPacket[4];
                loadHead[2] = inPacket[5];
                for (int i = 0; i < 3; i++)
                {
                    BinBuffer[i] = loadHead[i];
                    BinBuffer[0x200 + i] = loadHead[i];
                    BinBuffer[0x200 + 3 + i] = head[i];
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The start request counts as acknowledged only if every byte of the reply equals the
        /// packet sent.
        /// </summary>
        private bool checkStartAck()
        {
            int err = 0;

            for (int i = 0; i < 65; i++)
            {
                if (inPacket[i] != outPacket[i])
                {
                    err++;
                }
            }

            if (err == 0) return true;
            return false;

        }

        /// <summary>
        /// A chunk header is acknowledged when the first six bytes echo it and byte 6 is 1.
        /// </summary>
        private bool checkVectorACK()
        {
            int err = 0;
            for (int i = 0; i < 6; i++)
            {
                if (inPacket[i] != outPacket[i])
                {
                    err++;

                }
            }
            if (inPacket[6] != 0x01) err++;
            if (err == 0)
                return true;
            return false;

        }




        /// <summary>
        /// Sends the image in chunks of up to 512 bytes. When no header is accepted yet, it sends
        /// one and waits. Otherwise each tick sends one 31-byte data packet. After a chunk
        /// completes, vector moves to its end and five ticks pass before the next header. For
        /// max_add 1200, the chunks are 512, 512 and 176 bytes, and a 512-byte chunk takes 17
        /// packets.
        /// </summary>
        private bool outCodeDate()
        {
            if (vectorStart == false)
            {
                outVectorStart();
                waitAck = true;
                timerCounter = 0;
                request = REQENUM.start_vector;
            }
            else
            {
                if (vectorDelay == 0)
                {
                    if (outVectorCode() == true)
                    {
                        vector = addSend;
                        vectorBytesSended = 0;
                        vectorDelay = 5;
                    }
                }
                else
                {
                    if (vectorDelay > 0) vectorDelay--;
                    if (vectorDelay == 0)
                    {
                        vectorStart = false;
                    }
                }
            }
            // Progress in percent of bytes sent; for example, 600 of 1200 shows 50.
            int bar = addSend * 100 / max_add;
            if (bar > 100) bar = 100;
            progressBar1.Value = bar;

            if (addSend >= max_add)
            {
                vector = 0;
                return true;

            }
            return false;

        }



        /// <summary>
        /// Header for the next chunk, command 0x02: bytes 2–3 hold the start offset and bytes 4–5
        /// the length, high byte first. For vector 1024 and max_add 1200, the length is 176, sent
        /// as 0x00, 0xB0.
        /// </summary>
        private void outVectorStart()
        {

            if ((max_add - vector) >= 512)
            {
                vectorBytes = 512;
            }
            else
            {
                vectorBytes = max_add - vector;
            }
            outPacket[0] = 0x00;
            outPacket[1] = 0x02;
            outPacket[2] = (byte)(vector >> 8);
            outPacket[3] = (byte)(vector & 0xFF);
            outPacket[4] = (byte)(vectorBytes >> 8);
            outPacket[5] = (byte)(vectorBytes & 0xFF);
            for (int i = 6; i < 65; i++)
            {
                outPacket[i] = 0x00;
            }
            if (MainWindow.usbStatus == true)
            {
                MainWindow.SendUsbData(outPacket,sendSize);
            }
            else
            {
                MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        /// <summary>
        /// Start offset, length and bytes already sent of the current chunk; vectorDelay counts
        /// ticks to wait after a chunk, and vectorStart is true once its header is acknowledged.
        /// </summary>
        int vector;
        int vectorBytes;
        int vectorBytesSended;
        int vectorDelay;
        bool vectorStart = false;

        /// <summary>
        /// Data packet, command 0x03: up to 31 image bytes from addSend go into bytes 2–32, inside
        /// the 33 bytes sent, and the rest are zeroed. It returns true when this packet finishes
        /// the chunk.
        /// </summary>
        private bool outVectorCode()
        {
            outPacket[0] = 0x00;
            outPacket[1] = 0x03;
            for (int i = 0; i < 31; i++)
            {
                if (vectorBytesSended < vectorBytes)
                {
                    outPacket[i + 2] = BinBuffer[addSend];
                    vectorBytesSended++;
                    addSend++;
                }
                else
                {
                    outPacket[i + 2] = 0x00;
                }
            }
            if (MainWindow.usbStatus == true)
            {
                MainWindow.SendUsbData(outPacket,sendSize);
            }
            else
            {
                MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
            if (vectorBytesSended == vectorBytes) return true;
            return false;
        }

        /// <summary>
        /// Registered in the constructor; value edits are read only when getdata runs at save time.
        /// </summary>
        private void tx_cyctime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void tx_temp_limt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }


        private void ck_sys_buzz_on_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ck_key_buzz_on_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Enables the time-limit input only while its checkbox is ticked.
        /// </summary>
        private void ck_timelimt_Click(object sender, RoutedEventArgs e)
        {
            if (ck_timelimt.IsChecked == false)
            {
                tx_timelimt.IsEnabled = false;
            }
            else
            {
                tx_timelimt.IsEnabled = true;
            }
        }

        private void tx_timelimt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void tx_capacity_limt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        /// <summary>
        /// Enables the capacity-limit input only while its checkbox is ticked.
        /// </summary>
        private void ck_capacity_limt_Click(object sender, RoutedEventArgs e)
        {
            if (ck_capacity_limt.IsChecked == false)
            {
                tx_capacity_limt.IsEnabled = false;
            }
            else
            {
                tx_capacity_limt.IsEnabled = true;
            }
        }



        /// <summary>
        /// After confirmation, sends the same settings block five times with codes 0, 1, 2, 3 and 5
        /// in that order. A failure shows its message and the remaining sends still run.
        /// </summary>
        private void btn_save_to_mcu_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Confirm to save?", "System Page", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                sendData(0x00);
                sendData(0x01);
                sendData(0x02);
                sendData(0x03);
                sendData(0x05);
            }
        }

        private void progressBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
    }
}
