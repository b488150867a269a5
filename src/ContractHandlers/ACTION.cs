namespace SmartWirelessAddin.ContractHandlers
{
    /// <summary>
    /// The report types of the native engine: the repair steps 1 to 6, whose numbers Do-RevokeAction
    /// also takes, and the repair-count report.
    /// </summary>
    public enum ACTION
    {
        STEP_ADAPTER = 1,
        STEP_OS = 2,
        STEP_CHIPSET = 3,
        STEP_BIOS = 4,
        STEP_FTM = 5,
        STEP_EVCHARGE = 6,
        EVT_NUM = 7
    }
}
