/*
 * Holds the plain data types the GUI exchanges. ChargeInfo is a live status snapshot, and
 * ChargeData holds charge settings plus measured voltages. Machine_info carries device identity
 * and upgrade flags, bindData carries bindable text and values, and ReptClass is one bar of a cell
 * voltage chart. ChargeData's static name arrays turn its integer codes into display text.
 * ConfigData.getDefautData fills ChargeData's settings from its BattType. None of these types
 * checks the values stored in it.
 */
using System;
using System.Windows.Media;
using System.IO.Ports;
using System.Windows.Threading;    
using System.ComponentModel;
using System.Runtime.InteropServices;
 
namespace ChargeMaster
{
	/// <summary>
	/// Sequential layout keeps the fields in declaration order for marshalling, so adding or
	/// reordering fields changes the marshalled layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public class ChargeInfo
	{
		public ChargeInfo()
		{
      	}
		
		public byte workState;
		public int BattType;      //电池类型
		public int ChargeMode;    //工作模式
		public int ChargeState;   //充电状态
		public int ChargePhase;   //充电阶段
		public int SystemError;   //系统故障
		public int ChargeError;   //充电错误码
		public int PwmMode;       //输出模式
		public int DcInBox;       //外部电源
		public int OutVoltage;    //输出电压  单位 100mv   如5v输出 值为 50
		public int Current;       //当前电流  单位 100mma 如500mma
		public int ChargeTimer;   //充电时间   单位 秒
		public int ChargeMah;     //放出容量   单位 mah
		public int ExtTemp;       //外部温度   单位 摄氏度
		public int IntTemp;       //内部温度   单位 摄氏度
		public int Intimpedance;  //内阻       单位 10mR    原始值为 5m*当前（mma）  原始值先除 10 再被 单位换算膨胀
		public int CELL1;         	//每节当前电压  //单位 mv 如4234
		public int CELL2;         	//每节当前电压
		public int CELL3;         	//每节当前电压
		public int CELL4;         	//每节当前电压
		public int CELL5;         	//每节当前电压
		public int CELL6;         	//每节当前电压
		public int CELL7;         	//每节当前电压
		public int CELL8;         	//每节当前电压
		
	}
	/// <summary>
	/// Pairs display text with an integer value plus title and info strings for data binding.
	/// </summary>
	public class bindData
    {
		public string text { get; set; }
        public int value { get; set; }
        public string title { get; set; }
        public string info { get; set; }
    } 
	public class ReptClass
    {
		public double voltage{ get;set; }
		/// <summary>
		/// Maps voltage linearly to a bar height of 20 per unit of voltage plus 1. For example, 4.2
		/// gives 85, and 0 gives 1, so a cell at zero still gets a bar.
		/// </summary>
		public double height
		 {
            get 
			{
                return (voltage*20)+1;
            }
        }
		public Brush color{get;set;}
		public string cell{get;set;}
	}
	
	/// <summary>
	/// Uses the same sequential layout as ChargeInfo; its string properties marshal as Unicode.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public class Machine_info
    {
		/// <summary>
		///主机型号 ，可以用  UCD3138064A
		/// </summary>
		public string core_type { get; set; }
		
		  /// <summary>
		///默认  0: 不是升级文件   
		/// 		1: 升级bootloader
		///			2: 升级主程序
		/// </summary>
		public int upgrade_type { get; set; }
		
		
		  /// <summary>
		///升级时通过 SND_CHECK的判断。如果加密升级会返回失败。
		/// false. 不加密   
		/// true :需要加密
		/// </summary>
		public bool is_encrypt { get; set; }

		 /// <summary>
		///客户定制ID
		/// </summary>
		public int customer_id { get; set; }
		
		/// <summary>
		///主机支持语言
		///Language id
		/// </summary>
		public int language_id { get; set; }
		
		
		/// <summary>
		///项目内部使用
		/// x.xx  如2.49
		/// </summary>		
		public float software_version { get; set; }
		
		
		/// <summary>
		///item internal use
		/// y.yy  如8.12
		/// </summary>		
		public float hardware_version { get; set; }       
		
		
		/// <summary>
		///添加到23个字节
		///append to 23 bytes
		/// </summary>	
		public float reserved { get; set; }
		
		
		public byte checksum { get; set; }
		
		/// <summary>
		/// mcu product uid
		/// </summary>	
		public string machine_id { get; set; }
        
    } 
	public class ChargeData
	{		
		/// <summary>
		/// Each array is indexed by the matching integer field. BattType 0 reads LiPo and 5 reads
		/// Pb, the same cases getDefautData switches on. A code outside an array's range throws
		/// IndexOutOfRangeException on lookup.
		/// </summary>
		public static readonly string[] BattType_name = {"LiPo","LiIo","LiFe","NiMH","NiCd","Pb"};
		public static readonly string[] LiPwmMode_name = {"CHARGE","DISCHARGE","STORAGE","FAST CHG","BALANCE"};
		/// <summary>
		/// NiPwmMode names serve both NiMH and NiCd, while PbPwmMode has only two entries, so Pb
		/// codes above 1 have no name.
		/// </summary>
		public static readonly string[] NiPwmMode_name = {"CHARGE","AUTO  CHARGE","DISCHARGE","RE-PEAK","CYCLE"};
		public static readonly string[] PbPwmMode_name = {"CHARGE","DISCHARGE"};
		
		/// <summary>
		/// 模式描述，获取手机序列化数据
		/// </summary>
		public static readonly string[] Mode_name = {"Battery Type:","Charge Mode:","Cell:","Current:","More:"};
		
		/// <summary>
		/// 模式描述图片名称，获取手机序列化数据
		/// </summary>
		public static readonly string[] Mode_name_img = {"icon_batt_type.png","icon_operation.png","icon_batt_cells.png","incon_current.png","icon_cycle.png"};
		
		/// <summary>
		/// This field is separate from BattType; getDefautData reads and writes only BattType.
		/// </summary>
		[Description("电池类型")]
		public int ChangeBattType;
		
		[Description("电池类型")]
		public int BattType;      //电池类型
		[Description("电池节数")]
		public int Cell;          //电池节数
		[Description("锂电充电模式")]
		public int LiPwmMode;     //锂电充电模式
		[Description("镍氢充电模式")]
		public int NiPwmMode;     //镍氢充电模式
        [Description("铅酸充电模式")]
        public int PbPwmMode;     //铅酸充电模式
		[Description("充电电流")]
		public int CCurrent;      //充电电流
		[Description("放电电流")]
		public int DCurrent;      //放电电流
		/// <summary>
		/// getDefautData sets CellVoltage and EndVoltage together from BattType, and for Pb
		/// EndVoltage is 0.
		/// </summary>
		[Description("单节最高电压")]
		public int CellVoltage;   //单节最高电压
		[Description("单节截至电压")]
		public int EndVoltage;    //单节截至电压 
		[Description("重复充电次数")]
		public int R_PeakCount;   //重复充电次数
		[Description("循环充放电顺序")]
		public int CycleType;     //循环充放电模式
		[Description("循环充放电次数")]
		public int Cyc_count;     //循环充放电次数
		[Description("涓流充电电流")]
		public int Trickle;       //涓流充电电流
		[Description("循环充电间隔时间")]
		public int CycleTime;     //循环充电间隔时间
		
		//充电限制设置
		[Description("充电时间限制使能")]
		public bool TimeLimitEnable ;
		[Description("充电时间限制")]
		public int TimeLimit;
		[Description("充电容量限制使能")]
		public bool CapLimitEnable;
		[Description("充电容量限制")]
		public int CapLimit;
		[Description("充电温度限制")]
		public int TempLimit;
		[Description("按键声音使能")]
		public bool KeyBuzz;
		[Description("系统声音使能")]
		public bool SysBuzz;
		[Description("最低电压")]
		public int InDClow;			
		
		[Description("总电压")]
		public int Voltage;			//电池端实时总电压
		public int CELL1;           //单节电压 = 总电压/电池节数
		public int CELL2;
		public int CELL3;
		public int CELL4;
		public int CELL5;
		public int CELL6;
		public int CELL7;
		public int CELL8;
		
		public byte cmd1;//上位机判断 手机是否 按下了操作键。1有动作，0无动作	
		

	}
}
