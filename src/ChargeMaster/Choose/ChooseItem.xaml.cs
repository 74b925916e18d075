/*
 * Builds a small settings dialog at run time for one option of a shared ChargeData object. The
 * constructor picks one of five builders from the requested step, and each builder adds labels,
 * sliders, radio buttons or a column of buttons to the XAML-defined grid. Event handlers write
 * every change straight into mydata as the user moves a slider or clicks a choice, so the caller
 * sees the new values through its own reference once the window closes. Sliders and their labels
 * find each other through the names "SliderLib" and "SliderLib2", which only the labels register.
 * Choice buttons and the Save button then close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChargeMaster.Choose
{
    /// <summary>
    /// ChooseItem.xaml 的交互逻辑
    /// </summary>
    public partial class ChooseItem : Window
    {
        /// <summary>
        /// Caller-owned settings object; handlers modify it in place rather than returning a
        /// result.
        /// </summary>
        private ChargeData mydata = null;
        public ChooseItem(int step, ChargeData data)
        {
            InitializeComponent();
            mydata = data;
            // Step is matched against the integer values of Core.OptionType; any other value adds
            // no controls and leaves the grid as the XAML defines it.
            switch (step)
            {
                case (int)Core.OptionType.BATTERY_TYPE:
                    selectType();
                    break;
                case (int)Core.OptionType.PWM_MODE:
                    selectMode();
                    break;
                case (int)Core.OptionType.CELL_COUNT:
                    selectCell();
                    break;
                case (int)Core.OptionType.CURRENT:
                    selectCurrent();
                    break;
                case (int)Core.OptionType.CYCLE:
                    selectCount();
                    break;
                default:
                    break;
            }
        }

        //选择循环次数
        private void slider_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Updates the first counter's label and stores the snapped slider value as
            // R_PeakCount.
            Slider slider = (Slider)sender;
            // Resolves to the Label registered as "SliderLib" in selectCount, because only the
            // label is registered under that name.
            Label lab = (Label)this.FindName("SliderLib");
            lab.Content = "R PeakCount: " + slider.Value;
            mydata.R_PeakCount = Convert.ToInt32(slider.Value);
        }

        private void slider_cyccount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            Label lab = (Label)this.FindName("SliderLib2");
            lab.Content = "Cyc count: " + slider.Value;
            mydata.Cyc_count = Convert.ToInt32(slider.Value);
        }

        /// <summary>
        /// Maps the radio pair onto CycleType: "rbtn1" (CHG&gt;DCHG) gives 0, any other sender
        /// ("rbtn2") gives 1.
        /// </summary>
        private void rbtn_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Name == "rbtn1")
            {
                mydata.CycleType = 0;
            }
            else
            {
                mydata.CycleType = 1;
            }
        }

        /// <summary>
        /// Builds two 1–6 sliders for R_PeakCount and Cyc_count, a charge/discharge order radio
        /// pair and a Save button; shown only for NIMH and NICD batteries.
        /// </summary>
        private void selectCount()
        {
            if (mydata.BattType != (int)Core.BattType.NIMH && mydata.BattType != (int)Core.BattType.NICD)
            {
                // For other battery types nothing is added, so the window shows only its XAML
                // content.
                return;
            }
            int max = 0;
            int min = 0;
            min = 1;
            max = 6;

            Label l = new Label();
            // Registering the label lets slider_count_ValueChanged reach it with FindName.
            this.RegisterName("SliderLib", l);
            l.Name = "SliderLib";
            l.Content = "R PeakCount: " + mydata.R_PeakCount;
            l.HorizontalAlignment = HorizontalAlignment.Center;
            l.VerticalAlignment = VerticalAlignment.Top;
            l.Margin = new Thickness(0, 20, 0, 0);

            Slider s = new Slider();
            s.Name = "SliderLib";
            s.HorizontalAlignment = HorizontalAlignment.Center;
            s.VerticalAlignment = VerticalAlignment.Top;
            s.Margin = new Thickness(0, 50, 0, 0);
            s.Maximum = max;
            s.Minimum = min;
            s.SmallChange = 1;
            s.Width = 250;
            // Value is set before the ValueChanged handler is attached, so opening the dialog does
            // not write back into mydata.
            s.Value = mydata.R_PeakCount;

            DoubleCollection dc = new DoubleCollection();
            // One tick per whole number from min to max; with snapping on, the slider can only
            // hold integers 1 through 6.
            for (int i = min; i <= max; i++)
            {
                dc.Add(i);
            }

            s.Ticks = dc;
            s.TickFrequency = 1;
            s.IsSnapToTickEnabled = true;
            s.ValueChanged += slider_count_ValueChanged;

            min = 1;
            max = 6;
            Label l2 = new Label();
            this.RegisterName("SliderLib2", l2);
            l2.Name = "SliderLib2";
            l2.Content = "Cyc count: " + mydata.Cyc_count;
            l2.HorizontalAlignment = HorizontalAlignment.Center;
            l2.VerticalAlignment = VerticalAlignment.Top;
            l2.Margin = new Thickness(0, 90, 0, 0);

            Slider s2 = new Slider();
            s2.Name = "SliderLib";
            s2.HorizontalAlignment = HorizontalAlignment.Center;
            s2.VerticalAlignment = VerticalAlignment.Top;
            s2.Margin = new Thickness(0, 120, 0, 0);
            s2.Maximum = max;
            s2.Minimum = min;
            s2.SmallChange = 1;
            s2.Width = 250;
            s2.Value = mydata.Cyc_count;

            DoubleCollection dc2 = new DoubleCollection();
            for (int i = min; i <= max; i++)
            {
                dc2.Add(i);
            }

            s2.Ticks = dc2;
            s2.TickFrequency = 1;
            s2.IsSnapToTickEnabled = true;
            s2.ValueChanged += slider_cyccount_ValueChanged;


            s.Style = this.grid.Resources["SliderStyle"] as Style;
            s2.Style = this.grid.Resources["SliderStyle"] as Style;




            // Save only closes the window; the values were already written by the handlers.
            Button b = new Button();
            b.Content = "Save";
            b.Name = "Save";
            b.HorizontalAlignment = HorizontalAlignment.Center;
            b.VerticalAlignment = VerticalAlignment.Top;
            b.Margin = new Thickness(0, 180, 0, 0);
            b.Width = 60;
            b.Template = this.grid.Resources["GlassButton"] as ControlTemplate;

            b.Click += btn_Close_Click;

            RadioButton rb = new RadioButton();
            RadioButton rb2 = new RadioButton();
            rb.Content = "CHG>DCHG";
            rb2.Content = "DCHG> CHG";

            rb.Name = "rbtn1";
            rb.GroupName = "rbtn";
            this.RegisterName("rbtn1", rb);
            rb.HorizontalAlignment = HorizontalAlignment.Left;
            rb.VerticalAlignment = VerticalAlignment.Top;
            rb.Margin = new Thickness(50, 150, 0, 0);

            rb2.Name = "rbtn2";
            rb2.GroupName = "rbtn";
            this.RegisterName("rbtn2", rb2);
            rb2.HorizontalAlignment = HorizontalAlignment.Left;
            rb2.VerticalAlignment = VerticalAlignment.Top;
            rb2.Margin = new Thickness(150, 150, 0, 0);

            // A CycleType of 1 selects the second button; every other value selects the first.
            if (mydata.CycleType == 1)
            {
                rb2.IsChecked = true;
            }
            else
            {
                rb.IsChecked = true;
            }
            // Handlers are attached after the initial check so that restoring the saved choice
            // does not reassign CycleType.
            rb.Checked += rbtn_Checked;
            rb2.Checked += rbtn_Checked;

            rb.Template = this.grid.Resources["RadioButton"] as ControlTemplate;
            rb2.Template = this.grid.Resources["RadioButton"] as ControlTemplate;


            this.grid.Children.Add(rb);
            this.grid.Children.Add(rb2);
            this.grid.Children.Add(l);
            this.grid.Children.Add(s);
            this.grid.Children.Add(l2);
            this.grid.Children.Add(s2);
            this.grid.Children.Add(b);

            this.grid.Width = 300;
            this.grid.Height = 250;
            this.Width = 300;
            this.Height = 220;
        }

        /// <summary>
        /// Slider units are tenths of an ampere: the label shows Value / 10 and CCurrent receives
        /// Value * 100, so 15 on the slider shows "1.5 A" and stores 1500.
        /// </summary>
        private void slider_current_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Label lab = (Label)this.FindName("SliderLib");
            Slider slider = (Slider)sender;
            double d = slider.Value / 10;
            lab.Content = "Charge Current " + d.ToString("0.0") + " A";
            mydata.CCurrent = Convert.ToInt32(slider.Value * 100);
        }

        private void slider_current2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Label lab = (Label)this.FindName("SliderLib2");
            Slider slider = (Slider)sender;
            double d = slider.Value / 10;
            lab.Content = "DCharge Current " + d.ToString("0.0") + " A";
            mydata.DCurrent = Convert.ToInt32(slider.Value * 100);
        }

        /// <summary>
        /// Builds sliders for charge and discharge current with a range of 1–60, i.e. 0.1 A to 6.0
        /// A, plus a Save button.
        /// </summary>
        private void selectCurrent()
        {
            int max = 0;
            int min = 0;
            // Converts stored currents back to slider units; for example, CCurrent 2000 gives d =
            // 20, shown as "2.0 A".
            double d = mydata.CCurrent * 1.0 / 100;
            double d2 = mydata.DCurrent * 1.0 / 100;
            min = 1;
            max = 60;

            Label l = new Label();
            this.RegisterName("SliderLib", l);
            l.Name = "SliderLib";
            // Divides by ten again so the initial label matches what slider_current_ValueChanged
            // later shows.
            l.Content = "Charge Current " + (d / 10).ToString("0.0") + " A";
            l.HorizontalAlignment = HorizontalAlignment.Center;
            l.VerticalAlignment = VerticalAlignment.Top;
            l.Margin = new Thickness(0, 20, 0, 0);

            Slider s = new Slider();
            s.Name = "SliderLib";
            s.HorizontalAlignment = HorizontalAlignment.Center;
            s.VerticalAlignment = VerticalAlignment.Top;
            s.Margin = new Thickness(0, 70, 0,0);
            s.Maximum = max;
            s.Minimum = min;
            s.SmallChange = 1;
            s.Width = 250;
            // Assigned before the handler is attached, so the initial position does not rewrite
            // CCurrent.
            s.Value = d;

            DoubleCollection dc = new DoubleCollection();
            for (int i = min; i <= max; i++)
            {
                dc.Add(i);
            }

            s.Ticks = dc;
            s.TickFrequency = 1;
            s.IsSnapToTickEnabled = true;
            s.ValueChanged+=slider_current_ValueChanged;

            min = 1;
            max = 60;

            Label l2 = new Label();
            this.RegisterName("SliderLib2", l2);
            l2.Name = "SliderLib2";
            l2.Content = "DCharge Current " + (d2 / 10).ToString("0.0") + " A";
            l2.HorizontalAlignment = HorizontalAlignment.Center;
            l2.VerticalAlignment = VerticalAlignment.Top;
            l2.Margin = new Thickness(0, 90, 0, 0);

            Slider s2 = new Slider();
            s2.Name = "SliderLib";
            s2.HorizontalAlignment = HorizontalAlignment.Center;
            s2.VerticalAlignment = VerticalAlignment.Top;
            s2.Margin = new Thickness(0, 140, 0, 0);
            s2.Maximum = max;
            s2.Minimum = min;
            s2.SmallChange = 1;
            s2.Width = 250;
            s2.Value = d2;

            DoubleCollection dc2 = new DoubleCollection();
            for (int i = min; i <= max; i++)
            {
                dc2.Add(i);
            }

            s2.Ticks = dc2;
            s2.TickFrequency = 1;
            s2.IsSnapToTickEnabled = true;
            s2.ValueChanged+=slider_current2_ValueChanged;


            s.Style = this.grid.Resources["SliderStyle"] as Style;
            s2.Style = this.grid.Resources["SliderStyle"] as Style;




            Button b = new Button();
            b.Content = "Save";
            b.Name = "Save";
            b.HorizontalAlignment = HorizontalAlignment.Center;
            b.VerticalAlignment = VerticalAlignment.Top;
            b.Margin = new Thickness(0, 180, 0, 0);
            b.Template = this.grid.Resources["GlassButton"] as ControlTemplate;
            b.Width = 60;
            b.Click += btn_Close_Click;


            this.grid.Children.Add(l);
            this.grid.Children.Add(s);
            this.grid.Children.Add(l2);
            this.grid.Children.Add(s2);
            this.grid.Children.Add(b);
            this.grid.Width = 300;
            this.grid.Height = 250;
            this.Width = 300;
            this.Height = 250;
        }

        /// <summary>
        /// Shows the cell count and stores the snapped integer value in mydata.Cell.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
{
    Label lab = (Label)this.FindName("SliderLib");
    Slider slider = (Slider)sender;
    lab.Content = slider.Value + " Cell";
    mydata.Cell = Convert.ToInt32(slider.Value);
}
        /// <summary>
        /// Builds one cell-count slider and a Save button; the range is 1–6 for battery types
        /// numbered below NIMH and 1–10 for all others.
        /// </summary>
        private void selectCell()
        {
            int max = 0;
            int min = 0;
            if (mydata.BattType < (int)Core.BattType.NIMH)
            {
                min = 1;
                max = 6;
            }
            else if (mydata.BattType < (int)Core.BattType.PB)
            {
                min = 1;
                max = 10;
            }
            else
            {
                min = 1;
                max = 10;
            }
            
            Label l = new Label();
            this.RegisterName("SliderLib", l);
            l.Name = "SliderLib";
            l.Content = mydata.Cell+" Cell";
            l.HorizontalAlignment = HorizontalAlignment.Center;
            l.VerticalAlignment = VerticalAlignment.Top;
            l.Margin = new Thickness(0, 20, 0, 0);
            Slider s = new Slider();
            s.Name = "SliderLib";
            s.HorizontalAlignment = HorizontalAlignment.Center;
            s.VerticalAlignment = VerticalAlignment.Top;
            s.Margin = new Thickness(0, 70, 0,0);
            s.Maximum = max;
            s.Minimum = min;
            s.SmallChange = 1;
            s.Width = 250;

            DoubleCollection dc = new DoubleCollection();
            for (int i = min; i <= max; i++)
            {
                dc.Add(i);
            }

            s.Ticks = dc;
            s.TickFrequency = 1;
            s.IsSnapToTickEnabled = true;
            // Value is set after the ticks and snapping are configured, and before the handler is
            // attached.
            s.Value = mydata.Cell;
            s.ValueChanged+=slider_ValueChanged;
            s.Style = this.grid.Resources["SliderStyle"] as Style;

            Button b = new Button();
            b.Content = "Save";
            b.Name = "Save";
            b.HorizontalAlignment = HorizontalAlignment.Center;
            b.VerticalAlignment = VerticalAlignment.Top;
            b.Margin = new Thickness(0, 120, 0, 0);
            b.Width = 60;
            b.Template = this.grid.Resources["GlassButton"] as ControlTemplate;

            b.Click += btn_Close_Click;


            this.grid.Children.Add(l);
            this.grid.Children.Add(s);
            this.grid.Children.Add(b);
            this.grid.Width = 300;
            this.grid.Height = 200;
            this.Width = 300;
            this.Height = 200;
        }
        /// <summary>
        /// TabIndex holds the button's index in the mode-name array shown by selectMode, so it is
        /// stored as the mode number for the current battery family.
        /// </summary>
        private void btn_Mode_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            // Families are chosen by BattType order: below NIMH uses the Li modes, from NIMH up to
            // below PB uses the Ni modes, and PB uses the Pb modes. For any other type nothing is
            // stored, but the window still closes.
            if (mydata.BattType < (int)Core.BattType.NIMH)
            {
                mydata.LiPwmMode = bt.TabIndex;
            }
            else if (mydata.BattType < (int)Core.BattType.PB)
            {
                mydata.NiPwmMode = bt.TabIndex;
            }
            else if (mydata.BattType == (int)Core.BattType.PB)
            {
                mydata.PbPwmMode = bt.TabIndex;
            }

            this.Close();
        }
        /// <summary>
        /// Lists one button per PWM mode name for the battery family, using the same BattType
        /// ranges as btn_Mode_Click, so the clicked index is written to the matching field.
        /// </summary>
        private void selectMode()
        {
            Button[] btn;
            string[] st;
            if (mydata.BattType < (int)Core.BattType.NIMH)
            {
                btn = new Button[ChargeData.LiPwmMode_name.Length];
                st = ChargeData.LiPwmMode_name;
            }
            else if (mydata.BattType < (int)Core.BattType.PB)
            {
                btn = new Button[ChargeData.NiPwmMode_name.Length];
                st = ChargeData.NiPwmMode_name;
            }
            else if (mydata.BattType == (int)Core.BattType.PB)
            {
                btn = new Button[ChargeData.PbPwmMode_name.Length];
                st = ChargeData.PbPwmMode_name;
            }
            else
            {
                // Types above PB get no buttons.
                return;
            }
            int n = 0;

            for (int i = 0; i < btn.Length; i++)
            {
                btn[i] = new Button();
                btn[i].Name = "bt" + i;
                btn[i].Height = 35;
                btn[i].Content = st[i];
                btn[i].Width = 342;

                btn[i].HorizontalAlignment = HorizontalAlignment.Center;
                btn[i].VerticalAlignment = VerticalAlignment.Top;
                btn[i].Margin = new Thickness(12, 12, 0, 0);                
                // Stacks buttons 50 pixels apart: button i sits 12 + 50 × i from the top, so the
                // third button (i = 2) sits at 112.
                btn[i].Margin = new Thickness(12, 12 + n, 0, 0);
                btn[i].TabIndex = i;
                n = n + 50;
                btn[i].Click += btn_Mode_Click;
                this.grid.Children.Add(btn[i]);
            }
        }

        /// <summary>
        /// click event for button, change battery type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_type_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            // ChangeBattType is raised only when a different type is picked; clicking the current
            // type just closes the window.
            if (mydata.BattType != bt.TabIndex)
            {
                mydata.ChangeBattType = 1;
                mydata.BattType = bt.TabIndex;
            }
            this.Close();
        }
        /// <summary>
        /// Lists one button per entry of ChargeData.BattType_name, with TabIndex equal to the array
        /// index so btn_type_Click can store it as BattType.
        /// </summary>
        private void selectType()
        {
            Button[] btn = new Button[ChargeData.BattType_name.Length];
            int n = 0;
            for (int i = 0; i < ChargeData.BattType_name.Length; i++)
            {
                btn[i] = new Button();
                btn[i].Name = "bt" + i;
                btn[i].Height = 35;
                btn[i].Content =ChargeData.BattType_name[i];
                btn[i].Width = 342;
                btn[i].HorizontalAlignment = HorizontalAlignment.Center;
                btn[i].VerticalAlignment = VerticalAlignment.Top;
                btn[i].Margin = new Thickness(12, 12, 0, 0);
                btn[i].Margin = new Thickness(12, 12+n, 0, 0);
                btn[i].TabIndex = i;
                n = n + 50;
                btn[i].Click += btn_type_Click;
                this.grid.Children.Add(btn[i]);
            }

        }

        /// <summary>
        /// Shared by every Save button; it only closes the window, because each change is already
        /// in mydata.
        /// </summary>
        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
