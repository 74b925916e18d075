/*
 * Lets the user build, edit and delete stored charging programs in the ChargeInfo table and lists
 * them beside the form. The program being edited lives in the shared cdata object, with currents
 * and voltages in whole milli-units. Edit loads a row into cdata. changeSelect then sets control
 * ranges, visibility and mode names for the battery type, and bindChargeData copies cdata into the
 * controls. Save copies the controls back into cdata, inserts or updates depending on id, and
 * reloads the list. Double-clicking a list entry hands its row ID to the owning window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;

namespace ChargeMaster
{
    /// <summary>
    /// Interaction logic for PageProgrom.xaml
    /// </summary>
    public partial class PageProgrom : Page
    {
        /// <summary>
        /// Must be assigned through ParentWindow before a list entry is double-clicked, because the
        /// double-click handler calls it with no null check.
        /// </summary>
        private MainWindow parentWindow;
        public MainWindow ParentWindow { get { return parentWindow; } set { parentWindow = value; } }
        /// <summary>
        /// Holds the program being edited: currents in mA and voltages in mV, except that NiCd and
        /// NiMH keep the peak count in EndVoltage. It starts from the configured defaults and is
        /// reused across edits, so fields a later step does not set keep their earlier values.
        /// </summary>
        public ChargeData cdata;
        /// <summary>
        /// Row ID of the program being edited. 0 means the next save inserts a new row. Edit sets
        /// it, while addnew and delete put it back to 0.
        /// </summary>
        private int id;
        /// <summary>
        /// initCdata has to run before bindCobOption. Giving cob_type its items and selecting value
        /// 0 raises SelectionChanged, which runs changeSelect, and changeSelect reads cdata.
        /// </summary>
        public PageProgrom()
        {
            InitializeComponent();

            initCdata();
            bindCobOption(cob_type, ChargeData.BattType_name);
            bindListData();
        }
        /// <summary>
        /// Only the name, type and mode are reset; the numeric controls keep their current values.
        /// Setting id to 0 makes the next save insert a new row.
        /// </summary>
        public void addnew() 
        {
            tx_name.Text = "";
            cob_type.SelectedIndex = 0;
            cob_option.SelectedIndex = 0;
            id = 0;
        }
        /// <summary>
        /// Pulls each up-down value back inside its current Minimum..Maximum after changeSelect has
        /// changed the ranges. For example, 8 cells entered for NiMH (maximum 15) become 6 after
        /// switching to LiPo. Lifted nullable comparisons are false when either side is null, so an
        /// empty value or unset bound is left as it is.
        /// </summary>
        public void checkData()
        {
            if(cob_cell.Value>cob_cell.Maximum&&cob_cell.Value!=null&&cob_cell.Maximum!=null)
            {
                cob_cell.Value=cob_cell.Maximum;
            }
            if(cob_cell.Value<cob_cell.Minimum&&cob_cell.Value!=null&&cob_cell.Minimum!=null)
            {
                cob_cell.Value=cob_cell.Minimum;
            }
            if(cob_current.Value>cob_current.Maximum&&cob_current.Value!=null && cob_current.Maximum !=null)
            {
                cob_current.Value=cob_current.Maximum;
            }
            if(cob_current.Value<cob_current.Minimum&&cob_current.Value!=null && cob_current.Minimum !=null)
            {
                cob_current.Value=cob_current.Minimum;
            }
            if(cob_dcurrent.Value>cob_dcurrent.Maximum&&cob_dcurrent.Value!=null&&cob_dcurrent.Maximum!=null)
            {
                cob_dcurrent.Value=cob_dcurrent.Maximum;
            }
            if(cob_dcurrent.Value<cob_dcurrent.Minimum&&cob_dcurrent.Value!=null&&cob_dcurrent.Minimum!=null)
            {
                cob_dcurrent.Value=cob_dcurrent.Minimum;
            }
            if(cob_ch_end_voltage.Value>cob_ch_end_voltage.Maximum&&cob_ch_end_voltage.Value!=null&&cob_ch_end_voltage.Maximum!=null)
            {
                cob_ch_end_voltage.Value=cob_ch_end_voltage.Maximum;
            }
            if(cob_ch_end_voltage.Value<cob_ch_end_voltage.Minimum&&cob_ch_end_voltage.Value!=null&&cob_ch_end_voltage.Minimum!=null)
            {
                cob_ch_end_voltage.Value=cob_ch_end_voltage.Minimum;
            }
            if(cob_dch_cellvoltage.Value>cob_dch_cellvoltage.Maximum&&cob_dch_cellvoltage.Value!=null&&cob_dch_cellvoltage.Maximum!=null)
            {
                cob_dch_cellvoltage.Value=cob_dch_cellvoltage.Maximum;
            }
            if(cob_dch_cellvoltage.Value<cob_dch_cellvoltage.Minimum&&cob_dch_cellvoltage.Value!=null&&cob_dch_cellvoltage.Minimum!=null)
            {
                cob_dch_cellvoltage.Value=cob_dch_cellvoltage.Minimum;
            }
            if(cob_dpeak.Value>cob_dpeak.Maximum&&cob_dpeak.Value!=null&&cob_dpeak.Maximum!=null)
            {
                cob_dpeak.Value=cob_dpeak.Maximum;
            }
            if(cob_dpeak.Value<cob_dpeak.Minimum&&cob_dpeak.Value!=null&&cob_dpeak.Minimum!=null)
            {
                cob_dpeak.Value=cob_dpeak.Minimum;
            }
            if(cob_trick.Value>cob_trick.Maximum&&cob_trick.Value!=null&&cob_trick.Maximum!=null)
            {
                cob_trick.Value=cob_trick.Maximum;
            }
            if(cob_trick.Value<cob_trick.Minimum&&cob_trick.Value!=null&&cob_trick.Minimum!=null)
            {
                cob_trick.Value=cob_trick.Minimum;
            }
            if(cob_cyctimes.Value>cob_cyctimes.Maximum&&cob_cyctimes.Value!=null&&cob_cyctimes.Maximum!=null)
            {
                cob_cyctimes.Value=cob_cyctimes.Maximum;
            }
            if(cob_cyctimes.Value<cob_cyctimes.Minimum&&cob_cyctimes.Value!=null&&cob_cyctimes.Minimum!=null)
            {
                cob_cyctimes.Value=cob_cyctimes.Minimum;
            }
        }
        /// <summary>
        /// Milli-units become display units through floating division. For example, CCurrent 2500
        /// becomes 2.5 A; integer division would give 2.
        /// </summary>
        public void bindChargeData()
        {
            cob_cell.Value = cdata.Cell;
            cob_current.Value = (cdata.CCurrent * 1.0 / 1000);
            cob_dcurrent.Value = (cdata.DCurrent * 1.0 / 1000);
            cob_ch_end_voltage.Value = (cdata.EndVoltage * 1.0 / 1000);
            cob_dch_cellvoltage.Value = (cdata.CellVoltage * 1.0 / 1000);
            // The raw EndVoltage goes into the peak control because for NiCd and NiMH the save
            // handler stores the peak count in that field.
            cob_dpeak.Value = cdata.EndVoltage;
            cob_trick.Value = cdata.Trickle;
            // CycleType 1 checks D>C and 0 checks C>D.
            ck_d_c.IsChecked = (cdata.CycleType==1);
            ck_c_d.IsChecked = (cdata.CycleType==0);
            cob_cyctimes.Value=cdata.Cyc_count;
        }

        /// <summary>
        /// Builds one list entry per stored row, highest ID first. The title joins the name, the
        /// battery type name and a mode name. BattType picks which mode column is read: 0–2 use
        /// LiPwmMode, 3–4 use NiPwmMode and 5 uses PbPwmMode. Info shows both currents in amps with
        /// one decimal, e.g. 1500 becomes "1.5A".
        /// </summary>
        public void bindListData()
        {
            DataTable dt = Access.Query("Select * from ChargeInfo order by id desc");
            IList<bindData> list = new List<bindData>();
            for(int i=0;i<dt.Rows.Count;i++)
            {
                String info = "";
                String title = dt.Rows[i]["Name"].ToString()+" "+ChargeData.BattType_name[Convert.ToInt32(dt.Rows[i]["BattType"])];
                switch(Convert.ToInt32(dt.Rows[i]["BattType"]))
                {
                    case 0:
                    case 1:
                    case 2:
                         title = title+" "+ChargeData.LiPwmMode_name[Convert.ToInt32(dt.Rows[i]["LiPwmMode"])];
                        break;
                    case 3:
                    case 4:
                          title = title+" "+ChargeData.NiPwmMode_name[Convert.ToInt32(dt.Rows[i]["NiPwmMode"])];
                        break;
                    case 5:
                          title = title+" "+ChargeData.PbPwmMode_name[Convert.ToInt32(dt.Rows[i]["PbPwmMode"])];
                        break;
                }
                info = info+"  Current:"+(Convert.ToInt32(dt.Rows[i]["CCurrent"])*1.0/1000).ToString("0.0")+"A";
                info = info+"  DCurrent:"+(Convert.ToInt32(dt.Rows[i]["DCurrent"])*1.0/1000).ToString("0.0")+"A";
                // value carries the row ID. The item template binds it into the Tag of the Edit,
                // Delete and double-click targets.
                list.Add(new bindData { title = title, info = info, value =Convert.ToInt32(dt.Rows[i]["ID"]) });
            }
            this.list_progroms.ItemsSource = list;
            // WPF selects the item whose value is 0 and clears the selection when no item has that
            // value.
            this.list_progroms.SelectedValue=0;
        }

        /// <summary>
        /// The Tag of the clicked TextBlock holds the row ID. That ID stays in id so the next save
        /// updates this row instead of inserting one.
        /// </summary>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            TextBlock btn = (TextBlock)sender;
             id = Convert.ToInt32(btn.Tag);
            DataTable temp = Access.Query("Select * from ChargeInfo where id=" + id);
            if (temp.Rows.Count > 0)
            {
                DataRow dr = temp.Rows[0];
                tx_name.Text = dr["name"].ToString();
                cdata.BattType=Convert.ToInt32(dr["BattType"]);
                cdata.LiPwmMode = Convert.ToInt32(dr["LiPwmMode"]);
                cdata.NiPwmMode = Convert.ToInt32(dr["NiPwmMode"]);
                cdata.PbPwmMode = Convert.ToInt32(dr["PbPwmMode"]);
                cdata.Cell = Convert.ToInt32(dr["Cell"]);
                cdata.CCurrent = Convert.ToInt32(dr["CCurrent"]);
                cdata.DCurrent = Convert.ToInt32(dr["DCurrent"]);
                cdata.CellVoltage = Convert.ToInt32(dr["CellVoltage"]);
                cdata.EndVoltage = Convert.ToInt32(dr["EndVoltage"]);
                cdata.R_PeakCount = Convert.ToInt32(dr["R_PeakCount"]);
                cdata.CycleType = Convert.ToInt32(dr["CycleType"]);
                cdata.Cyc_count = Convert.ToInt32(dr["Cyc_count"]);
                cdata.Trickle = Convert.ToInt32(dr["Trickle"]);
                // Setting the type can raise SelectionChanged. The explicit changeSelect call
                // makes sure ranges and mode names are refreshed even when the type is unchanged,
                // and it runs before bindChargeData writes the loaded values.
                cob_type.SelectedValue = (int)cdata.BattType;
                changeSelect(cdata.BattType);
                bindChargeData();
            }
        }

        /// <summary>
        /// After the row is removed and the list reloaded, id goes back to 0 so a following save
        /// inserts rather than updating the removed row. Marking the event handled stops the
        /// MouseUp from bubbling further up the list item.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            TextBlock btn = (TextBlock)sender;
             id = Convert.ToInt32(btn.Tag);
             Access.Execute("delete from ChargeInfo where id=" + id);
             bindListData();
             id = 0;
             e.Handled = true;
        }

        /// <summary>
        /// Generic fields are copied first, and the switch below then overrides them per battery
        /// type. Display values are scaled to milli-units, e.g. 1.5 A becomes 1500. Convert.ToInt32
        /// turns an empty nullable value into 0.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            if (tx_name.Text == "")//没有命名 就默认 Charge Model
            {
                tx_name.Text = "Charge Model";
            }
            this.cdata.Cell = Convert.ToInt32(cob_cell.Value);
            this.cdata.CCurrent = Convert.ToInt32(cob_current.Value*1000);
            this.cdata.DCurrent = Convert.ToInt32(cob_dcurrent.Value*1000);
            this.cdata.Trickle = Convert.ToInt32(cob_trick.Value);
            // A checked D>C stores 1; unchecked, or null, stores 0 (C>D).
            this.cdata.CycleType = Convert.ToInt32(ck_d_c.IsChecked);
            this.cdata.Cyc_count = Convert.ToInt32(cob_cyctimes.Value);
            this.cdata.BattType = Convert.ToInt32(cob_type.SelectedValue);
            this.cdata.CellVoltage = Convert.ToInt32(cob_dch_cellvoltage.Value * 1000);
            this.cdata.EndVoltage = Convert.ToInt32(cob_ch_end_voltage.Value * 1000);
            switch (this.cdata.BattType)
            {
                case (int)(BATTERY_TYPE.BATTERY_TYPE_LIFEPO4):
                    cdata.LiPwmMode = Convert.ToInt32(cob_option.SelectedValue);
                    break;
                case (int)(BATTERY_TYPE.BATTERY_TYPE_LIHV):
                    cdata.LiPwmMode = Convert.ToInt32(cob_option.SelectedValue);
                    break;
                case (int)(BATTERY_TYPE.BATTERY_TYPE_LIPO):
                    cdata.LiPwmMode = Convert.ToInt32(cob_option.SelectedValue);
                    break;
                case (int)(BATTERY_TYPE.BATTERY_TYPE_NICD):
                case (int)(BATTERY_TYPE.BATTERY_TYPE_NIMH):
                    // For NiCd and NiMH, EndVoltage holds the peak count from cob_dpeak rather
                    // than a voltage, which matches how bindChargeData reads it back.
                    this.cdata.CellVoltage=  Convert.ToInt32(cob_dch_cellvoltage.Value * 1000);
                    this.cdata.EndVoltage = Convert.ToInt32(cob_dpeak.Value);
                    cdata.NiPwmMode = Convert.ToInt32(cob_option.SelectedValue);
                    break;
                case (int)(BATTERY_TYPE.BATTERY_TYPE_PB):
                    // Lead-acid ignores the voltage controls and always stores EndVoltage 0 and
                    // CellVoltage 1800.
                    this.cdata.EndVoltage = 0;
                    this.cdata.CellVoltage =1800;
                    cdata.PbPwmMode = Convert.ToInt32(cob_option.SelectedValue);
                    break;
            }
            // addnew runs after the save, so even after an update the form returns to new-program
            // mode with id 0.
            saveCdata();
            this.addnew();
            e.Handled = true;
        }

        /// <summary>
        /// Builds the SQL by concatenation. Single quotes in the name are doubled so it stays one
        /// string literal, e.g. Pack 'A' becomes Pack ''A''. All other values are integers. id 0
        /// inserts a row; any other id updates that row.
        /// </summary>
        private void saveCdata()
        {
            String sql = "";
            String name = tx_name.Text.Replace("'", "''");
            if (id == 0)
            {
                sql = "insert into ChargeInfo(Name,BattType,Cell,LiPwmMode,NiPwmMode,PbPwmMode,CCurrent,DCurrent,CellVoltage,EndVoltage,R_PeakCount,CycleType,Cyc_count,Trickle) values('"+name+"',"+cdata.BattType+","+cdata.Cell+","+cdata.LiPwmMode+","+cdata.NiPwmMode+","+cdata.PbPwmMode+","+cdata.CCurrent+","+cdata.DCurrent+","+cdata.CellVoltage+","+cdata.EndVoltage+","+cdata.R_PeakCount+","+cdata.CycleType+","+cdata.Cyc_count+","+cdata.Trickle+")";
            }
            else
            {
                sql = "update ChargeInfo set Name='"+name+"',BattType="+cdata.BattType+",Cell="+cdata.Cell+",LiPwmMode="+cdata.LiPwmMode+",NiPwmMode="+cdata.NiPwmMode+",PbPwmMode="+cdata.PbPwmMode+",CCurrent="+cdata.CCurrent+",DCurrent="+cdata.DCurrent+",CellVoltage="+cdata.CellVoltage+",EndVoltage="+cdata.EndVoltage+",R_PeakCount="+cdata.R_PeakCount+",CycleType="+cdata.CycleType+",Cyc_count="+cdata.Cyc_count+",Trickle="+cdata.Trickle+" where id="+id;
            }
            Access.Execute(sql);
            this.bindListData();
        }

        /// <summary>
        /// Sets current limits from ConfigData first, then the limits for the type. Types numbered
        /// below NICD get the lithium layout: up to 6 cells, the end-voltage row shown, the
        /// peak/trickle grid hidden and lithium mode names. The switch then sets voltage ranges per
        /// type. NiCd and NiMH allow 15 cells and swap the end-voltage row for the peak/trickle
        /// grid. Lead-acid allows 10 cells and pins the end voltage at 1.8. checkData runs last so
        /// every value fits the new ranges.
        /// </summary>
        private void changeSelect(int type)
        {
            cob_current.Minimum = 0.1;
            cob_current.Maximum = ConfigData.maxChgCurrent;
            cob_dcurrent.Minimum = 0.1;
            cob_dcurrent.Maximum = ConfigData.maxDchCurrent;
            if (type < (int)BATTERY_TYPE.BATTERY_TYPE_NICD)
            {
                cob_cell.Maximum = 6;
                this.cob_ch_end_voltage.Visibility = System.Windows.Visibility.Visible;
                this.lab_endVoltage.Visibility = System.Windows.Visibility.Visible;
                this.lab_v_v.Visibility = System.Windows.Visibility.Visible;
                this.grid_ni_info.Visibility = System.Windows.Visibility.Hidden;
                // bindCobOption resets the selection to 0, so the stored mode is selected again
                // right after it.
                this.bindCobOption(this.cob_option, ChargeData.LiPwmMode_name);
                this.cob_option.SelectedValue = cdata.LiPwmMode;
            }
            switch (type)
            {
                case (int)BATTERY_TYPE.BATTERY_TYPE_LIHV:
                    cob_ch_end_voltage.Minimum = 4.0;
                    cob_ch_end_voltage.Maximum = 4.3;
                    cob_dch_cellvoltage.Minimum= 3.0;
                    cob_dch_cellvoltage.Maximum = 3.3;
                    break;
                case (int)BATTERY_TYPE.BATTERY_TYPE_LIPO:
                    cob_ch_end_voltage.Minimum = 3.9;
                    cob_ch_end_voltage.Maximum = 4.2;
                    cob_dch_cellvoltage.Minimum = 2.5;
                    cob_dch_cellvoltage.Maximum = 2.8;
                    break;
                case (int)BATTERY_TYPE.BATTERY_TYPE_LIFEPO4:
                    cob_ch_end_voltage.Minimum = 3.4;
                    cob_ch_end_voltage.Maximum = 3.7;
                    cob_dch_cellvoltage.Minimum = 2.0;
                    cob_dch_cellvoltage.Maximum = 2.3;
                    break;
                case (int)(BATTERY_TYPE.BATTERY_TYPE_NICD):
                case (int)(BATTERY_TYPE.BATTERY_TYPE_NIMH):
                    cob_cell.Maximum = 15;
                    cob_ch_end_voltage.Minimum = 0.1;
                    cob_ch_end_voltage.Maximum = 1.0;
                    cob_dch_cellvoltage.Minimum = 0.1;
                    cob_dch_cellvoltage.Maximum = 1.0;
                    this.cob_ch_end_voltage.Visibility = System.Windows.Visibility.Hidden;
                    this.lab_endVoltage.Visibility = System.Windows.Visibility.Hidden;
                    this.lab_v_v.Visibility = System.Windows.Visibility.Hidden;
                    this.grid_ni_info.Visibility = System.Windows.Visibility.Visible;
                    this.bindCobOption(this.cob_option, ChargeData.NiPwmMode_name);
                    cob_option.SelectedValue = cdata.NiPwmMode;
                    break;
                case (int)(BATTERY_TYPE.BATTERY_TYPE_PB):
                    cob_cell.Maximum = 10;
                    cob_ch_end_voltage.Minimum = 1.8;
                    cob_ch_end_voltage.Maximum = 1.8;
                    this.grid_ni_info.Visibility = System.Windows.Visibility.Hidden;
                    this.bindCobOption(this.cob_option, ChargeData.PbPwmMode_name);
                    cob_option.SelectedValue = cdata.PbPwmMode;
                    break;
            }
            checkData();
        }

        /// <summary>
        /// Recomputes ranges for the newly chosen type, then reloads the list.
        /// </summary>
        private void cob_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb=(ComboBox)sender;
            changeSelect(Convert.ToInt32(cb.SelectedValue));
            bindListData();
        }


        /// <summary>
        /// Each entry pairs a display name with its array index. The index is the mode or type
        /// number stored in the database, e.g. the second name gets value 1. The first entry is
        /// selected.
        /// </summary>
        private void bindCobOption(ComboBox cb,String[] items) 
        {
            IList<bindData> list = new List<bindData>();
            for (int i = 0; i < items.Length; i++)
            {
                list.Add(new bindData { text = items[i], value = i });
            }
            cb.ItemsSource = list;
            cb.DisplayMemberPath = "text";
            cb.SelectedValuePath = "value";
            cb.SelectedValue = 0;
        }

        private void initCdata() {
            cdata = new ChargeData();
        // The object returned by getDefautData replaces cdata, so the defaults come from that
        // call.
        cdata=  ConfigData.getDefautData(cdata);;
        }

        private void btn_addnew_Click(object sender, RoutedEventArgs e)
        {
            addnew();
        }

        /// <summary>
        /// The Tag holds the row ID. Convert.ToInt16 throws OverflowException for IDs above 32767.
        /// </summary>
        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ContentControl cc = (ContentControl)sender;
            parentWindow.chageHomeChagedata(Convert.ToInt16(cc.Tag));
        }
    }
}
