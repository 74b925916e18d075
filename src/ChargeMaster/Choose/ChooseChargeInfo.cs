/*
 * Builds the controls for one step of a charge-settings popup inside a supplied Grid and writes
 * each user choice straight into a ChargeData object. ChooseCharge is the entry point: it stores
 * the data object and dispatches on the step to one builder, which appends labels, sliders, radio
 * buttons and buttons to the grid. Controls that handlers must find again are registered by name
 * on the page, and the handlers look them up with FindName. Values are written on every slider
 * move, radio check or button pick, and the Save and pick buttons close page.cwindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChargeMaster.Choose
{
    /// <summary>
    /// Holds the target grid, the owning page and the current ChargeData, plus the current and cell
    /// limits that the next builder call turns into slider ranges.
    /// </summary>
    class ChooseChargeInfo
    {
        /// <summary>
        /// Set on every ChooseCharge call and read by all handlers, so handlers write to whichever
        /// data object the last ChooseCharge call passed in.
        /// </summary>
        ChargeData mydata;
        /// <summary>
        /// Builders only append children to this grid; nothing in this class removes existing ones.
        /// </summary>
        Grid grid;
        PageHome page;
        /// <summary>
        /// Upper charge current in amps; selectCurrent rounds it to a whole number and multiplies
        /// by 10 to get the slider maximum in tenths of an amp, so 10.0 gives 100.
        /// </summary>
        float maxChgCurrent = 10.0f;
        /// <summary>
        /// Upper discharge current in amps, scaled the same way, so the default 2.0 gives a maximum
        /// slider value of 20 (2.0 A).
        /// </summary>
        float maxDchCurrent = 2.0f;

        /// <summary>
        /// Cell-count limits for the three battery-type groups in selectCell: types below NIMH,
        /// types from NIMH up to PB, and PB onward.
        /// </summary>
        int setMaxCell = 6;
        int setMaxCell2 = 15;
        int setMaxCell3 = 10;
        public ChooseChargeInfo(Grid grd, PageHome page)
        {
            grid = grd;
            this.page = page;
        }

        

        /// <summary>
        /// Only affects sliders built by later selectCurrent calls; a slider already on screen
        /// keeps its old Maximum.
        /// </summary>
        public void ChangeCurrent(float cc, float dc)
        {
            maxChgCurrent = cc;
            maxDchCurrent = dc;
        }

        /// <summary>
        /// A flag of 1 raises the three cell limits to 8, 20 and 12; any other value restores 6, 15
        /// and 10.
        /// </summary>
        public void ChangeMaxCell(int flag)
        {
            if (flag == 1)
            {
                setMaxCell = 8;
                setMaxCell2 = 20;
                setMaxCell3 = 12;
            }else{
                setMaxCell = 6;
                setMaxCell2 = 15;
                setMaxCell3 = 10;
            }
        }

        /// <summary>
        /// The step value is compared with Core.OptionType members; a step matching none of them
        /// adds nothing to the grid.
        /// </summary>
        public void ChooseCharge(int step, ChargeData data)
        {
            // Stored before building, because every handler wired below writes into mydata.
            mydata = data;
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
            }
        }



        /// <summary>
        /// Fires only after the user moves the slider, since selectCount attaches this handler
        /// after setting the initial value; it updates the label found as SliderLib and stores the
        /// whole-number value.
        /// </summary>
        void slider_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            Label lb = (Label)page.FindName("SliderLib");
            lb.Content = "R PeakCount: " + slider.Value;
            mydata.R_PeakCount = Convert.ToInt32(slider.Value);
        }

        /// <summary>
        /// Same as the peak-count handler, but for the cycle count slider, writing Cyc_count and
        /// the label found as SliderLib2.
        /// </summary>
        void slider_cyccount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            Label lb = (Label)page.FindName("SliderLib2");

            lb.Content = "Cyc count: " + slider.Value;
            mydata.Cyc_count = Convert.ToInt32(slider.Value);
        }

        /// <summary>
        /// Both radio buttons share this handler; rbtn1 maps to CycleType 0 and the other button to
        /// 1.
        /// </summary>
        void rbtn_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = (RadioButton)sender;
            if (rbtn.Name == "rbtn1") mydata.CycleType = 0;
            else mydata.CycleType = 1;
        }

        /// <summary>
        /// Builds a 1–3 peak-count slider, a 1–5 cycle-count slider, two order radio buttons and a
        /// Save button.
        /// </summary>
        void selectCount()
        {
            // Only NIMH and NICD batteries get these controls; for any other type the method
            // returns and the grid gains nothing.
            if (mydata.BattType != (int)Core.BattType.NIMH && mydata.BattType != (int)Core.BattType.NICD) return;
            int max = 0, min = 0, tick = 0;

            // The slider Minimum is taken from tick, so min stays unused and the range here is 1
            // to 3.
            tick = 1; max = 3;
            Label lb = new Label();
            // RegisterName throws if the name is already registered in the page's name scope, so a
            // name left from a previous popup is removed before the new label is registered.
            if (page.FindName("SliderLib") != null) page.UnregisterName("SliderLib");
            page.RegisterName("SliderLib", lb);
            lb.Name = "SliderLib";
            lb.Content = "R PeakCount: " + mydata.R_PeakCount;
            lb.HorizontalAlignment = HorizontalAlignment.Center;
            lb.VerticalAlignment = VerticalAlignment.Top;
            lb.Margin = new Thickness(0, 5, 0, 0);

            Slider slider1 = new Slider();
            slider1.Name = "SliderLib";
            slider1.HorizontalAlignment = HorizontalAlignment.Center;
            slider1.VerticalAlignment = VerticalAlignment.Top;
            slider1.Margin = new Thickness(0, 30, 0, 0);
            slider1.Maximum = max;
            slider1.Minimum = tick;
            slider1.SmallChange = 1;
            slider1.Width = 250;
            // Set before the ValueChanged handler is attached, so showing the current value does
            // not write back to mydata.
            slider1.Value = mydata.R_PeakCount;

            // One tick per whole number from 1 to max; with IsSnapToTickEnabled the slider can
            // only land on these integers.
            DoubleCollection collectionTicks = new DoubleCollection();
            for (int i = tick; i <= max; i++)
            {
                collectionTicks.Add(i);
            }
            slider1.Ticks = collectionTicks;
            slider1.TickFrequency = 1;

            slider1.IsSnapToTickEnabled = true;
            slider1.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_count_ValueChanged);


            tick = 1; max = 5;
            Label lb2 = new Label();
            if (page.FindName("SliderLib2") != null) page.UnregisterName("SliderLib2");
            page.RegisterName("SliderLib2", lb2);
            lb2.Name = "SliderLib2";
            lb2.Content = "Cyc count: " + mydata.Cyc_count;
            lb2.HorizontalAlignment = HorizontalAlignment.Center;
            lb2.VerticalAlignment = VerticalAlignment.Top;
            lb2.Margin = new Thickness(0, 65, 0, 0);


            Slider slider2 = new Slider();
            slider2.Name = "SliderLib";
            slider2.HorizontalAlignment = HorizontalAlignment.Center;
            slider2.VerticalAlignment = VerticalAlignment.Top;
            slider2.Margin = new Thickness(0, 90, 0, 0);
            slider2.Maximum = max;
            slider2.Minimum = tick;
            slider2.SmallChange = 1;
            slider2.Width = 250;
            slider2.Value = mydata.Cyc_count;


            DoubleCollection collectionTicks2 = new DoubleCollection();
            for (int i = tick; i <= max; i++)
            {
                collectionTicks2.Add(i);
            }
            slider2.Ticks = collectionTicks2;
            slider2.TickFrequency = 1;

            slider2.IsSnapToTickEnabled = true;
            slider2.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_cyccount_ValueChanged);

            // Styles come from the page's resources; if a key is missing, the as cast yields null
            // and the default look is used.
            slider1.Style = page.Resources["SliderStyle"] as Style;
            slider2.Style = page.Resources["SliderStyle"] as Style;

            Button btn = new Button();
            btn.Content = "Save";
            btn.Name = "Save";
            btn.HorizontalAlignment = HorizontalAlignment.Center;
            btn.VerticalAlignment = VerticalAlignment.Top;
            btn.Margin = new Thickness(0, 170, 0, 0);
            btn.Width = 60;
            btn.Height = 25;
            btn.Style = page.Resources["pop_button"] as Style;
            // Save only closes the window, because every value has already been written by the
            // handlers as the user changed it.
            btn.Click += new RoutedEventHandler(btn_Close_Click);




            // The two buttons share GroupName "rbtn", so checking one unchecks the other and the
            // handler sees each new choice.
            RadioButton rbtn = new RadioButton();
                RadioButton rbtn2 = new RadioButton();
                rbtn.Content = "CHG>DCHG "; rbtn2.Content = "DCHG>CHG ";
                rbtn.Name = "rbtn1";  rbtn.GroupName = "rbtn";
                if (page.FindName("rbtn1") != null) page.UnregisterName("rbtn1");
                page.RegisterName("rbtn1", rbtn);
                rbtn.HorizontalAlignment = HorizontalAlignment.Left;
                rbtn.VerticalAlignment = VerticalAlignment.Top;
                rbtn.Margin = new Thickness(100,130, 0, 0);


                rbtn2.Name = "rbtn2"; rbtn2.GroupName = "rbtn";
                if (page.FindName("rbtn2") != null) page.UnregisterName("rbtn2");
                page.RegisterName("rbtn2", rbtn2);
                rbtn2.HorizontalAlignment = HorizontalAlignment.Left;
                rbtn2.VerticalAlignment = VerticalAlignment.Top;
                rbtn2.Margin = new Thickness(210, 130, 0, 0);
               


                // A CycleType of 1 preselects the second button; any other value, including 0,
                // preselects the first.
                if (mydata.CycleType == 1) rbtn2.IsChecked = true;
                else rbtn.IsChecked = true;
           

                // Attached after IsChecked is set, so the preselection does not trigger a write.
                rbtn.Checked += new RoutedEventHandler(rbtn_Checked);
                rbtn2.Checked += new RoutedEventHandler(rbtn_Checked);

                rbtn.Template = page.Resources["RadioButton"] as ControlTemplate;
                rbtn2.Template = page.Resources["RadioButton"] as ControlTemplate;
                    grid.Children.Add(rbtn);
                grid.Children.Add(rbtn2);



                grid.Children.Add(lb);
                grid.Children.Add(slider1);
                grid.Children.Add(lb2);
                grid.Children.Add(slider2);
                grid.Children.Add(btn);
        }



        /// <summary>
        /// Slider units are tenths of an amp: a value of 15 shows "1.5 A" and stores CCurrent as 15
        /// × 100 = 1500, that is amps times 1000.
        /// </summary>
        void slider_current_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Label lb = (Label)page.FindName("SliderLib");
            Slider slider1 = (Slider)sender;
            double s = slider1.Value / 10;

            lb.Content = "Charge Current " + s.ToString("0.0") + " A";
            mydata.CCurrent = Convert.ToInt32((slider1.Value) * 100);
        }

        /// <summary>
        /// Same scaling for discharge: a value of 8 shows "0.8 A" and stores DCurrent as 800.
        /// </summary>
        void slider_current2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Label lb = (Label)page.FindName("SliderLib2");
            Slider slider1 = (Slider)sender;
            double s = slider1.Value / 10;

            lb.Content = "DCharge Current " + s.ToString("0.0") + " A";
            mydata.DCurrent = Convert.ToInt32((slider1.Value) * 100);
        }


        /// <summary>
        /// Builds charge and discharge current sliders with - and + buttons, plus a Save button;
        /// min is unused and tick supplies each Minimum of 1.
        /// </summary>
        void selectCurrent()
        {
            int max = 0, min = 0, tick = 0;

            // Reverses the handler scaling: a stored CCurrent of 1500 becomes 15, the slider value
            // for 1.5 A.
            double nowchg = mydata.CCurrent * 1.0 / 100;

            double nowdchg = mydata.DCurrent * 1.0 / 100;
            // Convert.ToInt32 rounds the float to the nearest integer before scaling, so a limit
            // of 2.4 becomes 2 and a maximum of 20.
            tick = 1; max = Convert.ToInt32(maxChgCurrent) * 10;
            Label lb = new Label();
            if (page.FindName("SliderLib") != null) page.UnregisterName("SliderLib");
            page.RegisterName("SliderLib", lb);
            lb.Name = "SliderLib";
            // nowchg is already in tenths, so dividing by 10 again gives amps for the label, e.g.
            // 15 → "1.5 A".
            lb.Content = "Charge Current " + (nowchg / 10).ToString("0.0") + " A";
            lb.HorizontalAlignment = HorizontalAlignment.Center;
            lb.VerticalAlignment = VerticalAlignment.Top;
            lb.Margin = new Thickness(0, 20, 0, 0);

            Slider slider1 = new Slider();
            // Registered as Slider1 so the charge-side - and + buttons can find this slider by
            // name.
            if (page.FindName("Slider1") != null) page.UnregisterName("Slider1");
            page.RegisterName("Slider1", slider1);
            slider1.Name = "Slider1";
            slider1.HorizontalAlignment = HorizontalAlignment.Center;
            slider1.VerticalAlignment = VerticalAlignment.Top;
            slider1.Margin = new Thickness(0, 70, 0, 0);
            slider1.Maximum = max;
            slider1.Minimum = tick;
            slider1.SmallChange = 1;
            slider1.Width = 250;
            // WPF coerces a value outside 1..max into range on screen, but mydata is not updated
            // until the user moves the slider, because the handler is attached afterwards.
            slider1.Value = nowchg;

            DoubleCollection collectionTicks = new DoubleCollection();
            for (int i = tick; i <= max; i++)
            {
                collectionTicks.Add(i);
            }
            slider1.Ticks = collectionTicks;
            slider1.TickFrequency = 1;

            slider1.IsSnapToTickEnabled = true;
            slider1.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_current_ValueChanged);


            tick = 1; max = Convert.ToInt32(maxDchCurrent) * 10;
            Label lb2 = new Label();
            if (page.FindName("SliderLib2") != null) page.UnregisterName("SliderLib2");
            page.RegisterName("SliderLib2", lb2);
            lb2.Name = "SliderLib2";
            lb2.Content = "DCharge Current " + (nowdchg / 10).ToString("0.0") + " A";
            lb2.HorizontalAlignment = HorizontalAlignment.Center;
            lb2.VerticalAlignment = VerticalAlignment.Top;
            lb2.Margin = new Thickness(0, 90, 0, 0);


            Slider slider2 = new Slider();
            // Registered as Slider2 for the discharge-side - and + buttons.
            if (page.FindName("Slider2") != null) page.UnregisterName("Slider2");
            page.RegisterName("Slider2", slider2);
            slider2.Name = "Slider2";
            slider2.HorizontalAlignment = HorizontalAlignment.Center;
            slider2.VerticalAlignment = VerticalAlignment.Top;
            slider2.Margin = new Thickness(0, 140, 0, 0);
            slider2.Maximum = max;
            slider2.Minimum = tick;
            slider2.SmallChange = 1;
            slider2.Width = 250;
            slider2.Value = nowdchg;


            DoubleCollection collectionTicks2 = new DoubleCollection();
            for (int i = tick; i <= max; i++)
            {
                collectionTicks2.Add(i);
            }
            slider2.Ticks = collectionTicks2;
            slider2.TickFrequency = 1;

            slider2.IsSnapToTickEnabled = true;
            slider2.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_current2_ValueChanged);

            slider1.Style = page.Resources["SliderStyle"] as Style;
            slider2.Style = page.Resources["SliderStyle"] as Style;

            Button btn = new Button();
            btn.Content = "Save";
            btn.Name = "Save";
            btn.HorizontalAlignment = HorizontalAlignment.Center;
            btn.VerticalAlignment = VerticalAlignment.Top;
            btn.Margin = new Thickness(0, 180, 0, 0);
            btn.Style = page.Resources["pop_button"] as Style;
            btn.Width = 60;
            btn.Height = 25;
            btn.Click += new RoutedEventHandler(btn_Close_Click);


            // The button handlers are named crosswise to their rows: this "-" at row 70 uses
            // btl2_cell_Click, which targets Slider1 (charge), while the row-140 buttons use
            // btl1/btr1, which target Slider2 (discharge).
            Button btl=new Button();
                btl.Content = "-" ; 
                btl.Name = "left";btl.FontSize = 18;
                btl.HorizontalAlignment = HorizontalAlignment.Left;
                btl.VerticalAlignment = VerticalAlignment.Top; btl.Margin = new Thickness(40, 70, 0, 0);
                btl.Style = page.Resources["pop_button"] as Style;
                btl.Width = 25;
                btl.Height = 20;
                btl.Click += new RoutedEventHandler(btl2_cell_Click);

                Button btr=new Button();
                btr.Content = "+"; btr.FontSize = 18;
                btr.Name = "left"; 
                btr.HorizontalAlignment = HorizontalAlignment.Right;
                btr.VerticalAlignment = VerticalAlignment.Top; btr.Margin = new Thickness(0, 70, 40, 0);
                btr.Style = page.Resources["pop_button"] as Style;
                btr.Width = 25;
                btr.Height = 20;
                btr.Click += new RoutedEventHandler(btr2_cell_Click);

                Button btl2 = new Button();
                btl2.Content = "-"; btl2.Name = "left"; btl2.FontSize = 18;
                btl2.HorizontalAlignment = HorizontalAlignment.Left;
                btl2.VerticalAlignment = VerticalAlignment.Top; btl2.Margin = new Thickness(40, 140, 0, 0);
                btl2.Style = page.Resources["pop_button"] as Style;
                btl2.Width = 25;
                btl2.Height = 20;
                btl2.Click += new RoutedEventHandler(btl1_cell_Click);

                Button btr2 = new Button();
                btr2.Content = "+"; btr2.Name = "left"; btr2.FontSize = 18;
                btr2.HorizontalAlignment = HorizontalAlignment.Right;
                btr2.VerticalAlignment = VerticalAlignment.Top; btr2.Margin = new Thickness(0, 140, 40, 0);
                btr2.Style = page.Resources["pop_button"] as Style;
                btr2.Width = 25;
                btr2.Height = 20;
                btr2.Click += new RoutedEventHandler(btr1_cell_Click);

                grid.Children.Add(lb);
                grid.Children.Add(slider1);
                grid.Children.Add(lb2);
                grid.Children.Add(slider2);
                grid.Children.Add(btn);
                grid.Children.Add(btr);
                grid.Children.Add(btl);
                grid.Children.Add(btr2);
                grid.Children.Add(btl2);
        }

        /// <summary>
        /// Steps the discharge slider down by 1 only while it stays at or above Minimum; changing
        /// Value fires the slider's ValueChanged handler, which writes DCurrent.
        /// </summary>
        void btl1_cell_Click(object sender, RoutedEventArgs e)
        {
            Slider sl = (Slider)page.FindName("Slider2");
            if (sl.Value - 1 >= sl.Minimum) sl.Value--;
        }
        /// <summary>
        /// Steps the discharge slider up by 1 only while it stays within Maximum.
        /// </summary>
        void btr1_cell_Click(object sender, RoutedEventArgs e)
        {
            Slider sl = (Slider)page.FindName("Slider2");
            if (sl.Value + 1 <= sl.Maximum) sl.Value++;
        }
        /// <summary>
        /// Steps the charge slider (Slider1) down by 1, bounded by Minimum; the ValueChanged
        /// handler then writes CCurrent.
        /// </summary>
        void btl2_cell_Click(object sender, RoutedEventArgs e)
        {
            Slider sl = (Slider)page.FindName("Slider1");
            if (sl.Value - 1 >= sl.Minimum) sl.Value--;
        }
        /// <summary>
        /// Steps the charge slider up by 1, bounded by Maximum.
        /// </summary>
        void btr2_cell_Click(object sender, RoutedEventArgs e)
        {
            Slider sl = (Slider)page.FindName("Slider1");
            if (sl.Value + 1 <= sl.Maximum) sl.Value++;
        }



        /// <summary>
        /// Writes the chosen count to Cell and picks the label wording, "Cell" for 1 and "Cells"
        /// above it.
        /// </summary>
        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Label lb = (Label)page.FindName("SliderLib");
            Slider slider = (Slider)sender;
            if (slider.Value > 1)
                lb.Content = slider.Value + " Cells";
            else
                lb.Content = slider.Value + " Cell";
            mydata.Cell = Convert.ToInt32(slider.Value);
        }

        /// <summary>
        /// The slider range is 1 up to a limit chosen by battery-type group; with the default
        /// limits a type below NIMH gets 1–6.
        /// </summary>
        void selectCell()
        {
            int max = 0, min = 0, tick = 0;
            // Relies on the numeric order of Core.BattType: values below NIMH form the first
            // group, NIMH up to just below PB the second, and everything else the third.
            if (mydata.BattType < (int)Core.BattType.NIMH)
            {
                tick = 1; max = setMaxCell;
            }
            else if (mydata.BattType < (int)Core.BattType.PB)
            {
                tick = 1; max = setMaxCell2;
            }
            else
            {
                tick = 1; max = setMaxCell3; //PB,LICC
            }
            Label lb = new Label();
            if (page.FindName("SliderLib") != null) page.UnregisterName("SliderLib");
            page.RegisterName("SliderLib", lb);
            lb.Name = "SliderLib";
            lb.Content = mydata.Cell + " Cell";
            lb.HorizontalAlignment = HorizontalAlignment.Center;
            lb.VerticalAlignment = VerticalAlignment.Top;
            lb.Margin = new Thickness(0, 20, 0, 0);

            Slider slider1 = new Slider();
            if (page.FindName("Slider") != null) page.UnregisterName("Slider");
            page.RegisterName("Slider", slider1);
            slider1.Name = "Slider";
            slider1.HorizontalAlignment = HorizontalAlignment.Center;
            slider1.VerticalAlignment = VerticalAlignment.Top;
            slider1.Margin = new Thickness(0, 70, 0, 0);
            slider1.Maximum = max;
            slider1.Minimum = tick;
            slider1.SmallChange = 1;
            slider1.Width = 250;

            DoubleCollection collectionTicks = new DoubleCollection();
            for (int i = tick; i <= max; i++)
            {
                collectionTicks.Add(i);
            }
            slider1.Ticks = collectionTicks;
            slider1.TickFrequency = 1;

            slider1.IsSnapToTickEnabled = true;
            // Set after the ticks and snapping are configured and before the handler is attached,
            // so it displays the stored cell count without writing it back.
            slider1.Value = mydata.Cell;
            slider1.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            slider1.Style = page.Resources["SliderStyle"] as Style;

            Button btn = new Button();
            btn.Content = "Save";
            btn.Name = "Save";
            btn.HorizontalAlignment = HorizontalAlignment.Center;
            btn.VerticalAlignment = VerticalAlignment.Top;
            btn.Margin = new Thickness(0, 120, 0, 0);
            btn.Width = 60;
            btn.Height = 25;
            btn.Style = page.Resources["pop_button"] as Style;
            btn.Click += new RoutedEventHandler(btn_Close_Click);

            Button btl = new Button();
            btl.Content = "-";
            btl.Name = "left";
            btl.FontSize = 18;
            btl.HorizontalAlignment = HorizontalAlignment.Left;
            btl.VerticalAlignment = VerticalAlignment.Top;
            btl.Margin = new Thickness(40, 70, 0, 0);
            btl.Style = page.Resources["pop_button"] as Style;
            btl.Width = 25;
            btl.Height = 20;
            btl.Click += new RoutedEventHandler(btl_cell_Click);

            Button btr = new Button();
            btr.Content = "+";
            btr.Name = "left";
            btr.FontSize = 18;
            btr.HorizontalAlignment = HorizontalAlignment.Right;
            btr.VerticalAlignment = VerticalAlignment.Top;
            btr.Margin = new Thickness(0, 70, 40, 0);
            btr.Style = page.Resources["pop_button"] as Style;
            btr.Width = 25;
            btr.Height = 20;
            btr.Click += new RoutedEventHandler(btr_cell_Click);
            grid.Children.Add(lb);
            grid.Children.Add(slider1);
            grid.Children.Add(btn);
            grid.Children.Add(btr);
            grid.Children.Add(btl);
        }

        /// <summary>
        /// Decrements the slider registered as Slider, bounded by Minimum; the resulting
        /// ValueChanged writes Cell.
        /// </summary>
        void btl_cell_Click(object sender, RoutedEventArgs e)
        {
            Slider sl = (Slider)page.FindName("Slider");
            if (sl.Value - 1 >= sl.Minimum) sl.Value--;
        }

        /// <summary>
        /// Increments the slider registered as Slider, bounded by Maximum.
        /// </summary>
        void btr_cell_Click(object sender, RoutedEventArgs e)
        {
            Slider sl = (Slider)page.FindName("Slider");
            if (sl.Value + 1 <= sl.Maximum) sl.Value++;
        }

        /// <summary>
        /// Each button's TabIndex holds its index in the name array shown by selectMode, and that
        /// index is stored as the mode for the battery's group.
        /// </summary>
        void btn_Mode_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (mydata.BattType < (int)Core.BattType.NIMH)
            {
                mydata.LiPwmMode = btn.TabIndex;
            }
            else if (mydata.BattType < (int)Core.BattType.PB)
            {
                mydata.NiPwmMode = btn.TabIndex;
            }
            else if (mydata.BattType == (int)Core.BattType.PB)
            {
                mydata.PbPwmMode = btn.TabIndex;
            }
            page.cwindow.Close();
        }
        /// <summary>
        /// Shows one button per PWM mode name for the battery's group; types above PB return before
        /// any button is made.
        /// </summary>
        void selectMode()
        {
            Button[] btn;
            string[] name;
            if (mydata.BattType < (int)Core.BattType.NIMH)
            {
                btn = new Button[ChargeData.LiPwmMode_name.Length];
                name = ChargeData.LiPwmMode_name;
            }
            else if (mydata.BattType < (int)Core.BattType.PB)
            {
                btn = new Button[ChargeData.NiPwmMode_name.Length];
                name = ChargeData.NiPwmMode_name;
            }
            else if (mydata.BattType == (int)Core.BattType.PB)
            {
                btn = new Button[ChargeData.PbPwmMode_name.Length];
                name = ChargeData.PbPwmMode_name;
            }
            else return;

            // Lays out two columns at x 50 and 210 and moves down 60 after each odd index: index 0
            // is at (50, 20), 1 at (210, 20), 2 at (50, 80).
            int tick_space = 0;
            for (int i = 0; i < btn.Length; i++)
            {
                btn[i] = new Button();
                btn[i].Name = "bt" + i;
                btn[i].Height = 35;
                btn[i].Content = name[i];
                btn[i].Width = 120;
                btn[i].HorizontalAlignment = HorizontalAlignment.Left;
                btn[i].VerticalAlignment = VerticalAlignment.Top;
                if (i % 2 == 0)
                {
                    btn[i].Margin = new Thickness(50, 20 + tick_space, 0, 0);
                }
                if (i % 2 == 1)
                {
                    btn[i].Margin = new Thickness(210, 20 + tick_space, 0, 0);
                    tick_space += 60;
                }


                btn[i].TabIndex = i;
                btn[i].Style = page.Resources["type_button"] as Style;
                btn[i].Click += new RoutedEventHandler(btn_Mode_Click);
                grid.Children.Add(btn[i]);
            }
        }

        /// <summary>
        /// ChangeBattType is set to 1 only when the picked type differs from the current one;
        /// picking the same type just closes the window.
        /// </summary>
        void btn_type_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (mydata.BattType != btn.TabIndex)
            {
                mydata.BattType = btn.TabIndex;
                mydata.ChangeBattType = 1;
            }
            page.cwindow.Close();
        }

        /// <summary>
        /// Shows one button per battery-type name, with TabIndex holding the type's index.
        /// </summary>
        void selectType()
        {
            Button[] btn = new Button[ChargeData.BattType_name.Length];
            int tick_space = 0;
            for (int i = 0; i < ChargeData.BattType_name.Length; i++)
            {
                btn[i] = new Button();
                btn[i].Name = "bt" + i;
                btn[i].Height = 35;
                btn[i].Content = ChargeData.BattType_name[i];
                btn[i].Width = 100;
                btn[i].HorizontalAlignment = HorizontalAlignment.Left;
                btn[i].VerticalAlignment = VerticalAlignment.Top;
                // Three columns at x 20, 140 and 260, with the row moving down 60 after every
                // third button: index 4 lands in the middle column at y 80.
                if (i % 3 == 0)
                {
                    btn[i].Margin = new Thickness(20, 20 + tick_space, 0, 0);
                }
                else if (i % 3 == 1)
                {
                    btn[i].Margin = new Thickness(140, 20 + tick_space, 0, 0);

                }
                else if (i % 3 == 2)
                {
                    btn[i].Margin = new Thickness(260, 20 + tick_space, 0, 0);
                    tick_space += 60;
                }

                btn[i].TabIndex = i;
                btn[i].Style = page.Resources["type_button"] as Style;
                btn[i].Click += new RoutedEventHandler(btn_type_Click);
                grid.Children.Add(btn[i]);
            }
        }

        /// <summary>
        /// Shared by all Save buttons; it closes the window without writing, since the handlers
        /// have already stored each value.
        /// </summary>
        void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            page.cwindow.Close();
        }

    }
}
