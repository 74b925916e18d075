/*
 * Hosts the charger's pages in one frame and carries all USB traffic with the device.
 * Window_Loaded opens the HID port, hooks window messages so plug and unplug events reach it,
 * builds the four pages and asks the device for its state, opening the charging page if the
 * reply's first byte is 1. Static members form a blocking request and reply channel: SendUsbData
 * writes to the device and getUsbData polls the shared inPacket, which usbOnDataRecieved fills.
 * usbStatus and ischarging gate which sends and page changes are allowed.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UsbLibrary;

namespace ChargeMaster
{
    public partial class MainWindow : Window
    {
        private PageHome homePage;
        private PageSystem systemPage;
        private PageProgrom programPage;
        private PageCharging chargingPage;
        /// <summary>
        /// Set only by startCharging and endCharging; while true, Home shows the charging page and
        /// the System and Program buttons do nothing.
        /// </summary>
        public bool ischarging;
        private UsbHidPort usb;
        private string homePageKey = "homepage";
        private string systemPageKey = "systempage";
        private string programPageKey = "progrompage";
        private string chargingPageKey = "charging";

        /// <summary>
        /// Static so the static send and poll methods can be called without an instance; set and
        /// cleared only by the specified-device arrival and removal handlers.
        /// </summary>
        public static bool usbStatus = false;
        /// <summary>
        /// Set when a packet lands in inPacket and cleared when getUsbData takes it or a new send
        /// begins, so each poll sees only a reply that came after the latest send.
        /// </summary>
        public static bool is_receiveData = false;
        /// <summary>
        /// Null until Window_Loaded runs, and both SendUsbData overloads return false until then.
        /// </summary>
        public static UsbHidPort susb = null;
        private static byte[] inPacket = new byte[65];

        public MainWindow()
        {
            InitializeComponent();
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/images/background.png"));
            brush.Stretch = Stretch.Fill;
            this.Background = brush;
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void image2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The window handle and HwndSource exist only once the window is shown, which is why port
        /// setup is here and not in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            usb = new UsbHidPort();
            susb = usb;
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            IntPtr handle = new WindowInteropHelper(this).Handle;
            usb.RegisterHandle(handle);
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(WndProc));
            }
            usb.OnSpecifiedDeviceArrived += new EventHandler(usbOnSpecifiedDeviceArrived);
            usb.OnSpecifiedDeviceRemoved += new EventHandler(usbOnSpecifiedDeviceRemoved);
            usb.OnDeviceArrived += new EventHandler(usbOnDeviceArrived);
            usb.OnDeviceRemoved += new EventHandler(usbOnDeviceRemoved);
            usb.OnDataRecieved += new DataRecievedEventHandler(usbOnDataRecieved);
            usb.OnDataSend += new EventHandler(usbOnDataSend);
            // The connect attempt comes before the state query so that usbStatus can already be
            // true when the device is asked.
            usbSendConnectData();

            homePage = new PageHome();
            frm.Resources.Add(homePageKey, homePage);
            homePage.ParentWindow = this;
            frm.Navigate(homePage);

            systemPage = new PageSystem();
            frm.Resources.Add(systemPageKey, systemPage);
            systemPage.ParentWindow = this;

            programPage = new PageProgrom();
            frm.Resources.Add(programPageKey, programPage);
            programPage.ParentWindow = this;

            chargingPage = new PageCharging();
            frm.Resources.Add(chargingPageKey, chargingPage);
            chargingPage.ParentWindow = this;

            // The reply's first byte picks the page: 1 opens charging with bytes 1 and 3 passed to
            // the home page's charge model; 2, 3 and 4 open home, and 4 first sends another byte.
            // Any other value, or a one-byte timeout reply, leaves the home page shown above.
            DealtransferData.sendData((byte)95);
            byte[] data = DealtransferData.getData(95);
            if (data.Length > 1)
            {
                if (data[0] == 1)
                {
                    frm.Navigate(chargingPage);
                    ischarging = true;
                    homePage.setChargeModel(Convert.ToInt16(data[1]), Convert.ToInt16(data[3]));
                    chargingPage.startCharging();
                    return;
                }
                if (data[0] == 2)
                {
                    frm.Navigate(homePage);
                    return;
                }
                if (data[0] == 3)
                {
                    frm.Navigate(homePage);
                    return;
                }
                if (data[0] == 4)
                {
                    DealtransferData.sendData((byte)254);
                    frm.Navigate(homePage);
                }
            }
        }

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

        /// <summary>
        /// Highlights exactly one of the three tab buttons; a value other than 1, 2 or 3 changes
        /// nothing.
        /// </summary>
        private void setActive(int i)
        {
            switch (i)
            {
                case 1:
                    uC_BtnHome.setActive(true);
                    uC_BtnSystem.setActive(false);
                    uC_BtnProgram.setActive(false);
                    break;
                case 2:
                    uC_BtnHome.setActive(false);
                    uC_BtnSystem.setActive(true);
                    uC_BtnProgram.setActive(false);
                    break;
                case 3:
                    uC_BtnHome.setActive(false);
                    uC_BtnSystem.setActive(false);
                    uC_BtnProgram.setActive(true);
                    break;
            }
        }

        /// <summary>
        /// Does nothing while the device is not connected, so ischarging stays false and the tabs
        /// stay free.
        /// </summary>
        public void startCharging()
        {
            if (usbStatus)
            {
                frm.Navigate(chargingPage);
                ischarging = true;
                chargingPage.startCharging();
            }
        }

        public void endCharging()
        {
            ischarging = false;
            frm.Navigate(homePage);
        }

        /// <summary>
        /// Every window message goes to the port so it can spot device changes; returning zero with
        /// handled left false lets WPF still process the message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            usb.ParseMessages(msg, wParam);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Polls about once a millisecond for 151 tries (attempts 0 to 150), so a missing reply
        /// costs at least about 151 ms. On timeout it returns a one-element array holding 0, which
        /// callers tell apart from a real packet by Length; a real reply is the shared 65-byte
        /// buffer itself, which the next received packet overwrites.
        /// </summary>
        public static byte[] getUsbData()
        {
            int attempts = 0;
            byte[] empty = new byte[1];
            empty[0] = 0;
            do
            {
                if (is_receiveData)
                {
                    lock (inPacket)
                    {
                        is_receiveData = false;
                        return inPacket;
                    }
                }
                attempts++;
                Thread.Sleep(1);
            } while (attempts <= 150);
            return empty;
        }

        /// <summary>
        /// Clearing the flag first drops any packet left over from before, so getUsbData waits for
        /// the reply to this send. Returns false only when no connected device is available; a
        /// SendData exception is shown in a message box.
        /// </summary>
        public static bool SendUsbData(byte[] data)
        {
            if (usbStatus && susb != null && susb.SpecifiedDevice != null)
            {
                try
                {
                    if (is_receiveData)
                    {
                        is_receiveData = false;
                    }
                    lock (susb.SpecifiedDevice)
                    {
                        susb.SpecifiedDevice.SendData(data);
                    }
                }
                catch (Exception ex)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.ToString());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends only the first len bytes of data, copied into a new array; len must not exceed
        /// data.Length or the copy throws.
        /// </summary>
        public static bool SendUsbData(byte[] data, int len)
        {
            byte[] buffer = new byte[len];
            for (int index = 0; index < len; index++)
            {
                buffer[index] = data[index];
            }
            if (usbStatus && susb != null && susb.SpecifiedDevice != null)
            {
                try
                {
                    if (is_receiveData)
                    {
                        is_receiveData = false;
                    }
                    lock (susb.SpecifiedDevice)
                    {
                        susb.SpecifiedDevice.SendData(buffer);
                    }
                }
                catch (Exception ex)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.ToString());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the buffer before copying so bytes from a longer earlier packet do not remain; a
        /// packet longer than 65 bytes would throw inside the copy loop.
        /// </summary>
        private void usbOnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            lock (inPacket)
            {
                Array.Clear(inPacket, 0, inPacket.Length);
                for (int index = 0; index < args.data.Length; index++)
                {
                    inPacket[index] = args.data[index];
                }
                is_receiveData = true;
            }
        }

        private void usbOnDeviceArrived(object sender, EventArgs e)
        {
            usbSendConnectData();
        }

        private void usbOnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            usbStatus = false;
            lab_usb_status.Content = "USB  Not connected!";
            lab_usb_status.Foreground = Brushes.Red;
        }

        private void usbOnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            usbStatus = true;
            lab_usb_status.Content = "USB  Connected!";
            lab_usb_status.Foreground = Brushes.Green;
        }

        private void usbOnDeviceRemoved(object sender, EventArgs e)
        {
        }

        private void usbOnDataSend(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs only while disconnected. If CheckDevicePresent throws, the status label shows that
        /// a connection is still being sought.
        /// </summary>
        private void usbSendConnectData()
        {
            if (!usbStatus)
            {
                try
                {
                    usb.ProductId = 1;
                    usb.VendorId = 0;
                    usb.CheckDevicePresent();
                }
                catch (Exception)
                {
                    lab_usb_status.Content = "USB  Connecting……";
                    lab_usb_status.Foreground = Brushes.White;
                }
            }
        }

        /// <summary>
        /// Joins byte values with commas and no spaces, e.g. {1, 20, 3} gives "1,20,3"; an empty
        /// array gives an empty string.
        /// </summary>
        public string arrayToString(byte[] strArray)
        {
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < strArray.Length; index++)
            {
                if (index > 0)
                {
                    builder.Append(",");
                }
                builder.Append(strArray[index].ToString());
            }
            return builder.ToString();
        }

        private void image1_MouseEnter(object sender, MouseEventArgs e)
        {
            image1.Source = new BitmapImage(new Uri("pack://application:,,,/images/logo_over.png"));
        }

        private void image1_MouseLeave(object sender, MouseEventArgs e)
        {
            image1.Source = new BitmapImage(new Uri("pack://application:,,,/images/logo.png"));
        }

        /// <summary>
        /// Applies a charge model selection on the home page, then shows that page with the Home
        /// tab highlighted, whatever ischarging holds.
        /// </summary>
        public void chageHomeChagedata(int id)
        {
            homePage.all_charge_model_Selection(id);
            frm.Navigate(homePage);
            setActive(1);
        }
    }
}
