namespace ChargeMaster
{
    /// <summary>
    /// Values that DealtransferData.sendData compares with the int fields of ChargeData.
    /// </summary>
    public static class DealData
    {
        /// <summary>
        /// Indexes of ChargeData.BattType_name.
        /// </summary>
        public static class Battery_Type
        {
            public const int NiMH = 4;
            public const int PB = 6;
        }

        /// <summary>
        /// Indexes of ChargeData.NiPwmMode_name.
        /// </summary>
        public static class NiCharge_PWM_Mode
        {
            public const int Fast = 0;
            public const int Auto = 1;
            public const int Cycle = 4;
        }
    }
}
