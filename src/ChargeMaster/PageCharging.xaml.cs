/*
 * Polls a charger from a background thread, decodes each reply into charge readings and shows them
 * on this WPF page as labels, a per-cell voltage list and time-series plots. startCharging
 * launches Simulation. Simulation sends the take-data command and stores the reply in the shared
 * inPacket buffer. Depending on the reply's first byte, it either marshals bindData onto the UI
 * thread or shows a status message once and stops polling. bindData decodes inPacket through
 * dealchargedata, appends one point per new charge second to four data sources, each drawn by two
 * plotters, and refreshes the labels. BateTypeFlag decides whether the view handlers reveal
 * plotters 1–4 or 5–8, and shownPlotter records the visible one for the fit and full-screen
 * buttons.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace ChargeMaster
{
    /// <summary>
    /// Interaction logic for PageCharging.xaml
    /// </summary>
    public partial class PageCharging : Page
    {
        /// <summary>
        /// Current curve in amps against charge seconds. Both plotter and plotter5 draw this one
        /// source, so a single append updates both.
        /// </summary>
        ObservableDataSource<System.Windows.Point> currentSource;
        ObservableDataSource<System.Windows.Point> voltageSource;
        ObservableDataSource<System.Windows.Point> capacitySource;
        ObservableDataSource<System.Windows.Point> temperatureSource;
        //The graph display parameter

        private MainWindow parentWindow;
        /// <summary>
        /// Polling thread running Simulation. startCharging creates a new one only when none exists
        /// or the previous one has ended, so repeated starts never run two pollers at once.
        /// </summary>
        private Thread simThread;
        /// <summary>
        /// Latest reply from the charger. The polling thread writes it, and dealchargedata reads it
        /// on the UI thread. Dispatcher.Invoke is synchronous, so the poller waits until bindData
        /// has finished reading.
        /// </summary>
        private byte[] inPacket = new byte[65];
        /// <summary>
        /// Highest ChargeTimer value already plotted. bindData appends only when a reading's timer
        /// exceeds it, so repeated replies for the same second add no duplicate points.
        /// </summary>
        int timer = 0;

        /// <summary>
        /// Counts consecutive zero inputs to Get_5_Average; count_v does the same for
        /// Get_5_AverageV.
        /// </summary>
        int count_c;
        //Dispose current count

        int count_v;

        /// <summary>
        /// A value of 1 selects plotters 5–8 and hides label1; 0 selects plotters 1–4. ChangeHiden
        /// sets it, and so does bindData from the battery type text.
        /// </summary>
        int BateTypeFlag = 0;
        /// <summary>
        /// al and alv hold the sliding windows of up to five values averaged by Get_5_Average and
        /// Get_5_AverageV.
        /// </summary>
        ArrayList al = new ArrayList();
        ArrayList alv = new ArrayList();
        ArrayList alc = new ArrayList();
        ArrayList alt = new ArrayList();
        /// <summary>
        /// Stays 0 until the first plotted reading picks a default plotter. Every view click sets
        /// it to 1 so that bindData never overrides the user's choice.
        /// </summary>
        int piccount = 0;

        /// <summary>
        /// When 1, dealchargedata reads cells 7 and 8 from the reply; otherwise both are reported
        /// as 0.
        /// </summary>
        public int cell8Flag = 0;

        public PageCharging()
        {
            InitializeComponent();
            // Each source is shown on the plotters whose axis titles name it.
            currentSource = new ObservableDataSource<System.Windows.Point>();
            voltageSource = new ObservableDataSource<System.Windows.Point>();
            capacitySource = new ObservableDataSource<System.Windows.Point>();
            temperatureSource = new ObservableDataSource<System.Windows.Point>();
            plotter.AddLineGraph(currentSource);
            plotter5.AddLineGraph(currentSource);
            plotter2.AddLineGraph(voltageSource);
            plotter6.AddLineGraph(voltageSource);
            plotter3.AddLineGraph(capacitySource);
            plotter7.AddLineGraph(capacitySource);
            plotter4.AddLineGraph(temperatureSource);
            plotter8.AddLineGraph(temperatureSource);
        }

        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        /// <summary>
        /// Number (1–8) of the plotter currently visible, or 0 before any has been chosen;
        /// FitToView_Click and btn_fullscreen_Click dispatch on it.
        /// </summary>
        int shownPlotter = 0;
        /// <summary>
        /// Stores the battery-type flag and shows the current plot of that set: plotter5 when the
        /// flag is 1, plotter for any other value. Each choice also refits the plot and toggles
        /// label1.
        /// </summary>
        public void ChangeHiden(int a)
        {
            BateTypeFlag = a;

            if (BateTypeFlag == 1)
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Visible;

                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;

                label1.Visibility = Visibility.Collapsed;

                shownPlotter = 5;
                plotter5.FitToView();
            }
            else
            {
                plotter.Visibility = Visibility.Visible;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Collapsed;

                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;

                label1.Visibility = Visibility.Visible;

                shownPlotter = 1;
                plotter.FitToView();
            }
        }  

        /// <summary>
        /// Fetches a fresh reply and reports it by its first byte: 2 is a generic error, 3 is
        /// completion, and 4 carries a specific code. Any other value, or a reply of length 1 or
        /// less, shows nothing. The message boxes are modal, so the caller waits until they are
        /// closed.
        /// </summary>
        private void showErrInfo()
        {
            DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_TAKE_DATA);
            inPacket = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_TAKE_DATA);

            if (inPacket.Length > 1)
            {
                if (inPacket[0] == 2)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Err");
                }
                else if (inPacket[0] == 3)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Charge Complete");
                }
                else if (inPacket[0] == 4)
                {
                    // Builds a big-endian code from bytes 1 and 2. For example, bytes 0x05, 0x00
                    // give 5*256+0 = 0x0500, "OVER TIME LIMIT"; bytes 0x00, 0x0e give 0x0e, "NO
                    // BATTERY". Codes not listed fall to the default message.
                    int errorCode = inPacket[1] * 256 + inPacket[2];

                    switch (errorCode)
                    {
                        case 0x0100: Xceed.Wpf.Toolkit.MessageBox.Show("INT.TEMP TOO HI"); break;
                        case 0x0200: Xceed.Wpf.Toolkit.MessageBox.Show("EXT.TEMP TOO HI"); break;
                        case 0x0300: Xceed.Wpf.Toolkit.MessageBox.Show("DC IN TOO LOW"); break;
                        case 0x0400: Xceed.Wpf.Toolkit.MessageBox.Show("DC IN TOO HI"); break;
                        case 0x0500: Xceed.Wpf.Toolkit.MessageBox.Show("OVER TIME LIMIT"); break;
                        case 0x0600: Xceed.Wpf.Toolkit.MessageBox.Show("OVER CHARGE CAPACITY LIMIT"); break;
                        case 0x0700: Xceed.Wpf.Toolkit.MessageBox.Show("REVERSE POLARITY"); break;
                        case 0x0800: Xceed.Wpf.Toolkit.MessageBox.Show("CONTROL FAIL"); break;
                        case 0x0900: Xceed.Wpf.Toolkit.MessageBox.Show("BREAK DWN!"); break;
                        case 0x1000: Xceed.Wpf.Toolkit.MessageBox.Show("INPUT FAIL"); break;
                        case 0x0b: Xceed.Wpf.Toolkit.MessageBox.Show("CONNECTION BREAK"); break;
                        case 0x0c: Xceed.Wpf.Toolkit.MessageBox.Show("CELL ERROR VOLTAGE INVALID"); break;
                        case 0x0d: Xceed.Wpf.Toolkit.MessageBox.Show("BALANCE CONNECT ERROR"); break; 
                        case 0x0e: Xceed.Wpf.Toolkit.MessageBox.Show("NO BATTERY"); break;
                        case 0x0f: Xceed.Wpf.Toolkit.MessageBox.Show("CELL NUMBER INCORRECT!"); break;
                        case 0x10: Xceed.Wpf.Toolkit.MessageBox.Show("CONNECT ERROR CHECK MAIN PORT"); break;
                        case 0x11: Xceed.Wpf.Toolkit.MessageBox.Show("BATTERY WAS FULL"); break;
                        case 0x12: Xceed.Wpf.Toolkit.MessageBox.Show("NOT NEED CHARGE"); break;
                        case 0x13: Xceed.Wpf.Toolkit.MessageBox.Show("CELL ERROR HIGH VOLTAGE"); break;
                        case 0x14: Xceed.Wpf.Toolkit.MessageBox.Show("CONNECTION BREAK"); break;
                        case 0x15: Xceed.Wpf.Toolkit.MessageBox.Show("CONNECTION BREAK"); break; 
                        case 0x16: Xceed.Wpf.Toolkit.MessageBox.Show("CONNECTION BREAK"); break; 
                        default: Xceed.Wpf.Toolkit.MessageBox.Show("THE OTHER ERROR !"); break;
                    }
                }
            }
        }
        /// <summary>
        /// Polling loop body for simThread. It waits 200 ms, then keeps requesting data. Status 1
        /// refreshes the page and sleeps 400 ms. Status 2, 3 or 4 shows a message and ends the
        /// thread. Any other status loops again at once without sleeping.
        /// </summary>
        private void Simulation()
        {
            Thread.Sleep(200);
            while (true)
            {
                DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_TAKE_DATA);
                inPacket = DealtransferData.getData(DealtransferData.CMD_PHONE_TO_MCU_TAKE_DATA);

                if (inPacket[0] == 2 || inPacket[0] == 3 || inPacket[0] == 4)
                {
                    // On the polling thread CheckAccess is false, so the Invoke branch runs and
                    // blocks until showErrInfo, including its message box, returns.
                    if (this.Dispatcher.CheckAccess())
                        showErrInfo();
                    else
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => { showErrInfo(); }));

                    // Leaving the loop ends the thread, so a later startCharging sees IsAlive
                    // false and starts a new poller.
                    break;
                }
                else if (inPacket[0] == 1)
                {
                    if (this.Dispatcher.CheckAccess())
                        this.bindData();
                    else
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => { this.bindData(); }));

                    // Paces screen updates to at most one per 400 ms plus the time the exchange
                    // takes.
                    Thread.Sleep(400);
                }
            }
        }

        #region 清空图形
        /// <summary>
        /// Empties the cell voltage list by binding a new, empty collection.
        /// </summary>
        public void clearpic()
        {
            ObservableCollection<ReptClass> lstbox = new ObservableCollection<ReptClass>();

            lstbox.Clear();

            LSRept.ItemsSource = lstbox;
        }
        #endregion

        /// <summary>
        /// Applies the reading decoded from inPacket. Graph points, the cell list and the default
        /// plotter change only for a reading whose ChargeTimer is positive and above the last
        /// plotted value. The labels at the end refresh on every call.
        /// </summary>
        public void bindData()
        {
            ChargeInfo cm = dealchargedata();

            // Example: with timer at 10, readings of 10 and then 11 plot only the 11; a reading of
            // 0 plots nothing.
            if (cm.ChargeTimer > 0 && cm.ChargeTimer > timer)
            {
                timer = cm.ChargeTimer;

                // At second 1, an origin point is added first so each curve starts at (0,0).
                // dealchargedata has already cleared the sources and reset timer for this reading.
                if (timer == 1)
                {
                    Point point1 = new Point(0, 0);
                    currentSource.AppendAsync(Dispatcher, point1);
                    voltageSource.AppendAsync(Dispatcher, point1);
                    capacitySource.AppendAsync(Dispatcher, point1);
                    temperatureSource.AppendAsync(Dispatcher, point1);
                }

                #region 添加图形

                #region 充电电流
                // Divides by 1000 and rounds to two decimals to match the "A" label; for example,
                // 1234 becomes 1.23.
                Point point = new Point(timer, Math.Round(cm.Current * 1.0 / 1000, 2));
                currentSource.AppendAsync(Dispatcher, point);
                #endregion

                #region 充电电压
                Point point2 = new Point(timer, Math.Round(cm.OutVoltage * 1.0 / 1000, 2));
                voltageSource.AppendAsync(Dispatcher, point2);
                #endregion

                #region 充电电量
                // Capacity and temperature are plotted as their raw values, without scaling.
                Point point3 = new Point(timer, Math.Round(cm.ChargeMah * 1.0, 2));
                capacitySource.AppendAsync(Dispatcher, point3);
                #endregion

                #region 充电温度
                Point point4 = new Point(timer, Math.Round(cm.ExtTemp * 1.0, 2));
                temperatureSource.AppendAsync(Dispatcher, point4);
                #endregion

                #endregion

                #region 电压信息

                //////电压信息
                ObservableCollection<ReptClass> reptcollect = new ObservableCollection<ReptClass>();
                // If the battery type text contains nimh, nicd or pb (ignoring case), the list is
                // left empty and the flag becomes 1. Any other type lists eight cells and sets the
                // flag to 0.
                if (PageHome.batttype.ToLower().Contains("nimh") || PageHome.batttype.ToLower().Contains("nicd") || PageHome.batttype.ToLower().Contains("pb"))
                {
                    reptcollect.Clear();
                    BateTypeFlag = 1;
                }
                else
                {
                    reptcollect.Add(GetReptClass(cm.CELL1, 1));
                    reptcollect.Add(GetReptClass(cm.CELL2, 2));
                    reptcollect.Add(GetReptClass(cm.CELL3, 3));
                    reptcollect.Add(GetReptClass(cm.CELL4, 4));
                    reptcollect.Add(GetReptClass(cm.CELL5, 5));
                    reptcollect.Add(GetReptClass(cm.CELL6, 6));

                    reptcollect.Add(GetReptClass(cm.CELL7, 7));
                    reptcollect.Add(GetReptClass(cm.CELL8, 8));

                    BateTypeFlag = 0;
                }
                // A new collection is bound on each plotted reading, replacing the whole list
                // rather than editing items.
                LSRept.ItemsSource = reptcollect;
                #endregion

                // Runs once, on the first plotted reading after load, and picks the default
                // plotter for the flag just set, the same way ChangeHiden does.
                if (piccount == 0)
                {
                    piccount = 1;

                    if (BateTypeFlag == 1)
                    {
                        plotter.Visibility = Visibility.Collapsed;
                        plotter2.Visibility = Visibility.Collapsed;
                        plotter3.Visibility = Visibility.Collapsed;
                        plotter4.Visibility = Visibility.Collapsed;
                        plotter5.Visibility = Visibility.Visible;

                        plotter6.Visibility = Visibility.Collapsed;
                        plotter7.Visibility = Visibility.Collapsed;
                        plotter8.Visibility = Visibility.Collapsed;

                        label1.Visibility = Visibility.Collapsed;

                        shownPlotter = 5;
                        plotter5.FitToView();
                    }
                    else
                    {
                        plotter.Visibility = Visibility.Visible;
                        plotter2.Visibility = Visibility.Collapsed;
                        plotter3.Visibility = Visibility.Collapsed;
                        plotter4.Visibility = Visibility.Collapsed;
                        plotter5.Visibility = Visibility.Collapsed;

                        plotter6.Visibility = Visibility.Collapsed;
                        plotter7.Visibility = Visibility.Collapsed;
                        plotter8.Visibility = Visibility.Collapsed;

                        label1.Visibility = Visibility.Visible;

                        shownPlotter = 1;
                        plotter.FitToView();
                    }
                }
            }

            #region 电池的信息

            // These labels use the current reading even when it added no graph point.
            lb_capablitity.Content = cm.ChargeMah.ToString() + " mAh";
            lb_time.Content = cm.ChargeTimer.ToString() + " S";
            lb_voltage.Content = (cm.OutVoltage * 1.0 / 1000).ToString("0.00") + " V";
            lb_current.Content = (cm.Current * 1.0 / 1000).ToString("0.00") + " A";

            // An external temperature of 0 is displayed as dashes instead of a value.
            if (cm.ExtTemp == 0)
            {
                lb_extt.Content = "------";
            }
            else
            {
                lb_extt.Content = cm.ExtTemp.ToString() + "℃";
            }

            lb_intt.Content = cm.IntTemp.ToString() + "℃";
            #endregion
        }
        public void clearlistbox()
        {

            ObservableCollection<ReptClass> reptcollect = new ObservableCollection<ReptClass>();
            reptcollect.Clear();
        }
        /// <summary>
        /// Turns a raw cell reading into a list row. Readings below 2500 become 0 and show as a
        /// green 0.00. For example, 2800 shows as 2.80 in yellow, 3700 as 3.70 in green, and 4300
        /// as 4.30 in red. After the clamp a value is either 0 or at least 2500, so the "&gt; 500"
        /// test only excludes 0.
        /// </summary>
        private ReptClass GetReptClass(int Voltage, int i)
        {

            ReptClass c1 = null;
            if (Voltage < 2500)
                Voltage = 0;

            c1 = new ReptClass
            {
                color = Brushes.Green,
                voltage = Math.Round(Voltage * 1.0 / 1000, 2),
                cell = "Cell " + i,
            };
            if ((Voltage) < 3000 && Voltage > 500)
                c1.color = Brushes.Yellow;
            else if (Voltage > 4250)
                c1.color = Brushes.Red;


            return c1;
        }
        /// <summary>
        /// Starts or reuses the poller, clears all four curves, resets timer so the next new second
        /// is plotted, and shows the battery type and option from PageHome.
        /// </summary>
        public void startCharging()
        {
            if (simThread == null)
            {
                simThread = new Thread(new ThreadStart(Simulation));
                simThread.IsBackground = true;
                simThread.Start();
            }
            else
                if (!simThread.IsAlive)
                {
                    simThread = new Thread(new ThreadStart(Simulation));
                    simThread.IsBackground = true;
                    simThread.Start();
                }

            currentSource.Collection.Clear();
            voltageSource.Collection.Clear();
            capacitySource.Collection.Clear();
            temperatureSource.Collection.Clear();
            timer = 0;
            lab_type.Content = PageHome.batttype;
            lab_model.Content = PageHome.battoption;
        }

        /// <summary>
        /// Sends the stop command, replaces the reply buffer with zeroes, aborts the poller and
        /// hands back to the parent window. simThread is used without a null check, so
        /// startCharging must have run first.
        /// </summary>
        private void btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_STOP_CHARGER);
            inPacket = new byte[65];
            simThread.Abort();
            parentWindow.endCharging();
            for (i = 0; i <= 30; i++)
            {
                inPacket[i] = 0;
            }
        }

        /// <summary>
        /// Decodes inPacket as follows. Byte 0 is the work state. Big-endian pairs follow: capacity
        /// (1–2), timer (3–4), output voltage (5–6) and current (7–8). Bytes 9 and 10 are
        /// single-byte external and internal temperatures. Bytes 11–12 hold impedance and bytes
        /// 13–24 hold cells 1–6. Cells 7–8 come from bytes 25–28 only when cell8Flag is 1.
        /// </summary>
        private ChargeInfo dealchargedata()
        {
            ChargeInfo cm = new ChargeInfo();
            int index = 0;
            cm.workState = inPacket[index++];
            // C# evaluates operands left to right, so the first index++ reads the high byte; for
            // example, 0x01, 0x2C gives 1*256+44 = 300.
            cm.ChargeMah = inPacket[index++] * 256 + inPacket[index++];
            cm.ChargeTimer = inPacket[index++] * 256 + inPacket[index++];
            cm.OutVoltage = inPacket[index++] * 256 + inPacket[index++];
            cm.Current = inPacket[index++] * 256 + inPacket[index++];
            cm.ExtTemp = inPacket[index++];
            cm.IntTemp = inPacket[index++];
            cm.Intimpedance = inPacket[index++] * 256 + inPacket[index++];

            cm.CELL1 = inPacket[index++] * 256 + inPacket[index++];
            cm.CELL2 = inPacket[index++] * 256 + inPacket[index++];
            cm.CELL3 = inPacket[index++] * 256 + inPacket[index++];
            cm.CELL4 = inPacket[index++] * 256 + inPacket[index++];
            cm.CELL5 = inPacket[index++] * 256 + inPacket[index++];
            cm.CELL6 = inPacket[index++] * 256 + inPacket[index++];

            if (cell8Flag == 1)
            {
                cm.CELL7 = inPacket[index++] * 256 + inPacket[index++];
                cm.CELL8 = inPacket[index++] * 256 + inPacket[index++];
            }
            else
            {
                cm.CELL7 = 0;
                cm.CELL8 = 0;
            }

            index++;
            index++;

            // A timer of 1 marks a new charge, so old curves are dropped and timer reset to let
            // bindData redraw from the origin.
            if (cm.ChargeTimer == 1)
            {
                currentSource.Collection.Clear();
                voltageSource.Collection.Clear();
                capacitySource.Collection.Clear();
                temperatureSource.Collection.Clear();
                timer = 0;
            }
            return cm;
        }

        /// <summary>
        /// Shows the voltage plot of the active set: plotter6 when the flag is 1, otherwise
        /// plotter2. Setting piccount keeps bindData from switching the view back.
        /// </summary>
        private void lb_view_Voltage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            piccount = 1;

            if (BateTypeFlag == 1)
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Collapsed;
                plotter6.Visibility = Visibility.Visible;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;

                shownPlotter = 6;
                plotter6.FitToView();
                return;
            }

            plotter.Visibility = Visibility.Collapsed;
            plotter2.Visibility = Visibility.Visible;
            plotter3.Visibility = Visibility.Collapsed;
            plotter4.Visibility = Visibility.Collapsed;
            plotter5.Visibility = Visibility.Collapsed;
            plotter6.Visibility = Visibility.Collapsed;
            plotter7.Visibility = Visibility.Collapsed;
            plotter8.Visibility = Visibility.Collapsed;

            shownPlotter = 2;
            plotter2.FitToView();
        }

        /// <summary>
        /// Shows the current plot of the active set, plotter5 or plotter, without changing label1.
        /// </summary>
        private void lb_view_Current_MouseUp(object sender, MouseButtonEventArgs e)
        {
            piccount = 1;
            if (BateTypeFlag == 1)
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Visible;

                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;

                shownPlotter = 5;
                plotter5.FitToView();
            }
            else
            {
                plotter.Visibility = Visibility.Visible;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Collapsed;

                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;

                shownPlotter = 1;
                plotter.FitToView();
            }
        }

        /// <summary>
        /// Shows the capacity plot of the active set, plotter7 or plotter3.
        /// </summary>
        private void lb_view_Capacity_MouseUp(object sender, MouseButtonEventArgs e)
        {
            piccount = 1;

            if (BateTypeFlag == 1)
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Collapsed;
                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Visible;
                plotter8.Visibility = Visibility.Collapsed;
                shownPlotter = 7;
                plotter7.FitToView();
            }
            else
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Visible;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Collapsed;
                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;
                shownPlotter = 3;
                plotter3.FitToView();
            }
        }

        /// <summary>
        /// Shows the temperature plot of the active set, plotter8 or plotter4.
        /// </summary>
        private void lb_view_Battemp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            piccount = 1;
            if (BateTypeFlag == 1)
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Collapsed;
                plotter5.Visibility = Visibility.Collapsed;
                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Visible;
                shownPlotter = 8;
                plotter8.FitToView();
            }
            else
            {
                plotter.Visibility = Visibility.Collapsed;
                plotter2.Visibility = Visibility.Collapsed;
                plotter3.Visibility = Visibility.Collapsed;
                plotter4.Visibility = Visibility.Visible;
                plotter5.Visibility = Visibility.Collapsed;
                plotter6.Visibility = Visibility.Collapsed;
                plotter7.Visibility = Visibility.Collapsed;
                plotter8.Visibility = Visibility.Collapsed;
                shownPlotter = 4;
                plotter4.FitToView();
            }
        }

        /// <summary>
        /// Refits only the visible plotter; a shownPlotter of 0 does nothing.
        /// </summary>
        private void FitToView_Click(object sender, RoutedEventArgs e)
        {
            switch (shownPlotter)
            {
                case 1: plotter.FitToView(); break;
                case 2: plotter2.FitToView(); break;
                case 3: plotter3.FitToView(); break;
                case 4: plotter4.FitToView(); break;
                case 5: plotter5.FitToView(); break;
                case 6: plotter6.FitToView(); break;
                case 7: plotter7.FitToView(); break;
                case 8: plotter8.FitToView(); break;
                default: break;

            }
        }

        /// <summary>
        /// Opens a modal full-screen view of the same source the visible plotter draws. The parent
        /// window is hidden until the dialog closes. Any value outside 1–7, including 0 before a
        /// selection, falls to the temperature branch.
        /// </summary>
        private void btn_fullscreen_Click(object sender, RoutedEventArgs e)
        {
            FullScreen fullscreen;
            if (shownPlotter == 1)
            {
                fullscreen = new FullScreen(currentSource, "Current(A)");
                fullscreen.Title = "Current";
            }
            else if (shownPlotter == 2)
            {
                fullscreen = new FullScreen(voltageSource, "Voltage(V)");
                fullscreen.Title = "Voltage";
            }
            else if (shownPlotter == 3)
            {
                fullscreen = new FullScreen(capacitySource, "Capacity(mAh)");
                fullscreen.Title = "Capacity";
            }
            else if (shownPlotter == 4)
            {
                fullscreen = new FullScreen(temperatureSource, "Battery.Temperature(℃)");
                fullscreen.Title = "Battery.Temperature";
            }
            else if (shownPlotter == 5)
            {
                fullscreen = new FullScreen(currentSource, "Current(A)");
                fullscreen.Title = "Current";
            }
            else if (shownPlotter == 6)
            {
                fullscreen = new FullScreen(voltageSource, "Voltage(V)");
                fullscreen.Title = "Voltage";
            }
            else if (shownPlotter == 7)
            {
                fullscreen = new FullScreen(capacitySource, "Capacity(mAh)");
                fullscreen.Title = "Capacity";
            }
            else
            {
                fullscreen = new FullScreen(temperatureSource, "Battery.Temperature(℃)");
                fullscreen.Title = "Battery.Temperature";
            }
            parentWindow.Hide();
            fullscreen.ShowDialog();
            parentWindow.Show();
        }

        #region 电流、电压处理，取最近5个数据求平均值

        /// <summary>
        /// Moving average of the last five accepted current values, using integer division. A zero
        /// is accepted only on its fifth consecutive occurrence. For example, with the window
        /// [100,100,100], four zeros leave the average at 100, and the fifth zero is added, giving
        /// [100,100,100,0] and an average of 300/4 = 75.
        /// </summary>
        private int Get_5_Average(int v)
        {
            int sumAll = 0;

            if (v == 0)
                count_c = count_c + 1;
            else
                count_c = 0;

            if (count_c == 0 || count_c >= 5)
            {
                if (al.Count >= 5)
                {
                    al.RemoveAt(0);
                    al.Add(v);
                }
                else
                {
                    al.Add(v);
                }
                count_c = 0;
            }

            if (al.Count == 0)
                return 0;

            foreach (var item in al)
            {
                // Convert.ToInt16 throws OverflowException for a stored value outside the short
                // range.
                sumAll = sumAll + Convert.ToInt16(item);
            }


            return sumAll / al.Count;
        }

        /// <summary>
        /// Same five-value moving average and zero filtering as Get_5_Average, kept separately for
        /// voltage in alv and count_v.
        /// </summary>
        private int Get_5_AverageV(int v)
        {
            int sumAll = 0;

            if (v == 0)
                count_v = count_v + 1;
            else
                count_v = 0;

            if (count_v == 0 || count_v >= 5)
            {
                if (alv.Count >= 5)
                {
                    alv.RemoveAt(0);
                    alv.Add(v);
                }
                else
                {
                    alv.Add(v);
                }
                count_v = 0;
            }

            if (alv.Count == 0)
                return 0;

            foreach (var item in alv)
            {
                sumAll = sumAll + Convert.ToInt16(item);
            }

            return sumAll / alv.Count;
        }

        #endregion
    }
}
