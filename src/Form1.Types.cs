namespace Report1
{
    public partial class Form1
    {
        /// <summary>
        /// The views of the main window. viewDirty is indexed by mode - 2, so the chart modes
        /// run on from vmPie = 2.
        /// </summary>
        public enum ViewMode { vmGrid = 1, vmPie = 2, vmAverage, vmLine, vmHourly, vmTestFreq, vmDistribution, vmAvgSum }

        /// <summary>
        /// States of the serial-port download in timer1_Tick and AnalyzeRec.
        /// </summary>
        public enum COMMSTATUS
        {
            INITIAL, WAIT_06H, OK_06H, WAIT_3206H, OK_3206H, WAIT_0604H, OK_0604H, WAIT_05EDH, NEED_05E6H,
            WAIT_05E6H, NEED_05E7H, WAIT_05E7H, NEED_DOWN, START_DOWN, DOWN_COMPLETE, START_ERASE, WAIT_ERASE
        }
    }
}
