/*
 * Holds the charger's shared data shapes and helpers: getDefautData resets a ChargeData to
 * per-battery-type defaults, JSON converts objects to and from UTF-8 JSON text with
 * DataContractJsonSerializer, EyeCandy registers an attached image property for WPF elements, and
 * Access runs SQL against an OLE DB database. Every Access method first makes sure a working copy
 * of the database exists in the TEMP folder, copying it from the application folder only when
 * missing. It then opens a fresh connection for that single call.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Data;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Media;



namespace ChargeMaster
{
    public static class ConfigData
    {
        
        /// <summary>
        /// Overwrites the mode, current, repeat and cycle settings with fixed values, then picks
        /// voltage limits and a cell cap from BattType, and returns the same object it was given.
        /// Example: BattType 4 with Cell 25 gives Cell 20, CellVoltage 900 and EndVoltage 4;
        /// BattType 2 with Cell 0 keeps 0 through the switch and ends as 3. A BattType outside 0 to
        /// 6 matches no case, so CellVoltage, EndVoltage and a nonzero Cell keep their earlier
        /// values.
        /// </summary>
        public static ChargeData getDefautData(ChargeData cdata)
        {
            cdata.LiPwmMode = 0;
            cdata.NiPwmMode = 0;
            cdata.PbPwmMode = 0;
            cdata.CCurrent = 100;
            cdata.DCurrent = 100;
            cdata.R_PeakCount = 1;
            cdata.CycleType = 1;
            cdata.Cyc_count = 1;
            cdata.Trickle = 0;

            // The case values 0 to 6 line up with the seven entries of ChargeData.BattType_name.
            // Cases 0 to 3 cap Cell at 8, cases 4 and 5 share one branch capped at 20, and case 6
            // caps at 12.
            switch (cdata.BattType)
            {
                case 0:
                    {
                        if (cdata.Cell > 8)
                            cdata.Cell = 8;
                        cdata.CellVoltage = 3200;
                        cdata.EndVoltage = 4200;
                        break;
                    }
                case 1:
                    {
                        if (cdata.Cell > 8)
                            cdata.Cell = 8;
                        cdata.CellVoltage = 3100;
                        cdata.EndVoltage = 4100;
                        break;
                    }
                case 2:
                    {
                        if (cdata.Cell > 8)
                            cdata.Cell = 8;
                        cdata.CellVoltage = 2800;
                        cdata.EndVoltage = 3600;
                        break;
                    }
                case 3:
                    {
                        if (cdata.Cell > 8)
                            cdata.Cell = 8;
                        cdata.CellVoltage = 3000;
                        cdata.EndVoltage = 4350;
                        break;
                    }
                case 4:
                case 5:
                    {
                        if (cdata.Cell > 20)
                            cdata.Cell = 20;
                        cdata.CellVoltage = 900;
                        cdata.EndVoltage = 4;
                        break;
                    }
                case 6:
                    {
                        if (cdata.Cell > 12)
                            cdata.Cell = 12;
                        cdata.CellVoltage = 1800;
                        cdata.EndVoltage = 0;
                        break;
                    }
            }
            // Runs after the clamp so that a zero cell count from any branch, or from an unmatched
            // type, becomes 3.
            if (cdata.Cell == 0)
                cdata.Cell = 3;
            return cdata;
        }
    }

    /// <summary>
    /// The DataMember Order values fix the order of the four text fields in the JSON.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class Language
    {
        [System.Runtime.Serialization.DataMember(Order = 0)]
        public string cn { get; set; }
           
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string en { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 2)]
        public string tw { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 3)]
        public string jp { get; set; }
    }


    /// <summary>
    /// Carries the fields of one version entry; memo nests a Language object, so its text can come
    /// in several languages.
    /// </summary>
    public class versions
    {
        [System.Runtime.Serialization.DataMember(Order = 0,IsRequired = true)]
        public int id { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string version { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 2)]
        public Language memo { get; set; }

        [System.Runtime.Serialization.DataMember(Order = 3)]
        public string download_url { get; set; }

    }


    public static class JSON
    {
       
        /// <summary>
        /// Encodes the input as UTF-8 and reads it back as T; the cast fails if the JSON describes
        /// some other type.
        /// </summary>
        public static T parse<T>(string jsonString)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        
        /// <summary>
        /// Uses the object's runtime type rather than its declared type, so members of a subclass
        /// are written too.
        /// </summary>
        public static string stringify(object jsonObject)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(jsonObject.GetType()).WriteObject(ms, jsonObject);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }

    /// <summary>
    /// Exposes an attached property named Image of type ImageSource, which any DependencyObject can
    /// carry and which defaults to null.
    /// </summary>
    public class EyeCandy : DependencyObject
    {
        public static readonly DependencyProperty ImageProperty;

        public static ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ImageProperty);
        }

        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        /// <summary>
        /// The static constructor assigns ImageProperty before any static member of EyeCandy is
        /// used, so GetImage and SetImage always see a registered property.
        /// </summary>
        static EyeCandy()
        {
            PropertyMetadata metadata = new FrameworkPropertyMetadata(null);
            ImageProperty = DependencyProperty.RegisterAttached(
                "Image", typeof(ImageSource), typeof(EyeCandy), metadata);
        }
    }



    public class ChargeInfo
    {
        public byte workState;   
		public int BattType;
		public int ChargeMode;
		public int ChargeState;
		public int ChargePhase;
		public int SystemError;
		public int ChargeError;
		public int PwmMode;		
		public int DcInBox;
		public int OutVoltage;
		public int Current;
		public int ChargeTimer;
		public int ChargeMah;
		public int ExtTemp;
		public int IntTemp;
		
		public int Intimpedance;
		public int CELL1;
        public int CELL2;
        public int CELL3;
        public int CELL4;
        public int CELL5;
        public int CELL6;
        public int CELL7;
        public int CELL8;
	}


    public class bindData
    {
        public string text { get; set; }
        public int value { get; set; }
        public string title { get; set; }
        public string info { get; set; }
    }

    public class ReptClass
    {
        public double voltage { get; set; }
        public Brush color{ get; set; }
        public string cell { get; set; }
        /// <summary>
        /// Bar height grows 20 units per unit of voltage plus 1, so 4.2 gives 85 and 0 still gives
        /// 1.
        /// </summary>
        public double height { get { return voltage * 20+1; } }
    }

    public class Machine_info
    {
        public string core_type { get; set;}
        public int upgrade_type{ get; set;}
        public bool is_encrypt { get; set; }
        public int customer_id{ get; set;}
        public int language_id{ get; set;}
        public float software_version{ get; set;}
        public float hardware_version{ get; set;}
        public float reserved{ get; set;}
        public byte checksum{ get; set;}
        public string machine_id{ get; set;}
        public int mctype{ get; set;}
    }


   
    /// <summary>
    /// The static name arrays supply display text and icon file names. The instance fields hold one
    /// set of charger settings, which getDefautData fills in.
    /// </summary>
    public class ChargeData
    {

        public static readonly string[] BattType_name = new string[]{
           "LiPo","LiIo","LiFe","LiHv","NiMH","NiCd", "Pb" };

        public static readonly string[] LiPwmMode_name = new string[]{
            "CHARGE","DISCHARGE","STORAGE","FAST CHG","BALANCE" };

        public static readonly string[] NiPwmMode_name = new string[]{
            "CHARGE","AUTO  CHARGE","DISCHARGE","RE-PEAK","CYCLE"};

        public static readonly string[] PbPwmMode_name = new string[]{
            "CHARGE","DISCHARGE"};

        /// <summary>
        /// Mode_name and Mode_name_img each have five entries, so each label at a position pairs
        /// with the icon at that same position.
        /// </summary>
        public static readonly string[] Mode_name = new string[]{
            "Battery Type:","Charger Mode:","Cell:","Current:","More:"};

        public static readonly string[] Mode_name_img = new string[]{
            "icon_batt_type.png","icon_operation.png","icon_batt_cells.png","incon_current.png","icon_cycle.png"       
        };
              
        [System.ComponentModel.Description("电池类型")]
        public int ChangeBattType;
        [System.ComponentModel.Description("电池类型")]
        public int BattType;
        [System.ComponentModel.Description("电池节数")]
        public int Cell;
        [System.ComponentModel.Description("锂电充电模式")]
        public int LiPwmMode;
        [System.ComponentModel.Description("镍氢充电模式")]
        public int NiPwmMode;
        [System.ComponentModel.Description("铅酸充电模式")]
        public int PbPwmMode;
        [System.ComponentModel.Description("充电电流")]
        public int CCurrent;
        [System.ComponentModel.Description("放电电流")]
        public int DCurrent;
        [System.ComponentModel.Description("单节最高电压")]
        public int CellVoltage;
        [System.ComponentModel.Description("单节截至电压")]
        public int EndVoltage;
        [System.ComponentModel.Description("重复充电次数")]
        public int R_PeakCount;
        [System.ComponentModel.Description("循环充放电顺序")]
        public int CycleType;
        [System.ComponentModel.Description("循环充放电次数")]
        public int Cyc_count;
        [System.ComponentModel.Description("涓流充电电流")]
        public int Trickle;
        [System.ComponentModel.Description("循环充电间隔时间")]
        public int CycleTime;
        [System.ComponentModel.Description("充电时间限制使能")]
        public bool TimeLimitEnable;
        [System.ComponentModel.Description("充电时间限制")]
        public int TimeLimit;
        [System.ComponentModel.Description("充电容量限制使能")]
        public bool CapLimitEnable;
        [System.ComponentModel.Description("充电容量限制")]
        public int CapLimit;
        [System.ComponentModel.Description("充电温度限制")]
        public int TempLimit;
        [System.ComponentModel.Description("按键声音使能")]
        public bool KeyBuzz;
        [System.ComponentModel.Description("系统声音使能")]
        public bool SysBuzz;        
        [System.ComponentModel.Description("最低电压")]
        public int InDClow;
        [System.ComponentModel.Description("总电压")]
        public int Voltage;
        /// <summary>
        /// CELL1 to CELL8 give eight per-cell values, the same count as the highest lithium cell
        /// cap in getDefautData.
        /// </summary>
        public int CELL1;
		public int CELL2;
		public int CELL3;
		public int CELL4;
		public int CELL5;
		public int CELL6;
		public int CELL7;
		public int CELL8;
        public byte cmd1;
    }

    public class Access
    {
        /// <summary>
        /// The source file sits next to the executable. Queries run only against the copy at
        /// destin, so changes stay in the TEMP copy and the source file is never written.
        /// </summary>
        public static string source = System.Windows.Forms.Application.StartupPath + "\\ChargeInfo";
        public static string destin = System.Environment.GetEnvironmentVariable("TEMP") + "\\ChargeInfo";
        public static string connectionString = (" Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Access.destin) + ";Persist Security Info=false;Jet OLEDB:Database Password=YOUR_DB_PASSWORD";

        /// <summary>
        /// Runs caller-supplied SQL text without parameters and fills a new DataTable with the
        /// result. On any failure it shows the message in a dialog and then throws again.
        /// </summary>
        public static System.Data.DataTable Query(string sql)
        {
          

            try
            {
                if (!System.IO.File.Exists(destin))
                {
                    // This copy happens only when the TEMP file is missing, so an existing working
                    // copy is kept rather than overwritten.
                    System.IO.File.Copy(source, destin, true);
                }
                using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectionString))
                {
                    conn.Open();
                    OleDbDataAdapter sda = new System.Data.OleDb.OleDbDataAdapter();
                    DataTable tb = new DataTable();
                    sda.SelectCommand = new System.Data.OleDb.OleDbCommand(sql, conn);
                    sda.Fill(tb);
                    conn.Close();
                    return tb;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
                throw e;
            }
         
        }

        /// <summary>
        /// Returns every version row for one SN, highest softwareVersion first. The catch rethrows
        /// without a dialog, so the caller sees the same error as from QueryWith.
        /// </summary>
        public static DataTable QuerySN(string sn)
        {
            try
            {
                return QueryWith("Select * from Versions  where SN=@SN order by softwareVersion  desc", "@SN", sn);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// There is no try block here, so a failure reaches the caller with no message box.
        /// </summary>
        public static DataTable QueryID(int id)
        {
            return QueryWith("Select * from ChargeInfo where ID=@ID", "@ID", id);
        }

        // Runs a select that takes one parameter, copying the database to destin first if needed.
        private static DataTable QueryWith(string strCmd, string name, object value)
        {
            if (!System.IO.File.Exists(Access.destin))
            {
                System.IO.File.Copy(Access.source, Access.destin, true);
            }
            using (OleDbConnection cnn = new System.Data.OleDb.OleDbConnection(Access.connectionString))
            {
                cnn.Open();
                OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(strCmd, cnn);
                // OLE DB binds parameters by position, so this single value fills the one
                // placeholder in strCmd whatever its name.
                cmd.Parameters.AddWithValue(name, value);

                DataTable tb = new DataTable();
                OleDbDataAdapter sda = new System.Data.OleDb.OleDbDataAdapter();
                sda.SelectCommand = cmd;
                sda.Fill(tb);
                cnn.Close();
                return tb;
            }
        }

        /// <summary>
        /// Runs caller-supplied SQL that changes data and returns ExecuteNonQuery's affected-row
        /// count. As in Query, a failure shows a dialog and then throws again.
        /// </summary>
        public static int Execute(string sql)
        {
            try
            {

                if (!System.IO.File.Exists(Access.destin))
                {
                    System.IO.File.Copy(Access.source, Access.destin, true);
                }
                using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectionString))
                {
                    conn.Open();
                    System.Data.OleDb.OleDbCommand com = new System.Data.OleDb.OleDbCommand(sql, conn);
                    int rowAffect = com.ExecuteNonQuery();
                    conn.Close();
                    return rowAffect;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Inserts one Versions row that includes the byte array as its data column, and returns
        /// the affected-row count, which is 1 for a successful insert.
        /// </summary>
        public static int SaveBinaryData(int version_id, string SN, string softwareVersion, string content, byte[] data)
        {
            try
            {

                if (!System.IO.File.Exists(Access.destin))
                {
                    System.IO.File.Copy(Access.source, Access.destin, true);
                }
                string strCmd = "insert into Versions(version_id,SN,softwareVersion,content,data) values(@version_id,@SN,@softwareVersion,@content,@data)";
                using (OleDbConnection cnn = new System.Data.OleDb.OleDbConnection(Access.connectionString))
                {
                    cnn.Open();
                    OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(strCmd, cnn);

                    // These parameters are added in the same order as the VALUES list, which
                    // matters because OLE DB binds them by position, not by name.
                    cmd.Parameters.AddWithValue("@version_id",version_id);
                    cmd.Parameters.AddWithValue("@SN", SN);
                    cmd.Parameters.AddWithValue("@softwareVersion",softwareVersion);
                    cmd.Parameters.AddWithValue("@content", content);
                    cmd.Parameters.AddWithValue("@data", data);
                    int rowAffect = cmd.ExecuteNonQuery();
                    cnn.Close();
                    return rowAffect;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
                throw e;
            }
        }
    }
}
