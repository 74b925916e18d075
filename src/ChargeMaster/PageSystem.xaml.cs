/*
 * Provides a WPF page that shows and edits a USB charger's settings and flashes new firmware into
 * it. On creation it reads the device's settings and identity through DealtransferData. It lists
 * the firmware images stored for that device through Access and saves any further images that an
 * update server lists. Each change to a settings control sends the whole settings block back to
 * the device, and the loading flag stops that during a reload. Flashing is a state machine driven
 * by a 10 ms DispatcherTimer: each tick either waits for the reply to the last request or sends
 * the next one, from device information to start, code blocks, result check and run.
 */
namespace ChargeMaster
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Net;
    using System.Windows.Threading;
    using UsbLibrary;
    using System.Text;


    /// <summary>
    /// Interaction logic for PageSystem.xaml
    /// </summary>
    public partial class PageSystem : Page
    {
        private MainWindow parentWindow;
        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        /// <summary>
        /// Set only by checkDeviceInformationACK, from the device's reply during flashing. It is
        /// separate from machine_info.is_encrypt.
        /// </summary>
        private bool is_encrypt;
        /// <summary>
        /// Settings block. loaddevdata refills it from the device, and getdata overwrites its
        /// editable fields from the controls before each send.
        /// </summary>
        private ChargeData cdata;
        // True while loaddevdata copies the device's settings into the controls, so the handlers
        // that those changes raise send nothing back.
        private bool loading;

        private DispatcherTimer dispatcherTimer;

        private int count;
        /// <summary>
        /// Identity read from the device's 0x57 reply. It stays null when that reply is too short,
        /// and the firmware list and server check both stop while it is null.
        /// </summary>
        private Machine_info machine_info;
        /// <summary>
        /// Length passed to every SendUsbData call. The timer tick only proceeds while
        /// HIDDevice.OutputLength equals this same 33.
        /// </summary>
        private int sendSize = 33;
        /// <summary>
        /// Image being flashed. loadfile replaces it with the selected file's bytes, and
        /// checkDeviceInformationACK patches header bytes into it before the start request.
        /// </summary>
        private byte[] BinBuffer = new byte[65536];
        /// <summary>
        /// Number of image bytes to flash, from the selected file. Progress, the start request's
        /// length field and the end of the send loop are all measured against it.
        /// </summary>
        private int max_add;
        /// <summary>
        /// Index of the next image byte to send. It only grows, by one per byte placed into a code
        /// packet.
        /// </summary>
        private int addSend;
        private uint checkSum;
        private byte[] outPacket = new byte[65];
        private byte[] inPacket = new byte[65];
        /// <summary>
        /// First three image bytes, taken after loadfile's Encryption pass and before
        /// checkDeviceInformationACK overwrites them. They are then written back at 0x203..0x205.
        /// </summary>
        private byte[] head = new byte[3];
        /// <summary>
        /// Three bytes from the device-information reply (offsets 3..5). They are written over
        /// image offsets 0..2 and 0x200..0x202.
        /// </summary>
        private byte[] loadHead = new byte[3];

        private delegate void DoTask();

        /// <summary>
        /// The request whose reply is awaited. dispatcherTimer_Tick uses it on timeout to choose
        /// between retrying and failing, and checkAck uses it to choose how to validate a reply.
        /// </summary>
        private enum REQENUM
        {
            get_information = 0,
            start_updata = 1,
            start_vector = 2,
            send_code = 3,
            get_result = 4,
            execute_application = 5
        }

        private REQENUM request;

        /// <summary>
        /// Flashing phase. checkAck advances the first two phases when a reply passes its check,
        /// and the tick itself moves send_code to check_result to finsh.
        /// </summary>
        private enum UPDATAENUM
        {
            get_device_infomation = 0,
            start_updata = 1,
            send_code = 2,
            check_result = 3,
            finsh = 4
        }

        private UPDATAENUM updataStep;

        /// <summary>
        /// True after a request goes out. While set, ticks only poll for a reply and count toward
        /// the 20-tick timeout.
        /// </summary>
        private bool waitAck;
        /// <summary>
        /// Ticks spent waiting for a reply. At 20 ticks of 10 ms, roughly 200 ms pass before a
        /// timeout.
        /// </summary>
        private int timerCounter;
        private bool downLoadFail;

        /// <summary>
        /// Firmware images in the order loadFilelist reads them. The index matches the position in
        /// firmwarelist.
        /// </summary>
        private FrimwareFile[] files;
        /// <summary>
        /// Maps stored version_id to its version string. ProcessWeb checks its keys to skip server
        /// images already saved.
        /// </summary>
        private Dictionary<int, string> file_ids;

        private versions[] serverVersions;

        public PageSystem()
        {
            InitializeComponent();
            progressBar1.Value = 0;
            // Handlers are added after InitializeComponent, so setting the initial control values
            // in XAML sends nothing to the device.
            tx_cyctime.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_cyctime_ValueChanged);
            tx_timelimt.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_timelimt_ValueChanged);
            tx_capacity_limt.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_capacity_limt_ValueChanged);
            tx_temp_limt.ValueChanged += new RoutedPropertyChangedEventHandler<object>(tx_temp_limt_ValueChanged);
            ck_sys_buzz_on.Click += new RoutedEventHandler(ck_sys_buzz_on_Click);
            ck_key_buzz_on.Click += new RoutedEventHandler(ck_key_buzz_on_Click);
            ck_timelimt.Click += new RoutedEventHandler(ck_timelimt_Click);
            ck_capacity_limt.Click += new RoutedEventHandler(ck_capacity_limt_Click);

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // 10 ms per tick. The reply timeout and the five-tick pause between code blocks are
            // both counted in these ticks.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            // Dispatcher.Invoke is synchronous, so the device read, list load and server check all
            // finish before the constructor continues.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new DoTask(ProcessWeb));
            updatefirmware.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds files, file_ids and firmwarelist from the stored rows for this device's
        /// machine_id. It enables the install button and selects the first entry when there is at
        /// least one row. When the query returns no rows, the previous list is left as it is.
        /// </summary>
        private void loadFilelist()
        {
            if (machine_info == null) return;
            // A software version reading of exactly 1 stops the firmware list here; ProcessWeb
            // checks the same condition.
            if (machine_info.software_version == 1) return;
            // Single quotes in the id are doubled, as a quoted SQL string literal requires. Rows
            // come in descending softwareVersion order, so the entry selected by default is the
            // first in that order.
            DataTable dt = Access.Query("Select * from Versions  where   SN='" + machine_info.machine_id.Replace("'", "''") + "' order by softwareVersion  desc");
            if (dt.Rows.Count == 0) return;
            files = new FrimwareFile[dt.Rows.Count];
            file_ids.Clear();
            firmwarelist.Items.Clear();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                file_ids.Add((int)row["version_id"], row["softwareVersion"].ToString());
                files[i] = new FrimwareFile((byte[])row["data"], (int)row["version_id"]);
                // softwareVersion is parsed as hex, with the high byte as major and the low byte
                // as minor. Example: "0205" gives 0x205 = 517, shown as 517/256 = 2 and 517%256 =
                // 5, "2.5".
                files[i].version = int.Parse(row["softwareVersion"].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                files[i].content = row["content"].ToString();
                firmwarelist.Items.Add("Click to install  Version " + files[i].version / 256 + "." + files[i].version % 256 + " frimware!");
            }

            if (files.Length > 0)
            {
                updatefirmware.IsEnabled = true;
                firmwarelistselect(0);
            }

        }

        /// <summary>
        /// Reads the device, loads stored images, then asks the update server for a JSON list of
        /// versions for this machine_id. Each listed id missing from file_ids is downloaded and
        /// saved, and the list is reloaded if anything was saved. Failing to fetch the list ends
        /// the method silently; a failed image download skips only that image.
        /// </summary>
        private void ProcessWeb()
        {
            // file_ids must exist before loadFilelist calls Clear and Add on it.
            file_ids = new Dictionary<int, string>();
            loaddevdata();
            loadFilelist();
            if (machine_info == null) return;
            if (machine_info.software_version == 1) return;
            int new_firmware = 0;
            var wc = new WebClient();
            var uri = new Uri("http://upgrade.example/?SN=" + machine_info.machine_id);

            string response = null;
            try
            {
                response = wc.DownloadString(uri);
            }
            catch (System.Net.WebException)
            {
                wc.Dispose();
                return;
            }
            if (response != null)
            {
                serverVersions = JSON.parse<versions[]>(response);
                for (int i = 0; i < serverVersions.Length; i++)
                {
                    // Ids already in file_ids are stored locally, so only the others are
                    // downloaded.
                    if (!file_ids.ContainsKey(serverVersions[i].id))
                    {
                        byte[] data;
                        try
                        {
                            data = wc.DownloadData(serverVersions[i].download_url);
                        }
                        catch (System.Net.WebException)
                        {
                            continue;
                        }
                        Access.SaveBinaryData(serverVersions[i].id, machine_info.machine_id, serverVersions[i].version, serverVersions[i].memo, data);
                        new_firmware = 1;
                    }
                }

                if (new_firmware == 1)
                {
                    loadFilelist();
                }
            }
            wc.Dispose();
        }

        private void firmwarelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lstbox = (ListBox)sender;
            firmwarelistselect(lstbox.SelectedIndex);
        }

        /// <summary>
        /// Ignores out-of-range indexes, including the -1 a ListBox reports when nothing is
        /// selected. Otherwise it shows that image's description text.
        /// </summary>
        private void firmwarelistselect(int index)
        {
            if (files == null || index < 0 || index >= files.Length) return;
            firmwarelist.SelectedIndex = index;
            tx_firmwareinfo.Text = files[index].content;
        }

        /// <summary>
        /// Sends 0x5A and copies the settings reply into cdata and the controls. Then it sends 0x57
        /// and builds machine_info from a 16-byte identity reply. If either send fails, the method
        /// returns early and leaves machine_info as it was. A 0x57 reply of one byte or less sets
        /// machine_info to null.
        /// </summary>
        private void loaddevdata()
        {
            string id;
            cdata = new ChargeData();

            if (!DealtransferData.sendData(0x5A)) return;

            inPacket = DealtransferData.getData(0x5A);

            if (inPacket.Length > 1)
            {
                dealchargedata();
                // Setting control values raises ValueChanged and IsChecked changes. With loading
                // true, sendData returns at once, so reading the settings does not write them
                // back.
                loading = true;
                tx_cyctime.Value = cdata.CycleTime;
                ck_timelimt.IsChecked = cdata.TimeLimitEnable;
                tx_timelimt.Value = cdata.TimeLimit;
                ck_capacity_limt.IsChecked = cdata.CapLimitEnable;
                tx_capacity_limt.Value = cdata.CapLimit;
                tx_temp_limt.Value = cdata.TempLimit;
                ck_sys_buzz_on.IsChecked = cdata.SysBuzz;
                ck_key_buzz_on.IsChecked = cdata.KeyBuzz;
                loading = false;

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

            if (!DealtransferData.sendData(0x57)) return;

            inPacket = DealtransferData.getData(0x57);

            if (inPacket.Length > 1)
            {
                // Byte arithmetic wraps modulo 256. The last byte must equal the two's complement
                // of the sum of the first 15. Example: a sum of 0x30 gives (0x30 ^ 0xFF) + 1 =
                // 0xD0. A sum of 0 gives 256, which no byte can match.
                byte checksum = 0, sixteen = 255;
                string pageSeven = "";
                for (int i = 0; i < 0x10; i++)
                {
                    if (i < 0x0F) checksum += inPacket[i];
                    // All 16 bytes, the checksum byte included, become uppercase two-digit hex.
                    // The result is the 32-character machine_id used for the database lookup and
                    // the server query.
                    id = inPacket[i].ToString("X");
                    pageSeven += id.PadLeft(2, '0');
                }

                int check_ = checksum ^ sixteen;
                check_ = check_ + 1;

                // On a checksum mismatch machine_info keeps its earlier value, which may be null.
                if (check_ == inPacket[0x0F])
                {

                    float nv = 1.0f;
                    machine_info = new Machine_info();
                    machine_info.core_type = System.Text.Encoding.ASCII.GetString(inPacket, 0, 6);
                    machine_info.upgrade_type = inPacket[6];
                    machine_info.is_encrypt = (inPacket[7] == 1 ? true : false);
                    machine_info.customer_id = inPacket[8] * 256 + inPacket[9];
                    machine_info.language_id = inPacket[10];
                    // Major plus minor/100. Example: bytes 2 and 5 give 2.05, displayed as "2.05".
                    machine_info.software_version = inPacket[11] * nv + inPacket[12] * nv / 100;
                    machine_info.hardware_version = inPacket[13];
                    machine_info.reserved = inPacket[14];
                    machine_info.checksum = inPacket[15];
                    machine_info.machine_id = pageSeven;

                    lb_version.Content = machine_info.software_version.ToString("0.00");
                }

            }
            else
            {
                machine_info = null;
            }

        }

        /// <summary>
        /// Rereads settings from the device instead of writing. The controls already send each
        /// change as it happens.
        /// </summary>
        private void btn_savesetting_Click(object sender, RoutedEventArgs e)
        {
            loaddevdata();
        }

        /// <summary>
        /// Decodes the 0x5A reply by position. C# evaluates operands left to right, so each
        /// inPacket[add++] * 256 + inPacket[add++] reads a big-endian pair: bytes 0x01, 0x2C give
        /// 300. Offsets 11 and 12 are skipped. Offsets 16..27 hold the six cell values.
        /// </summary>
        private void dealchargedata()
        {
            int add = 0;
            cdata.CycleTime = inPacket[add++];
            cdata.TimeLimitEnable = Convert.ToBoolean(inPacket[add++]);
            cdata.TimeLimit = inPacket[add++] * 256 + inPacket[add++];
            cdata.CapLimitEnable = Convert.ToBoolean(inPacket[add++]);
            cdata.CapLimit = inPacket[add++] * 256 + inPacket[add++];
            cdata.KeyBuzz = Convert.ToBoolean(inPacket[add++]);
            cdata.SysBuzz = Convert.ToBoolean(inPacket[add++]);
            cdata.InDClow = inPacket[add++] * 256 + inPacket[add++];
            add++;
            add++;
            cdata.TempLimit = inPacket[add++];
            cdata.Voltage = inPacket[add++] * 256 + inPacket[add++];
            cdata.CELL1 = inPacket[add++] * 256 + inPacket[add++];
            cdata.CELL2 = inPacket[add++] * 256 + inPacket[add++];
            cdata.CELL3 = inPacket[add++] * 256 + inPacket[add++];
            cdata.CELL4 = inPacket[add++] * 256 + inPacket[add++];
            cdata.CELL5 = inPacket[add++] * 256 + inPacket[add++];
            cdata.CELL6 = inPacket[add++] * 256 + inPacket[add++];
        }

        /// <summary>
        /// Copies only the editable settings from the controls into cdata. Fields decoded only from
        /// the device, such as the voltage and cell values, keep their last read values.
        /// </summary>
        private void getdata()
        {
            cdata.CycleTime = Convert.ToInt32(tx_cyctime.Value);
            cdata.TimeLimitEnable = ck_timelimt.IsChecked.Value;
            cdata.TimeLimit = Convert.ToInt32(tx_timelimt.Value);
            cdata.CapLimitEnable = ck_capacity_limt.IsChecked.Value;
            cdata.CapLimit = Convert.ToInt32(tx_capacity_limt.Value);
            cdata.TempLimit = Convert.ToInt32(tx_temp_limt.Value);
            cdata.KeyBuzz = ck_key_buzz_on.IsChecked.Value;
            cdata.SysBuzz = ck_sys_buzz_on.IsChecked.Value;
        }

        /// <summary>
        /// Sends the whole settings block with command 0x11, with cmd as cdata.cmd1 and the current
        /// control values. A failed send or a negative reply shows a message box. During
        /// loaddevdata it does nothing.
        /// </summary>
        private void sendData(byte cmd)
        {
            if (loading) return;
            cdata.cmd1 = cmd;
            getdata();
            if (DealtransferData.sendData(0x11, cdata))
            {
                if (!DealtransferData.getReplyData())
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Sava Err");
                }
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("USB  Not connected!");
            }

        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            sendData(0x15);
        }

        /// <summary>
        /// Loads the file's bytes, applies one Encryption pass, saves the first three bytes as
        /// head, and resets the flashing state and byte counters.
        /// </summary>
        private void loadfile(FrimwareFile file)
        {
            BinBuffer = file.loadBinBuff();
            Encryption();
            for (int i = 0; i < 3; i++)
                head[i] = BinBuffer[i];

            addSend = 0;
            updataStep = UPDATAENUM.get_device_infomation;
            waitAck = false;
            downLoadFail = false;
            timerCounter = 0;
            vectorStart = false;
            vector = 0;
            max_add = file.max_add;
        }

        /// <summary>
        /// Works through the first 58 KB in 128-byte blocks, XORing each byte of a block's first 64
        /// with the byte 64 later. Running it twice restores the original bytes, because x ^ y ^ y
        /// == x.
        /// </summary>
        private void Encryption()
        {
            for (int index = 0; index < (58 * 1024); index += 128)
            {
                for (int j = 0; j < 64; j++)
                {
                    BinBuffer[index + j] ^= BinBuffer[index + j + 64];
                }
            }
        }
        /// <summary>
        /// Starts a flash of the selected image. Images over 57344 bytes (56 KB) are refused. The
        /// install button stays disabled until the timer finishes, fails or stops on a lost
        /// connection.
        /// </summary>
        private void updatefirmware_Click(object sender, RoutedEventArgs e)
        {
            if (files.Length == 0) return;
            loadfile(files[firmwarelist.SelectedIndex]);
            if (max_add > 57344)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Err file Length!");
                return;
            }
            // When the HID output report length is 65, command 0x88 is sent and the length set to
            // 0. Ticks do nothing until the length reads 33.
            if (UsbLibrary.HIDDevice.OutputLength == 65)
            {
                DealtransferData.sendData(0x88);
                UsbLibrary.HIDDevice.OutputLength = 0;
            }

            addSend = 0;
            progressBar1.Value = 0;
            updataStep = UPDATAENUM.get_device_infomation;
            waitAck = false;
            downLoadFail = false;
            timerCounter = 0;
            vectorStart = false;
            vector = 0;
            progressBar1.Value = 0;
            dispatcherTimer.Start();
            updatefirmware.IsEnabled = false;
        }

        /// <summary>
        /// One step of the flashing state machine per 10 ms tick. While waitAck is set, it checks
        /// for a reply and validates it with checkAck, counting ticks toward a timeout. Otherwise
        /// it sends the request for the current updataStep. A failed check, a timeout outside
        /// get_information, or a lost USB connection stops the timer and marks the download failed.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (UsbLibrary.HIDDevice.OutputLength != 33)
            {
                // Discards any pending received-data flag until the report length is back at 33.
                MainWindow.is_receiveData = false;
                return;
            }

            if (!MainWindow.usbStatus)
            {
                downLoadFail = true;
                dispatcherTimer.Stop();
                updatefirmware.IsEnabled = true;
                return;
            }
            bool checkFail = false;

            if (waitAck)
            {
                if (MainWindow.is_receiveData)
                {
                    inPacket = MainWindow.getUsbData();
                    timerCounter = 0;
                    // checkAck returns true when the reply is accepted for the current request. A
                    // true result clears checkFail here.
                    if (checkAck())
                    {
                        checkFail = false;
                    }
                    else
                    {
                        checkFail = true;
                    }
                    waitAck = false;
                }
                else {
                    timerCounter++;
                    if (timerCounter >= 20)
                    {
                        timerCounter = 0;
                        // An unanswered device-information request is retried: clearing waitAck
                        // makes the next tick send it again, with no limit on attempts.
                        if (request == REQENUM.get_information)
                        {
                            waitAck = false;
                            return;
                        }
                        else
                        {
                            downLoadFail = true;
                            dispatcherTimer.Stop();
                            updatefirmware.IsEnabled = true;
                            if (request == REQENUM.start_updata)
                            {
                                Xceed.Wpf.Toolkit.MessageBox.Show("Update Fail!");
                            }
                            else if (request == REQENUM.start_vector)
                            {
                                Xceed.Wpf.Toolkit.MessageBox.Show("Update Fail!");
                            }
                            else if (request == REQENUM.get_result)
                            {
                                Xceed.Wpf.Toolkit.MessageBox.Show("Update Fail!");
                            }
                        }
                    }
                    return;
                }

                if (checkFail)
                {
                    downLoadFail = true;
                    dispatcherTimer.Stop();
                    updatefirmware.IsEnabled = true;
                    if (request == REQENUM.start_updata)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show("Update Fail!");
                    }
                    else if (request == REQENUM.start_vector)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show("Update Fail!");
                    }
                    else if (request == REQENUM.get_result)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show("Update Fail!");
                    }

                    timerCounter = 0;
                    return;
                }

            }
            // Each send below sets waitAck and request, so the next tick waits for the matching
            // reply before anything else goes out.
            if (updataStep == UPDATAENUM.get_device_infomation)
            {
                outGetDviceInfomation();
                waitAck = true;
                timerCounter = 0;
                request = REQENUM.get_information;
                return;
            }

            if (updataStep == UPDATAENUM.start_updata)
            {
                outStartSignal();
                waitAck = true;
                timerCounter = 0;
                request = REQENUM.start_updata;
                return;
            }

            // While code blocks are being sent, waitAck stays false except after a block-start
            // request. One code packet therefore goes out per tick with no per-packet reply.
            if (updataStep == UPDATAENUM.send_code)
            {
                bool check = outCodeDate();
                if (check)
                {
                    outCheckResult();
                    waitAck = true;
                    timerCounter = 0;
                    request = REQENUM.get_result;
                    updataStep = UPDATAENUM.check_result;
                    return;
                }
            }
            else if (updataStep == UPDATAENUM.check_result)
            {
                outExecutApp();
                vectorStart = false;
                downLoadFail = false;
                dispatcherTimer.Stop();
                Xceed.Wpf.Toolkit.MessageBox.Show("Upgrade Complete！");
                updataStep = UPDATAENUM.finsh;
                updatefirmware.IsEnabled = true;
                return;
            }
        }
        //UBS input check result order
        private void outCheckResult()
        {
            outPacket[0] = 0;
            outPacket[1] = 0x04;
            for (int index = 2; index < 65; index++)
            {
                outPacket[index] = 0;
            }

            if (MainWindow.usbStatus)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                Xceed.Wpf.Toolkit.MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        //UBS input get device infomation order
        private void outGetDviceInfomation()
        {
            outPacket[0] = 0;
            outPacket[1] = 0x00;

            for (int index = 2; index < 65; index++)
            {
                outPacket[index] = 0;
            }

            if (MainWindow.usbStatus)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                Xceed.Wpf.Toolkit.MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        //UBS input start update firmware unsigned order
        private void outStartSignal()
        {
            checkSum = 0;
            for (int i = 0; i < max_add; i++)
                checkSum += BinBuffer[i];
            outPacket[0] = 0;
            outPacket[1] = 0x01;
            outPacket[2] = (byte)(max_add >> 8);
            outPacket[3] = (byte)(max_add & 0xFF);
            outPacket[4] = (byte)((checkSum >> 24) & 0xFF);
            outPacket[5] = (byte)((checkSum >> 16) & 0xFF);
            outPacket[6] = (byte)((checkSum >> 8) & 0xFF);
            outPacket[7] = (byte)(checkSum & 0xFF);
            if (is_encrypt)
                Encryption();
            for (int index = 8; index < 65; index++)
            {
                outPacket[index] = 0;
            }
            if (MainWindow.usbStatus)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                Xceed.Wpf.Toolkit.MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }
        //UBS input execute app order
        private void outExecutApp()
        {
            outPacket[0] = 0;
            outPacket[1] = 0x05;

            for (int index = 2; index < 65; index++)
            {
                outPacket[index] = 0;
            }

            if (MainWindow.usbStatus)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                dispatcherTimer.Stop();
                Xceed.Wpf.Toolkit.MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        /// <summary>
        /// Checks the reply against the current request and, for the first two phases, moves
        /// updataStep forward. It returns true when the reply is accepted. An accepted block-start
        /// reply also sets vectorStart and resets the block's byte counter.
        /// </summary>
        private bool checkAck()
        {
            bool checkFail = false;
            if (request == REQENUM.get_information)
            {
                if (checkDeviceInformationACK())
                {
                    updataStep = UPDATAENUM.start_updata;
                    checkFail = true;
                }
                else
                {
                    checkFail = false;
                }
            }
            else if (request == REQENUM.start_updata)
            {
                if (checkStartAck())
                {
                    updataStep = UPDATAENUM.send_code;
                    checkFail = true;
                }
                else
                {
                    checkFail = false;
                }
            }
            else if (request == REQENUM.start_vector)
            {
                if (checkVectorACK())
                {
                    checkFail = true;
                    vectorStart = true;
                    vectorBytesSended = 0;
                }
            }
            else if (request == REQENUM.get_result)
            {
                if (checkResultACK())
                {
                    checkFail = true;
                }
            }

            return checkFail;
        }

        /// <summary>
        /// Accepts only a reply whose command byte is 0x04 and whose status byte is 0x01.
        /// </summary>
        private bool checkResultACK()
        {
            int fail = 0;
            if (inPacket[1] != 0x04)
                fail++;
            if (inPacket[2] != 0x01)
                fail++;
            if (fail == 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Requires command byte 0, byte 2 neither 0x00 nor 0xFF, and byte 3 equal to 2. A byte 2
        /// above 10 turns on is_encrypt. When accepted, the reply's bytes 3..5 are written over
        /// image offsets 0..2 and 0x200..0x202, and the saved head goes to 0x203..0x205.
        /// </summary>
        private bool checkDeviceInformationACK()
        {
            int fail = 0;
            if (inPacket[1] != 0)
            {
                fail++;
            }

            if (inPacket[2] == 0x00 || inPacket[2] == 0xFF)
            {
                fail++;
            }
            else if (inPacket[2] > 10)
                is_encrypt = true;
            else
                is_encrypt = false;

            if (inPacket[3] != 2)
            {
                fail++;
            }

            if (fail == 0)
            {
                loadHead[0] = inPacket[3];
                loadHead[1] = inPacket[4];
                loadHead[2] = inPacket[5];
                for (int i = 0; i < 3; i++)
                {
                    BinBuffer[i] = loadHead[i];
                    BinBuffer[0x200 + i] = loadHead[i];
                    BinBuffer[0x203 + i] = head[i];
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The start request is accepted only when the device echoes all 0x41 (65) bytes of the
        /// packet sent.
        /// </summary>
        private bool checkStartAck()
        {
            int fail = 0;
            for (int i = 0; i < 0x41; i++)
            {
                if (inPacket[i] != outPacket[i])
                {
                    fail++;
                }
            }
            if (fail == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Requires the first six bytes to echo the block-start request (command, address, length)
        /// and byte 6 to equal 0x01.
        /// </summary>
        private bool checkVectorACK()
        {
            int fail = 0;
            for (int i = 0; i < 0x06; i++)
            {
                if (inPacket[i] != outPacket[i])
                {
                    fail++;
                }

            }
            if (inPacket[6] != 0x01)
            {
                fail++;
            }

            if (fail == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set once the device accepts a block-start request. It is cleared five ticks after the
        /// block's last packet, so the next tick sends the next block's start.
        /// </summary>
        private bool vectorStart;
        /// <summary>
        /// Start address of the current block within the image.
        /// </summary>
        private int vector;
        /// <summary>
        /// Size of the current block: 512, or what remains of the image if less.
        /// </summary>
        private int vectorBytes;
        /// <summary>
        /// Bytes of the current block already sent. Reset when a block starts and when it
        /// completes.
        /// </summary>
        private int vectorBytesSended;
        /// <summary>
        /// Ticks left in the pause after a block's last packet. Code packets go out only while it
        /// is 0.
        /// </summary>
        private int vectorDelay;

        //UBS input code date order
        private bool outCodeDate()
        {
            if (!vectorStart)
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
                    if (outVectorCode())
                    {
                        vector = addSend;
                        vectorBytesSended = 0;
                        vectorDelay = 5;
                    }
                }
                else
                {
                    if (vectorDelay > 0)
                    {
                        vectorDelay--;
                    }
                    if (vectorDelay == 0)
                    {
                        vectorStart = false;
                    }
                }
            }
            // Integer percentage; example: 10240 of 20480 bytes sent gives 50.
            int value = (addSend * 100 / max_add);
            if (value > 100)
                value = 100;
            progressBar1.Value = value;

            // The last block's final packet brings addSend to max_add, so the result check is sent
            // on that same tick, without the five-tick pause.
            if (addSend >= max_add)
            {
                vector = 0;
                return true;
            }
            else
                return false;

        }

        //UBS input vector start order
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
            outPacket[0] = 0;
            outPacket[1] = 0x02;
            outPacket[2] = (byte)(vector >> 8);
            outPacket[3] = (byte)(vector & 0xFF);
            outPacket[4] = (byte)(vectorBytes >> 8);
            outPacket[5] = (byte)(vectorBytes & 0xFF);

            for (int index = 6; index < 65; index++)
            {
                outPacket[index] = 0;
            }

            if (MainWindow.usbStatus)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }
        }

        //UBS input vector to core flash order
        private bool outVectorCode()
        {
            outPacket[0] = 0;
            outPacket[1] = 0x03;
            for (int index = 0; index < 31; index++)
            {
                if (vectorBytesSended < vectorBytes)
                {
                    outPacket[index + 2] = BinBuffer[addSend];
                    vectorBytesSended++;
                    addSend++;
                }
                else
                {
                    outPacket[index + 2] = 0;
                }

            }

            if (MainWindow.usbStatus)
            {
                MainWindow.SendUsbData(outPacket, sendSize);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Sorry but your device is not present. Plug it in!! ");
            }

            if (vectorBytesSended == vectorBytes)
                return true;
            return false;
        }


        /// <summary>
        /// Each handler sends the whole settings block. Only the command byte in cdata.cmd1
        /// differs: 0x00 cycle time, 0x01 time limit, 0x02 capacity limit, 0x03 either buzzer, 0x05
        /// temperature limit.
        /// </summary>
        private void tx_cyctime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            sendData(0x00);
        }

        private void tx_temp_limt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            sendData(0x05);
        }

        private void ck_sys_buzz_on_Click(object sender, RoutedEventArgs e)
        {
            sendData(0x03);
        }

        private void ck_key_buzz_on_Click(object sender, RoutedEventArgs e)
        {
            sendData(0x03);
        }

        /// <summary>
        /// The limit input is enabled or disabled to match the checkbox. loaddevdata applies the
        /// same rule after a reload.
        /// </summary>
        private void ck_timelimt_Click(object sender, RoutedEventArgs e)
        {
            sendData(0x01);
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
            sendData(0x01);
        }

        private void tx_capacity_limt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            sendData(0x02);
        }

        /// <summary>
        /// Same as the time limit checkbox, for the capacity limit and its input.
        /// </summary>
        private void ck_capacity_limt_Click(object sender, RoutedEventArgs e)
        {
            sendData(0x02);
            if (ck_capacity_limt.IsChecked == false)
            {
                tx_capacity_limt.IsEnabled = false;
            }
            else
            {
                tx_capacity_limt.IsEnabled = true;
            }
        }

    }


}
