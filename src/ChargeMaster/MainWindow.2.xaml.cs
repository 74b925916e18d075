/*
 * Hosts the borderless main window, owns the single USB HID port and swaps cached pages in one
 * frame. Window_Loaded registers the window handle and a message hook so device notifications
 * reach the port, subscribes its events, then queries the charger through DealtransferData and
 * pushes cell limits and currents into the pages. Incoming reports are copied into one shared
 * static buffer and flagged, and getUsbData polls that flag, so a send must lower the flag before
 * its reply can be read. usbStatus, toggled by the arrival and removal events, gates every send
 * and the start of charging.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using UsbLibrary;
using System.Diagnostics;
using System.Windows.Threading;
using System.IO;

namespace ChargeMaster
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set and cleared only by the specified-device arrival and removal handlers; static so the
        /// static send methods can test it.
        /// </summary>
        public static bool usbStatus = false;
        /// <summary>
        /// Raised when a report lands in inPacket and lowered when it is read or before a send, so
        /// an older report is not taken as the reply.
        /// </summary>
        public static bool is_receiveData = false;
        /// <summary>
        /// Static alias of the instance port, set in Window_Loaded so static members can reach it;
        /// null until the window has loaded.
        /// </summary>
        public static UsbHidPort susb = null;

        /// <summary>
        /// The constructor copies ChargeInfo from the startup folder to the TEMP path only when no
        /// copy exists there yet, so an existing copy is kept.
        /// </summary>
        public static string source1 = System.Windows.Forms.Application.StartupPath + "\\ChargeInfo";
        public static string destin1 = Environment.GetEnvironmentVariable("TEMP") + "\\ChargeInfo";
        /// <summary>
        /// The one 65-byte receive buffer, shared by the receive handler and getUsbData, and also
        /// the lock object both use.
        /// </summary>
        private static byte[] inPacket = new byte[65];
        /// <summary>
        /// Keys under which each page is stored in the frame's resources.
        /// </summary>
        private String homePageKey = "homepage";
        private String systemPageKey = "systempage";
        private String programPageKey = "progrompage";
        private String chargingPageKey = "charging";
        private String helpPageKey = "help";
        /// <summary>
        /// 0 on the first connect attempt, which only probes for the device; set to 1 afterwards so
        /// later arrivals also run the full query.
        /// </summary>
        private int firstProbeDone ;
        private PageHome homePage;
        private PageSystem systemPage;
        private PageProgrom programPage;
        private PageCharging chargingPage;
        private Help helpPage;
        /// <summary>
        /// While true, Home shows the charging page and the other menu buttons do nothing.
        /// </summary>
        public bool ischarging = false;
        private UsbHidPort usb;
        public MainWindow()
        {
            // The running process itself counts as one ChargeMaster, so only a second one or any
            // ChargeMaster3 process is refused.
            Process[] myProcesses = Process.GetProcessesByName("ChargeMaster");
            Process[] processList = Process.GetProcessesByName("ChargeMaster3");

            if (processList.Length > 0 || myProcesses.Length > 1)
            {
                System.Windows.MessageBox.Show("ChargeMaster is running!", "ChargeMaster2");
                Application.Current.Shutdown();
            }
            InitializeComponent();
   
            ImageBrush imgbrush = new ImageBrush();
            imgbrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/images/background.png"));
            imgbrush.Stretch = Stretch.Fill;
            this.Background = imgbrush;

            if (!File.Exists(destin1))
            {
                File.Copy(source1, destin1, true);
            }
        }

        /// <summary>
        /// Closes the whole application rather than minimising it.
        /// </summary>
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void image2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no system title bar, so pressing on the title image drags it.
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            usb = new UsbHidPort();
            susb = usb;
            // The handle is registered with the port for device notifications, and the hook
            // forwards every window message to ParseMessages.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            IntPtr handle = new WindowInteropHelper(this).Handle;
            usb.RegisterHandle(handle);
            if (source != null)
            {
                source.AddHook(WndProc);
            }
            // Handlers are attached before usbSendConnectData so an arrival raised by its device
            // check reaches them.
            usb.OnSpecifiedDeviceArrived += new EventHandler(usbOnSpecifiedDeviceArrived);
            usb.OnSpecifiedDeviceRemoved += new EventHandler(usbOnSpecifiedDeviceRemoved);
            usb.OnDeviceArrived += new EventHandler(usbOnDeviceArrived);
            usb.OnDeviceRemoved += new EventHandler(usbOnDeviceRemoved);
            usb.OnDataRecieved += new DataRecievedEventHandler(usbOnDataRecieved);
            usb.OnDataSend += new EventHandler(usbOnDataSend);
            usbSendConnectData();
            // Every page is built once and cached; navigation reuses these instances, so their
            // state survives switching pages.
            homePage = new PageHome();
            frm.Resources.Add(homePageKey, homePage);
            homePage.ParentWindow=this;
            frm.Navigate(homePage);
            systemPage = new PageSystem();
            frm.Resources.Add(systemPageKey, systemPage);
            systemPage.ParentWindow = this;
            programPage = new PageProgrom();
            frm.Resources.Add(programPageKey, programPage);
            programPage.ParentWindow=this;
            chargingPage = new PageCharging();
            frm.Resources.Add(chargingPageKey, chargingPage);
            chargingPage.ParentWindow = this;
            helpPage = new Help();
            frm.Resources.Add(helpPageKey, helpPage);
            helpPage.ParentWindow = this;

            byte[] data;

            // The machine-id query comes first because the cell flag it sets decides how the
            // status currents are scaled below.
            DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID);
            data = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID);
            // A reply starting with this fixed six-character sequence raises the home page's cell
            // maximum and sets the charging page's cell8Flag; a timed-out reply is one byte long
            // and is skipped.
            if (data.Length > 1 && data[0] == '1' && data[1] == '0' && data[2] == '0'
                 && data[3] == '0' && data[4] == '6' && data[5] == '9')
            {
                homePage.setMaxCellFlag = 1;
                homePage.setMaxCell();
                chargingPage.cell8Flag = 1;

            }
            DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_STATUS_FEED);
            data = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_STATUS_FEED);
            if (data.Length > 1)
            {
                // Integer division truncates: with data[4]=55 and data[5]=20 the flagged branch
                // passes 55 and 2, the other 5 and 2. The flagged branch also lets the program
                // page's cell selector reach 8 instead of 6.
                if (chargingPage.cell8Flag == 1)
                {
                    homePage.ChgCurrent(data[4], data[5] / 10);
                    programPage.CurrentChange(data[4], data[5] / 10);

                    programPage.cell8flag = 1;
                    programPage.cob_cell.Maximum = 8;
                    systemPage.cell8flag = 1;
                }
                else
                {
                    homePage.ChgCurrent(data[4] / 10, data[5] / 10);
                    programPage.CurrentChange(data[4] / 10, data[5] / 10);
                    programPage.cell8flag = 0;
                    programPage.cob_cell.Maximum = 6;
                    systemPage.cell8flag = 0;
                }

                // Values 1 and 4 send the stop command before showing home; 2 and 3 only show
                // home; any other value leaves the home page already shown.
                if (data[0] == 1)
                {

                    DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_STOP_CHARGER);
                    frm.Navigate(homePage);
                }
                else if (data[0] == 2)
                {
                    frm.Navigate(homePage);
                }
                else if (data[0] == 3)
                {
                    frm.Navigate(homePage);
                }
                else if (data[0] == 4)
                {
                    DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_STOP_CHARGER);
                    frm.Navigate(homePage);
                }

            }

        }

        /// <summary>
        /// Home shows the charging page while charging; the highlighted button is Home either way.
        /// </summary>
        private void uC_BtnHome_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ischarging)
            {
                frm.Navigate(chargingPage);
            }
            else
            {
                frm.Navigate(homePage);
            }
            setActive(1);

        }

        private void uC_BtnSystem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ischarging)
            {
                return;
            }
            frm.Navigate(systemPage);
            setActive(2);
        }

        private void uC_BtnProgram_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ischarging)
            {
                return;
            }
            frm.Navigate(programPage);
            setActive(3);
        }
        private void uC_Button1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ischarging)
            {
                return;
            }
            frm.Navigate(helpPage);
            setActive(5);
        }
        /// <summary>
        /// Highlights exactly one of the four menu buttons; any other number leaves the highlight
        /// unchanged.
        /// </summary>
        private void setActive(int i)
        {
            switch (i)
            {
                case 1:
                    uC_BtnHome.setActive(true);
                    uC_BtnSystem.setActive(false);
                    uC_BtnProgram.setActive(false);
                    uC_BntHelp.setActive(false);
                    break;
                case 2:
                    uC_BtnHome.setActive(false);
                    uC_BtnSystem.setActive(true);
                    uC_BtnProgram.setActive(false);
                    uC_BntHelp.setActive(false);
                    break;
                case 3:
                    uC_BtnHome.setActive(false);
                    uC_BtnSystem.setActive(false);
                    uC_BtnProgram.setActive(true);
                    uC_BntHelp.setActive(false);
                    break;
                case 5:
                    uC_BtnHome.setActive(false);
                    uC_BtnSystem.setActive(false);
                    uC_BtnProgram.setActive(false);
                    uC_BntHelp.setActive(true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Does nothing without a connected device. Battery types 0 to 3 use layout 0 with the fit
        /// and fullscreen buttons at y=186, every other type layout 1 with them at y=30; binding,
        /// layout choice and clearing the plot follow the flag being raised.
        /// </summary>
        public void startCharging(int batetype)
        {
            if (!usbStatus)
            {
                return;
            }
            frm.Navigate(chargingPage);
            ischarging = true;
            chargingPage.startCharging();
            int which;
            if (batetype == 0 || batetype == 1 || batetype == 2 || batetype == 3)
            {
                which = 0;
                chargingPage.FitToView.Margin = new Thickness(369, 186, 0, 0);
                chargingPage.btn_fullscreen.Margin = new Thickness(474, 186, 0, 0);
            }
            else
            {
                which = 1;
                chargingPage.FitToView.Margin = new Thickness(369, 30, 0, 0);
                chargingPage.btn_fullscreen.Margin = new Thickness(474, 30, 0, 0);
            }
            chargingPage.bindData();
            chargingPage.ChangeHiden(which);
            chargingPage.clearpic();

        }
        /// <summary>
        /// Clears the charging flag so the menu works again and returns home; the button highlight
        /// is not changed here.
        /// </summary>
        public void endCharging()
        {
            ischarging = false;

            frm.Navigate(homePage);
        }

        /// <summary>
        /// Lets the port see every window message, including device change notices; it returns zero
        /// and never marks a message handled, so WPF still processes it.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            usb.ParseMessages(msg, wParam);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Polls the flag every millisecond for about 150 tries, at least about 150 ms since Sleep
        /// can last longer. On timeout it returns a one-byte {0} array, which is why callers check
        /// Length &gt; 1; on success it returns inPacket itself, so a later report overwrites what
        /// the caller holds.
        /// </summary>
        public static byte[] getUsbData()
        {
            int number = 0;
            while (true)
            {
                if (is_receiveData == true)
                {
                    lock (inPacket)
                    {
                        is_receiveData = false;
                        return inPacket;
                    }
                }
                number++;
                Thread.Sleep(1);
                if (number > 150)
                {
                    byte[] err = { 0 };
                    return err;
                }
            }

        }

        /// <summary>
        /// Returns false only when no device is connected or the port is not set up; a send that
        /// throws is shown in a message box and still returns true.
        /// </summary>
        public static bool SendUsbData(byte[] c)
        {
            if ((usbStatus == false) || (susb == null)||(susb.SpecifiedDevice == null))
                return false;
            try
            {
                // Lowering the flag before sending makes getUsbData wait for a report that arrives
                // after this request.
                if (is_receiveData == true)
                    is_receiveData = false;
                lock (susb.SpecifiedDevice)
                {
                    susb.SpecifiedDevice.SendData(c);
                }
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.ToString());
            }
            return true;
        }
        /// <summary>
        /// Sends only the first len bytes of c; c must hold at least len bytes, and this copy runs
        /// before the connection check.
        /// </summary>
        public static bool SendUsbData(byte[] c, int len)
        {
            byte[] b = new byte[len];
            for (int i = 0; i < len; i++)
            {
                b[i] = c[i];
            }
            if ((usbStatus == false) || (susb == null) || (susb.SpecifiedDevice == null))
                return false;
            try
            {
                if (is_receiveData == true)
                    is_receiveData = false;
                lock (susb.SpecifiedDevice)
                {
                    susb.SpecifiedDevice.SendData(b);
                }
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.ToString());
            }
            return true;
        }
        /// <summary>
        /// The buffer is cleared first so a shorter report leaves zeros rather than old bytes
        /// behind it; a report must not exceed 65 bytes.
        /// </summary>
        void usbOnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            lock (inPacket)
            {
                Array.Clear(inPacket, 0, inPacket.Length);
                for (int i = 0; i < args.data.Length; i++)
                {
                    inPacket[i] = args.data[i];
                }        
                is_receiveData = true;
            }
        }
        /// <summary>
        /// Any device arrival retries the connection; removal of other devices is ignored.
        /// </summary>
        void usbOnDeviceArrived(object sender, EventArgs e)
        {
            usbSendConnectData();
        }
        void usbOnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            usbStatus = false;
            lab_usb_status.Content = "USB  Not connected!";
            lab_usb_status.Foreground = Brushes.Red;

        }
        void usbOnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            usbStatus = true;
            lab_usb_status.Content = "USB  Connected!";
            lab_usb_status.Foreground = Brushes.Green;
        }
        void usbOnDeviceRemoved(object sender, EventArgs e)
        {
        }
        void usbOnDataSend(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs only while not connected. It sets the port's ids and probes for the device; after
        /// the first call it also reads currents (status feed), the cell code and the identity
        /// record (machine id). Any exception shows "Connecting" in white, and firstProbeDone is set only
        /// if no step threw or returned early.
        /// </summary>
        private void usbSendConnectData()
        {
            byte[] b = new byte[65] ;
            if (usbStatus == false)
            {
                try
                {
                    usb.ProductId = 1;
                    usb.VendorId = 0;
                    usb.CheckDevicePresent();

                    if (firstProbeDone == 1)
                    {
                        byte[] data;

                        DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_STATUS_FEED);
                        data = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_STATUS_FEED);
                        if (data.Length > 1)
                        {
                            // Currents are applied scaled by ten first, then applied again with
                            // data[4] unscaled if the cell code matches below.
                            homePage.ChgCurrent(data[4] / 10, data[5] / 10);
                            programPage.CurrentChange(data[4] / 10, data[5] / 10);
                        }

                        DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID);
                        byte[] data1 = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID);
                        if (data1.Length > 1)
                        {

                            if (data1[0] == '1' && data1[1] == '0' && data1[2] == '0'
                                && data1[3] == '0' && data1[4] == '6' && data1[5] == '9')
                            {
                                homePage.setMaxCellFlag = 1;
                                chargingPage.cell8Flag = 1;

                                programPage.cell8flag = 1;
                                if (data.Length > 1)
                                {
                                    homePage.ChgCurrent(data[4], data[5] / 10);
                                    programPage.CurrentChange(data[4], data[5] / 10);
                                }
                                programPage.cob_cell.Maximum = 8;
                                systemPage.cell8flag = 1;
                            }
                            else
                            {
                                homePage.setMaxCellFlag = 0;
                                chargingPage.cell8Flag = 0;

                                programPage.cell8flag = 0;
                                programPage.cob_cell.Maximum = 6;
                                systemPage.cell8flag = 0;
                               
                            }
                            homePage.setMaxCell();
                        }
                        // The machine-id command is sent again and its reply read as the 16-byte
                        // identity record; a failed send ends the call before firstProbeDone is set.
                        if (DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID) == false)
                            return;
                        b = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_MACHINE_ID);

                        if (b.Length > 1)
                        {
                            String hexString;
                            byte tmp = 0;
                            byte value = 0xFF;
                            String machine_id = "";
                            String core_id = "";
                            // machine_id is all 16 bytes as two-digit uppercase hex (32
                            // characters), core_id the first 11 (22 characters); tmp sums bytes 0
                            // to 14, wrapping at 256.
                            for (int i = 0; i < 16; i++)
                            {
                                if (i < 15)
                                {
                                    tmp += b[i];
                                }

                                //机器ID
                                hexString = b[i].ToString("X");
                                machine_id += hexString.PadLeft(2, '0');

                                if (i < 11)
                                {
                                    core_id += hexString.PadLeft(2, '0');
                                }

                            }
                            // Byte 15 must be the two's complement of that sum: bytes summing to
                            // 0x1234 give tmp=0x34, 0x34^0xFF=0xCB, plus 1 is 0xCC. Without a
                            // match the record is ignored and machine_info keeps its previous
                            // value.
                            int check = tmp ^ value;
                            check += 1;

                            if (check == b[15])
                            {
                                systemPage.machine_info = new Machine_info();
                                systemPage.machine_info.core_type = Encoding.ASCII.GetString(b, 0, 6);
                                systemPage.machine_info.upgrade_type = b[6];
                                systemPage.machine_info.is_encrypt = (b[7] == 1);
                                // Big-endian: b[8]=0x01 and b[9]=0x2C give 300.
                                systemPage.machine_info.customer_id = (b[8] * 256) + b[9];
                                systemPage.machine_info.language_id = b[10];
                                // Major plus hundredths: b[11]=1 and b[12]=5 give 1.05.
                                systemPage.machine_info.software_version = b[11] + b[12] / 100f;
                                systemPage.machine_info.hardware_version = b[13];
                                systemPage.machine_info.reserved = b[14];
                                systemPage.machine_info.mctype = b[14];
                                systemPage.machine_info.checksum = b[15];
                                systemPage.machine_info.machine_id = machine_id;
                                // core_type, set from the first six ASCII bytes above, ends up
                                // holding the hex core_id.
                                systemPage.machine_info.core_type = core_id;

                                // Versions below 1.02, such as 1.01, are shown as 1.02.
                                if (systemPage.machine_info.software_version < 1.02)
                                {
                                    systemPage.lb_version.Content = "1.02";
                                }
                                else
                                {
                                    systemPage.lb_version.Content = systemPage.machine_info.software_version.ToString("0.00");
                                }
                                // A record starting with exactly these six bytes sets
                                // updateversions to 1 on the system page; any other sets 0.
                                if (b[0] == 0x36 && b[1] == 0x78 && b[2] == 0x38
                            && b[3] == 0x30 && b[4] == 0x2b && b[5] == 0x00)
                                {
                                    systemPage.updateversions = 1;
                                }
                                else
                                {
                                    systemPage.updateversions = 0;
                                }

                            }
                        }
                        else
                        {
                            // A timed-out identity reply clears the system page's machine info.
                            systemPage.machine_info = null;
                        }
                    }
                    firstProbeDone = 1;
                }
                catch (Exception e)
                {

                    lab_usb_status.Content = "USB  Connecting……";
                    lab_usb_status.Foreground = Brushes.White;
                }
            }
        }

        /// <summary>
        /// Joins decimal byte values with commas: {1, 20, 255} gives "1,20,255", and an empty array
        /// gives "".
        /// </summary>
        public string arrayToString(byte[] strArray)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < strArray.Length; i++)
            {
                if (i > 0)
                    sb.Append(",");
                sb.Append(strArray[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hovering swaps the logo image; leaving restores it.
        /// </summary>
        private void image1_MouseEnter(object sender, MouseEventArgs e)
        {
            image1.Source = new BitmapImage(new Uri("pack://application:,,,/images/logo_over.png"));
        }

        private void image1_MouseLeave(object sender, MouseEventArgs e)
        {
            image1.Source = new BitmapImage(new Uri("pack://application:,,,/images/logo.png"));
        }
        /// <summary>
        /// Selects charge model id on the home page, then shows Home and highlights its button.
        /// </summary>
        public void chageHomeChagedata(int id)
        {
            homePage.all_charge_model_Selection(id);
            frm.Navigate(homePage);
            setActive(1);
        }

        /// <summary>
        /// Opens the maker's website in a new browser process.
        /// </summary>
        private void image1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("IEXPLORE.EXE", "http://www.vendor.example");
        }

    }



}
