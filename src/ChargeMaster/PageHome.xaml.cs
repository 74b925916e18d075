/*
 * The home page: five option buttons show the charge settings held in cdata, each opening a dialog
 * window (cwindow) whose grid ChooseChargeInfo fills with the chooser for that option; Start sends
 * the settings to the charger and hands over to the charging page.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ChargeMaster.Choose;

namespace ChargeMaster
{
    /// <summary>
    /// PageHome.xaml 的交互逻辑
    /// </summary>
    public partial class PageHome : Page
    {
        /// <summary>
        /// Names of the battery type and mode of the charge being started, shown by PageCharging.
        /// </summary>
        public static string batttype = "";
        public static string battoption = "";
        /// <summary>
        /// 1 when the device takes up to 8 cells; handed to the chooser by setMaxCell.
        /// </summary>
        public int setMaxCellFlag = 0;
        /// <summary>
        /// The dialog window in whose grid the chooser draws, and which it closes.
        /// </summary>
        public Window cwindow;
        private MainWindow parentWindow;
        private ChargeData cdata;
        private Grid grid = new Grid();
        private ChooseChargeInfo chooser;
        private ImageButton[] buttons = new ImageButton[ChargeData.Mode_name.Length];

        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        public PageHome()
        {
            InitializeComponent();
            cdata = ConfigData.getDefautData(new ChargeData());
            chooser = new ChooseChargeInfo(grid, this);
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = new ImageButton();
                buttons[i].title = ChargeData.Mode_name[i];
                buttons[i].Image = new BitmapImage(new Uri("pack://application:,,,/images/" + ChargeData.Mode_name_img[i]));
                buttons[i].ImageWidth = 32;
                buttons[i].ImageHeight = 32;
                buttons[i].Height = 50;
                buttons[i].Margin = new Thickness(0, 0, 0, 8);
                buttons[i].HorizontalContentAlignment = HorizontalAlignment.Left;
                buttons[i].Tag = i;
                buttons[i].Click += new RoutedEventHandler(option_Click);
                options.Children.Add(buttons[i]);
            }
            showData();
        }

        public void setMaxCell()
        {
            chooser.ChangeMaxCell(setMaxCellFlag);
        }

        public void ChgCurrent(float cc, float dc)
        {
            chooser.ChangeCurrent(cc, dc);
        }

        /// <summary>
        /// Loads saved program id from the ChargeInfo table and shows it.
        /// </summary>
        public void all_charge_model_Selection(int id)
        {
            DataTable ctab = Access.QueryID(id);
            if (ctab.Rows.Count > 0)
            {
                DataRow data = ctab.Rows[0];
                cdata.BattType = Convert.ToInt32(data["BattType"]);
                cdata.LiPwmMode = Convert.ToInt32(data["LiPwmMode"]);
                cdata.NiPwmMode = Convert.ToInt32(data["NiPwmMode"]);
                cdata.PbPwmMode = Convert.ToInt32(data["PbPwmMode"]);
                cdata.Cell = Convert.ToInt32(data["Cell"]);
                cdata.CCurrent = Convert.ToInt32(data["CCurrent"]);
                cdata.DCurrent = Convert.ToInt32(data["DCurrent"]);
                cdata.CellVoltage = Convert.ToInt32(data["CellVoltage"]);
                cdata.EndVoltage = Convert.ToInt32(data["EndVoltage"]);
                cdata.R_PeakCount = Convert.ToInt32(data["R_PeakCount"]);
                cdata.CycleType = Convert.ToInt32(data["CycleType"]);
                cdata.Cyc_count = Convert.ToInt32(data["Cyc_count"]);
                cdata.Trickle = Convert.ToInt32(data["Trickle"]);
                showData();
            }
        }

        /// <summary>
        /// The mode name of the type in data, or "" for a type that has none.
        /// </summary>
        private string modeName()
        {
            if (cdata.BattType < (int)Core.BattType.NIMH)
                return ChargeData.LiPwmMode_name[cdata.LiPwmMode];
            if (cdata.BattType < (int)Core.BattType.PB)
                return ChargeData.NiPwmMode_name[cdata.NiPwmMode];
            if (cdata.BattType == (int)Core.BattType.PB)
                return ChargeData.PbPwmMode_name[cdata.PbPwmMode];
            return "";
        }

        private void showData()
        {
            bool nickel = (cdata.BattType == (int)Core.BattType.NIMH || cdata.BattType == (int)Core.BattType.NICD);
            buttons[(int)Core.OptionType.BATTERY_TYPE].Text = ChargeData.BattType_name[cdata.BattType];
            buttons[(int)Core.OptionType.PWM_MODE].Text = modeName();
            buttons[(int)Core.OptionType.CELL_COUNT].Text = cdata.Cell + " Cell";
            buttons[(int)Core.OptionType.CURRENT].Text = (cdata.CCurrent * 1.0 / 1000).ToString("0.0") + "A / " + (cdata.DCurrent * 1.0 / 1000).ToString("0.0") + "A";
            buttons[(int)Core.OptionType.CYCLE].Text = nickel ? cdata.R_PeakCount + " / " + cdata.Cyc_count : "";
            buttons[(int)Core.OptionType.CYCLE].IsEnabled = nickel;
        }

        private void option_Click(object sender, RoutedEventArgs e)
        {
            int i = (int)((Button)sender).Tag;
            grid.Children.Clear();
            cwindow = new Window();
            cwindow.Title = ChargeData.Mode_name[i];
            cwindow.Width = 400;
            cwindow.Height = 260;
            cwindow.ResizeMode = ResizeMode.NoResize;
            cwindow.Owner = parentWindow;
            cwindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            cwindow.Content = grid;
            chooser.ChooseCharge(i, cdata);
            cwindow.ShowDialog();
            cwindow.Content = null;
            if (cdata.ChangeBattType == 1)
            {
                cdata = ConfigData.getDefautData(cdata);
                cdata.ChangeBattType = 0;
            }
            showData();
        }

        private void btn_start_Click(object sender, RoutedEventArgs e)
        {
            batttype = ChargeData.BattType_name[cdata.BattType];
            battoption = modeName();
            if (DealtransferData.sendData(DealtransferData.CMD_PHONE_TO_MCU_START_CHARGER, cdata) == true)
            {
                parentWindow.startCharging(cdata.BattType);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("USB  Not connected!");
            }
        }
    }
}
