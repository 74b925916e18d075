/*
 * Resets a ChargeData to default settings for its battery type. getDefautData first writes the
 * settings shared by all types: modes, currents, cycle and trickle values. It then picks per-cell
 * voltages and a cell-count ceiling from BattType. It changes the caller's object in place and
 * returns that same instance.
 */
namespace ChargeMaster
{
    public static class ConfigData
	{	
		static public float maxChgCurrent = 10.0f; 
		static public float maxDchCurrent = 5.0f;
		
		static public ChargeData getDefautData(ChargeData cdata){
			cdata.LiPwmMode = 0;
			cdata.NiPwmMode = 0;
			cdata.PbPwmMode = 0;
			cdata.CCurrent  = 100;
			cdata.DCurrent  = 100;
			cdata.R_PeakCount = 1;
			cdata.CycleType = 1;
			cdata.Cyc_count = 1;
			cdata.Trickle = 250;

			// BattType indexes ChargeData.BattType_name, so cases 0 to 5 are LiPo, LiIo, LiFe,
			// NiMH, NiCd and Pb; any other value leaves Cell, CellVoltage and EndVoltage
			// untouched.
			switch(cdata.BattType){
				case 0:
					if(cdata.Cell > 6) cdata.Cell = 6;
					cdata.CellVoltage = 3000 ;
					cdata.EndVoltage = 4200 ;
				break;
				case 1:
					if(cdata.Cell > 6) cdata.Cell = 6;
					cdata.CellVoltage = 2500 ;
					cdata.EndVoltage = 4100 ;
				break;
				case 2:
					if(cdata.Cell > 6) cdata.Cell = 6;
					cdata.CellVoltage = 2000 ;
					cdata.EndVoltage = 3600 ;
				break;
				case 3:
				case 4:
					if(cdata.Cell > 15) cdata.Cell = 15;
					cdata.CellVoltage = 900 ;
					cdata.EndVoltage = 15 ;
				break;
				case 5:
					if(cdata.Cell > 10) cdata.Cell = 10;
					cdata.CellVoltage = 1800 ;
					cdata.EndVoltage = 0 ;
				break;
			}
			// This runs after the clamp, so NiMH with Cell 0 ends at 3 while NiMH with Cell 20
			// ends at 15.
			if(cdata.Cell == 0) cdata.Cell = 3 ;

			return cdata;
    	}
	}
};
