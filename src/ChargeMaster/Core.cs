namespace ChargeMaster.Core
{
    /// <summary>
    /// The home page's options, in the order of ChargeData.Mode_name.
    /// </summary>
    public enum OptionType
    {
        BATTERY_TYPE = 0,
        PWM_MODE = 1,
        CELL_COUNT = 2,
        CURRENT = 3,
        CYCLE = 4
    }

    /// <summary>
    /// Indexes of ChargeData.BattType_name.
    /// </summary>
    public enum BattType
    {
        NIMH = 4,
        NICD = 5,
        PB = 6
    }
}
