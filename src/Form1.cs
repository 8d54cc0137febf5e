/*
 * Main window that lists one user's stored meter readings and summaries from an Access (Jet OLE
 * DB) database, and declares the native MeterUsb.dll entry points used to find a meter and read
 * its records over USB or Bluetooth serial. The constructor sizes the download buffers and creates
 * the helper forms. Form1_Load then sets the shared connection string, loads settings and the
 * current user, fills the raw-reading grid and starts backgroundWorker1. The three grid loaders
 * share one pattern: query through dq, bind the first table, hide every column, then show and size
 * a chosen few. m_CurrentUserID, dtFrom, dtTo and Unit decide what LoadGrid selects and shows, so
 * they must be set before it runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Report1.DataClass;
using Microsoft.Reporting.WinForms;
using System.Collections;
using System.Data;
using System.IO.Ports;
using System.Threading;
using System.Runtime.InteropServices;
namespace Report1
{ 
    public partial class Form1 : Form
    {
        private string sWindowTitle = "Welvirel Link";
        /// <summary>
        /// Hold the last result of each grid query; the grids are bound to their first tables, so
        /// these stay referenced while shown.
        /// </summary>
        private DataSet dsGrid, dsSumGrid, dsSumStatistics;
        /// <summary>
        /// Every query in this class goes through this one instance as getDataSet("s1", sql); it
        /// uses the static dataQuery.source set in Form1_Load.
        /// </summary>
        dataQuery dq = new dataQuery();
        /// <summary>
        /// Escaped and placed inside every grid query's WHERE clause, so it picks whose rows the
        /// grids show.
        /// </summary>
        public string m_CurrentUserID = "";

        /// <summary>
        /// LoadGrid compares this case-insensitively with "MMOL/L": "mmol/L" shows the cMmolValue
        /// column, and any other text, including the default, shows cValue.
        /// </summary>
        public string Unit = "mg/dL";
        public string sBackupOfTitle = "";

        public int nComPort;
        public DataSet dsUserInfo;
        public ViewMode currentViewMode;
        /// <summary>
        /// LoadGrid treats dtFrom and dtTo as whole days. It selects uRealDateTime &gt;= dtFrom and
        /// &lt; dtTo plus one day, so a reading at 23:59 on the dtTo day is included and one at the
        /// following midnight is not.
        /// </summary>
        public DateTime dtFrom, dtTo, dtStart;
        public DateTime dtMaxOfCurUser;

        public int nNewRecords;


        public int NumOfDays, ClockPrebr, ClockPrelu, ClockPredi, ClockPostbr, ClockPostlu, ClockPostdi, ClockBedti;
        public double TarUnder, TarPreMin, TarPreMax, TarPostMin, TarPostMax;
        public bool bNeedReCalTrack;
        public bool bNeedReloadView;
        public string[] ColorsOf7Items;
        public int[] viewDirty = new int[7];
        public Hashtable TableProducts;
        public Hashtable TableProductV2;
        public bool IsReportviewerBusy;
        /// <summary>
        /// sMsgContent2 is shown by LoadGrid and LoadSumGrid when a query gives back no table.
        /// </summary>
        const string sMsgContent1 = "Please add new User Infomation at first.";
        const string sMsgContent2 = "Access Database error";
        const string sMsgContent3 = "System is processing Data from Meter,Please wait.";
        const string sMsgContent4 = "Processing Data,please wait for a while...........";
        const string sMsgContent5 = "No Glucose Meter connected";
        const string sMsgContent6 = "No record available in Meter Memory";
        const string sMsgContent7 = "Prolific USB-to-Serial Comm Port Error!";
        const string sMsgContent8 = "Please make sure you really want to erase record in Meter!";
        const string sMsgContent9 = "Meter not support Erase memory!";
        const string sMsgContent10 = "Download Failed, Please connect meter again!";
        const string sNoUserDefaultText = "  ------  ";
        const string sDefaultSummaryTitle = "Days Average Summary";

        // Sum Grid Header Text
        const string sPrebr = "PreBr";
        const string sPrelu = "PreLu";
        const string sPredi = "PreDi";
        const string sPostbr = "PostBr";
        const string sPostlu = "PostLu";
        const string sPostdi = "PostDi";
        const string sBedTi = "BedTi";
        /// <summary>
        /// Unpadded fields, matching the form Jet accepts inside # literals. The second form has
        /// the date only. The colons are quoted so that no culture's time separator replaces them.
        /// </summary>
        const string sDateTimeFormatString = "yyyy-M-d H':'m':'s";
        const string sDateFormatString = "yyyy-M-d";
        public string sDailyMin, sDailyMax, sDailyXinterval, sDailyYinterval, sDailyValueField, sDailyUnit;
        public string sSumDailyMin, sSumDailyMax, sSumDailyXinterval, sSumDailyYinterval, sSumDailyValueField, sSumDailyUnit;
        public int BelowTotal, WithinTotal, AboveTotal;
        /// <summary>
        /// Sizes the download buffers in the constructor: m_Infos gets 1000 RecInfo slots and
        /// m_ReadTempBuf gets 1001 bytes.
        /// </summary>
        const int x_ciMaxRECs = 1000;
        public bool m_bNewUSBMeter;
        private string m_sUSBMeterType = null;
        /// <summary>
        /// Imports from the meter library. Cdecl must match how the library exports them, because
        /// under Cdecl the caller clears the stack and a mismatch unbalances it on each call.
        /// </summary>
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SearchMeter(int nSearchType, int nBtCom);
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint QueryMeterModel();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint QueryMeterModelStr(byte[] buf);
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryMeterActualRecord();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryStartDown();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryStopDown();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QueryPowerOff();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryRecordBuf(byte[] buf, uint nIndex);
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryMeterClearMemory();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryBTSerial(byte[] bufferCom);
        /// <summary>
        /// Meter download state. The constructor assigns most of these again, after the field
        /// initializers have run.
        /// </summary>
        private bool m_bReadAllRecord = false;
        private bool m_bConnected = false;
        private bool m_bReadyForLoad = false;
        private int m_maxRecord;
        private int m_BufferLen = 5;
        private int m_RecordIndex = 0;
        private int m_PreRecIndex = 0;
        private RecInfo[] m_Infos;
        private int m_ErrorCount = 0;
        private int nMaxErrorCount = 6;
        public int nMaxWaitForBT = 60;
        private uint m_uchDeviceType;
        private int m_MeterVersion;
        private COMMSTATUS m_nStatus = COMMSTATUS.INITIAL;
        private byte[] m_ReadTempBuf;
        private int m_ReadTempBufCount = 0;
        private int m_RecordThreshold;
        private Mutex m_Mutex = new Mutex();
        /// <summary>
        /// Exposes m_YearSince to other classes in the assembly without a setter. The shown code
        /// leaves it at its initial 2000.
        /// </summary>
        internal int YearSince
        {
            get { return m_YearSince; }
        }
        /// <summary>
        /// Win32 INI reader: copies the value of key in section of filePath into retVal, up to size
        /// characters, or copies def when the key is absent, and returns the number of characters
        /// copied.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        FormLoad formload;
        public bool m_bBlueTooth= false;
        public int m_nBTTotalCom= 0;
        public int m_nBTCurCom= 0;
        public byte[] m_BTComs= new byte[256];
        public int m_nSpecialCommIndex = -1;
        public bool m_bWaitBTCommMessage = false;
        public int m_nWaitBTErrorCount = 0;
        public FormBluetooth fmb;
        public int m_SuccessComPreTry = 0;
        public bool m_SupportBT = false;
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QueryMeterYearSINCE();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QueryMeterUCNT();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QueryRecDataSize();
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryMeterUSTR(byte[] buf, int nUID);
        [DllImport("MeterUsb.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int QueryDllVERSION(byte[] buf);
        /// <summary>
        /// Asks the library twice on every read and caches nothing. The first call, with a null
        /// buffer, returns the length needed. A buffer of exactly that many bytes is then filled
        /// and decoded as ASCII. A length of zero or less gives null.
        /// </summary>
        internal string m_dllVersion
        {
            get
            {
                int rt = QueryDllVERSION(null);//buffer is null,then get the word size first;
                if (rt > 0)
                {
                    System.Text.ASCIIEncoding converter = new System.Text.ASCIIEncoding();
                    byte[] byteBuf = new byte[rt];
                    QueryDllVERSION(byteBuf);
                    return converter.GetString(byteBuf);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Resets the meter connection and download state and builds the buffers before
        /// InitializeComponent creates the controls. FormLoad and FormBluetooth receive this form
        /// while its controls do not exist yet.
        /// </summary>
        public Form1()
        {
            //Bluetooth Variables
            m_bBlueTooth = false;
            m_BTComs = new byte[256];
            m_nSpecialCommIndex = -1;

            m_bConnected=false;
            m_bReadyForLoad=false;
            // m_maxRecord starts at this threshold of 300 until a meter reports otherwise.
            m_RecordThreshold=300;
            m_maxRecord=m_RecordThreshold;
            m_RecordIndex=0;
            m_nStatus=Form1.COMMSTATUS.INITIAL;
            m_ErrorCount=0;
            m_bReadAllRecord=false;
            m_ReadTempBuf=new byte[x_ciMaxRECs+1];
            m_ReadTempBufCount=0;
            // Each slot is filled with its own RecInfo, so code indexing m_Infos below 1000 never
            // meets a null entry.
            m_Infos=new RecInfo[x_ciMaxRECs];
            for (int i = 0; i < x_ciMaxRECs; i++)
            {
                m_Infos[i] = new RecInfo();
            }
            m_Mutex = new Mutex();

            formload = new FormLoad(this);
            fmb = new FormBluetooth(this);
            ColorsOf7Items = new string[] { "OrangeRed", "LawnGreen", "Gold", "RoyalBlue", "White", "Magenta", "Cyan", "White", "White" };
            InitializeComponent();
        }



        /// <summary>
        /// Field initializers run when the form is constructed, so both paths are fixed to the
        /// executable's folder at that point.
        /// </summary>
        public string m_Oem_FilePath = Application.StartupPath + "\\res\\vercontent.ini";
        public string m_Oem_ImagePath = Application.StartupPath + "\\res\\verlogo.bmp";
        public string m_Oem_AppTitle;
        public string m_Oem_AboutTitle;
        public string m_Oem_Copyright;
        public Image m_Oem_ImageLogo;

        /// <summary>
        /// Runs once when the form first loads. The connection string must be set before
        /// LoadCurrentUserInfo, LoadDirtyValue or LoadGrid can query anything. LoadGrid reads
        /// m_CurrentUserID, dtFrom and dtTo, so whatever sets them has to run before it. The grid
        /// view is then marked current and its toolbar button checked.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            InitialTableProducts();
            // Turns off the debugger's check on control access from non-UI threads, so the
            // background workers can touch controls without raising InvalidOperationException.
            Control.CheckForIllegalCrossThreadCalls = false;
            // Static, so it applies to every dataQuery instance. The database file is expected
            // beside the executable.
            dataQuery.source = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Application.StartupPath + "\\report1.mdb";
            LoadOemInfo();
            LoadCurrentUserInfo();
            LoadDirtyValue();

            currentViewMode = ViewMode.vmGrid;
            LoadGrid();
            btnViewGrid.CheckState = CheckState.Checked;
            // The view mode reaches the worker as DoWorkEventArgs.Argument. RunWorkerAsync throws
            // if this worker is still busy.
            backgroundWorker1.RunWorkerAsync((int)ViewMode.vmPie);

            reportViewer1.RefreshReport();
        }

        private int m_YearSince = 2000;


        /// <summary>
        /// Shows the raw-reading grid in place of panelView and rebinds it to a fresh query. Every
        /// column is hidden, read-only and unsortable, and then nine chosen columns are shown, each
        /// with a share of the grid's width. With a 1000-pixel grid the shares are
        /// 50+60+110+120+120+90+100+80+110 = 840, so cOther gets 160. When the remainder falls
        /// below 50, cOther still gets 50. cIsUsed and cOther stay editable. cDate, cTime and cType
        /// stay unsortable.
        /// </summary>
        private void LoadGrid()
        {
            dg1.Visible = true;
            panelView.Visible = false;
            // The range is half-open on the day after dtTo, and rows come back in cId order.
            string gridSql = "select * from dtRawData where uUserid='" + EscapeSql(m_CurrentUserID) + "' and uRealDateTime >= #" + dtFrom.ToString(sDateTimeFormatString) + "#" + " and uRealDateTime < #" + dtTo.AddDays(1).ToString(sDateTimeFormatString) + "# order by cId ASC";
            dsGrid = dq.getDataSet("s1", gridSql);
            dg1.Columns.Clear();
            // A result with no table counts as a database failure. By this point dg1 is already
            // visible and its columns are cleared, so the dialog appears over an empty grid.
            if (dsGrid.Tables.Count > 0)
            {
                dg1.DataSource = dsGrid.Tables[0];
                for (int i = 0; i < dg1.Columns.Count; i++)
                {
                    dg1.Columns[i].Visible = false;
                    dg1.Columns[i].ReadOnly = true;
                    dg1.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
                int DgWidth = 0;
                dg1.Columns["cId"].Visible = true;
                dg1.Columns["cId"].HeaderText = "ID";
                // An assignment expression yields the assigned value, so DgWidth adds up the
                // requested widths even if the grid clamps a column to its minimum width.
                DgWidth += dg1.Columns["cId"].Width = (int)(dg1.Size.Width * 0.05);
                dg1.Columns["cId"].SortMode = DataGridViewColumnSortMode.Automatic;

                dg1.Columns["cIsUsed"].Visible = true;
                dg1.Columns["cIsUsed"].HeaderText = "Use";
                DgWidth += dg1.Columns["cIsUsed"].Width = (int)(dg1.Size.Width * 0.06);
                dg1.Columns["cIsUsed"].ReadOnly = false;
                dg1.Columns["cIsUsed"].SortMode = DataGridViewColumnSortMode.Automatic;

                dg1.Columns["cDate"].Visible = true;
                dg1.Columns["cDate"].HeaderText = "Date";
                DgWidth += dg1.Columns["cDate"].Width = (int)(dg1.Size.Width * 0.11);
                dg1.Columns["cWD"].Visible = true;
                dg1.Columns["cWD"].HeaderText = "WD";
                DgWidth += dg1.Columns["cWD"].Width = (int)(dg1.Size.Width * 0.12);
                dg1.Columns["cWD"].SortMode = DataGridViewColumnSortMode.Automatic;
                dg1.Columns["cTime"].Visible = true;
                dg1.Columns["cTime"].HeaderText = "Time";
                DgWidth += dg1.Columns["cTime"].Width = (int)(dg1.Size.Width * 0.12);
                dg1.Columns["cTrack"].Visible = true;
                dg1.Columns["cTrack"].HeaderText = "Track";
                DgWidth += dg1.Columns["cTrack"].Width = (int)(dg1.Size.Width * 0.09);
                dg1.Columns["cTrack"].SortMode = DataGridViewColumnSortMode.Automatic;
                dg1.Columns["cType"].Visible = true;
                dg1.Columns["cType"].HeaderText = "Type";
                DgWidth += dg1.Columns["cType"].Width = (int)(dg1.Size.Width * 0.1);
                // Only one of the two value columns is shown, under the same "Value" header, so
                // the grid never lists both units at once.
                if(Unit.ToUpper()=="MMOL/L"){
                    dg1.Columns["cMmolValue"].Visible=true;
                    dg1.Columns["cMmolValue"].HeaderText="Value";
                    DgWidth+=dg1.Columns["cMmolValue"].Width=(int)(dg1.Size.Width * 0.08);
                    dg1.Columns["cMmolValue"].SortMode = DataGridViewColumnSortMode.Automatic;
                }
                else{
                    dg1.Columns["cValue"].Visible=true;
                    dg1.Columns["cValue"].HeaderText="Value";
                    DgWidth+=dg1.Columns["cValue"].Width=(int)(dg1.Size.Width * 0.08);
                    dg1.Columns["cValue"].SortMode = DataGridViewColumnSortMode.Automatic;
                }
                dg1.Columns["cEvent"].Visible = true;
                dg1.Columns["cEvent"].HeaderText = "Event";
                DgWidth += dg1.Columns["cEvent"].Width = (int)(dg1.Size.Width * 0.11);
                dg1.Columns["cEvent"].SortMode = DataGridViewColumnSortMode.Automatic;

                dg1.Columns["cOther"].Visible = true;
                dg1.Columns["cOther"].HeaderText = "Other";
                // The free-text column takes whatever width the other columns leave, but never
                // less than 50 pixels.
                dg1.Columns["cOther"].Width = (dg1.Size.Width - DgWidth) > 50 ? (dg1.Size.Width - DgWidth) : 50;
                dg1.Columns["cOther"].ReadOnly = false;
            }
            else
            {
                FormMsg fm = new FormMsg("Error", sMsgContent2, MessageBtn.MsgBtn_Ok, MessageIcon.MsgIcon_Error);
                fm.ShowDialog();
                return;
            }
        }

        /// <summary>
        /// Binds every dtSumStatistics row for the current user, with no date filter. Seven
        /// meal-slot columns take 9% each, 63% in all, and TypeStat, headed "Date", gets the rest
        /// with a minimum of 50: a 500-pixel grid gives 7 × 45 = 315, leaving 185. When no table
        /// comes back, the grid is simply left cleared and no error dialog appears.
        /// </summary>
        private void LoadSumStatisticsGrid()
        {
            string strSql = "select * from dtSumStatistics where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            dsSumStatistics = dq.getDataSet("s1", strSql);
            dgSummaryAvg.Columns.Clear();
            if (dsSumStatistics.Tables.Count > 0)
            {
                dgSummaryAvg.DataSource = dsSumStatistics.Tables[0];
                for (int i = 0; i < dgSummaryAvg.Columns.Count; i++)
                {
                    dgSummaryAvg.Columns[i].Visible = false;
                    dgSummaryAvg.Columns[i].ReadOnly = true;
                }
                int DgWidth = 0;
                dgSummaryAvg.Columns["TypePrebr"].Visible = true;
                dgSummaryAvg.Columns["TypePrebr"].HeaderText = sPrebr;
                DgWidth += dgSummaryAvg.Columns["TypePrebr"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypePostbr"].Visible = true;
                dgSummaryAvg.Columns["TypePostbr"].HeaderText = sPostbr;
                DgWidth += dgSummaryAvg.Columns["TypePostbr"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypePrelu"].Visible = true;
                dgSummaryAvg.Columns["TypePrelu"].HeaderText = sPrelu;
                DgWidth += dgSummaryAvg.Columns["TypePrelu"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypePostlu"].Visible = true;
                dgSummaryAvg.Columns["TypePostlu"].HeaderText = sPostlu;
                DgWidth += dgSummaryAvg.Columns["TypePostlu"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypePredi"].Visible = true;
                dgSummaryAvg.Columns["TypePredi"].HeaderText = sPredi;
                DgWidth += dgSummaryAvg.Columns["TypePredi"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypePostdi"].Visible = true;
                dgSummaryAvg.Columns["TypePostdi"].HeaderText = sPostdi;
                DgWidth += dgSummaryAvg.Columns["TypePostdi"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypeBedti"].Visible = true;
                dgSummaryAvg.Columns["TypeBedti"].HeaderText = sBedTi;
                DgWidth += dgSummaryAvg.Columns["TypeBedti"].Width = (int)(dgSummaryAvg.Size.Width * 0.09);
                dgSummaryAvg.Columns["TypeStat"].Visible = true;
                dgSummaryAvg.Columns["TypeStat"].HeaderText = "Date";
                dgSummaryAvg.Columns["TypeStat"].Width = (dgSummaryAvg.Size.Width - DgWidth) > 50 ? (dgSummaryAvg.Size.Width - DgWidth) : 50;
            }
        }
        /// <summary>
        /// Same layout as LoadSumStatisticsGrid, but reads dtSumRaw newest first, puts the rest of
        /// the width into TypeDate, and shows the database error dialog when no table comes back.
        /// </summary>
        private void LoadSumGrid()
        {
            string gridSql = "select * from dtSumRaw where uUserid='" + EscapeSql(m_CurrentUserID) + "' order by uRealDateTime Desc";
            dsSumGrid = dq.getDataSet("s1", gridSql);
            dgSummaryRaw.Columns.Clear();
            if (dsSumGrid.Tables.Count > 0)
            {
                dgSummaryRaw.DataSource = dsSumGrid.Tables[0];
                for (int i = 0; i < dgSummaryRaw.Columns.Count; i++)
                {
                    dgSummaryRaw.Columns[i].Visible = false;
                    dgSummaryRaw.Columns[i].ReadOnly = true;
                }
                int DgWidth = 0;
                dgSummaryRaw.Columns["TypePrebr"].Visible = true;
                dgSummaryRaw.Columns["TypePrebr"].HeaderText = sPrebr;
                DgWidth += dgSummaryRaw.Columns["TypePrebr"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypePostbr"].Visible = true;
                dgSummaryRaw.Columns["TypePostbr"].HeaderText = sPostbr;
                DgWidth += dgSummaryRaw.Columns["TypePostbr"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypePrelu"].Visible = true;
                dgSummaryRaw.Columns["TypePrelu"].HeaderText = sPrelu;
                DgWidth += dgSummaryRaw.Columns["TypePrelu"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypePostlu"].Visible = true;
                dgSummaryRaw.Columns["TypePostlu"].HeaderText = sPostlu;
                DgWidth += dgSummaryRaw.Columns["TypePostlu"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypePredi"].Visible = true;
                dgSummaryRaw.Columns["TypePredi"].HeaderText = sPredi;
                DgWidth += dgSummaryRaw.Columns["TypePredi"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypePostdi"].Visible = true;
                dgSummaryRaw.Columns["TypePostdi"].HeaderText = sPostdi;
                DgWidth += dgSummaryRaw.Columns["TypePostdi"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypeBedti"].Visible = true;
                dgSummaryRaw.Columns["TypeBedti"].HeaderText = sBedTi;
                DgWidth += dgSummaryRaw.Columns["TypeBedti"].Width = (int)(dgSummaryRaw.Size.Width * 0.09);
                dgSummaryRaw.Columns["TypeDate"].Visible = true;
                dgSummaryRaw.Columns["TypeDate"].HeaderText = "Date";
                dgSummaryRaw.Columns["TypeDate"].Width = (dgSummaryRaw.Size.Width - DgWidth) > 50 ? (dgSummaryRaw.Size.Width - DgWidth) : 50;
            }
            else
            {
                FormMsg fm = new FormMsg("Error", sMsgContent2, MessageBtn.MsgBtn_Ok, MessageIcon.MsgIcon_Error);
                fm.ShowDialog();
                return;
            }
        }

        /// <summary>
        /// Designer fields, created and wired in InitializeComponent, which the constructor calls
        /// last.
        /// </summary>
        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem meterToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuConnect;
        private ToolStripMenuItem menuLoad;
        private ToolStripMenuItem menuClear;
        private ToolStripMenuItem reportToolStripMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripButton btnClear;
        private SplitContainer splitContainer1;
        private ReportViewer reportViewer1;
        private ToolStripButton btnConnect;
        private ToolStripButton btnDownLoad;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnViewGrid;
        private ToolStripButton btnViewPie;
        private ToolStripButton btnViewAvg;
        private DataGridView dg1;
        private Button btnUser;
        private BackgroundWorker backgroundWorker1;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnPrint;
        private SerialPort serialPort1;
        private System.Windows.Forms.Timer timer1;
        private ToolStripButton btnViewDayLine;
        private ToolStripButton btnViewHourly;
        private ToolStripButton btnViewTestFreq;
        private ToolStripMenuItem menuViewGrid;
        private ToolStripMenuItem menuViewPie;
        private ToolStripMenuItem menuViewAvg;
        private ToolStripMenuItem menuLine;
        private ToolStripMenuItem menuHourly;
        private ToolStripMenuItem menuTestFreq;
        private ToolStripMenuItem menuDistribution;
        private ToolStripMenuItem menuAvgSummary;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem menuPrintPrev;
        private ToolStripButton btnViewDistribution;
        private ToolStripButton btnViewSummary;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem menuOption;
        private Button btnOption;
        private PictureBox picUser;
        private Label label1;
        private Label lbUserName;
        private Panel panelView;
        private DataGridView dgSummaryAvg;
        private DataGridView dgSummaryRaw;
        private Panel panelSummary;
        private Label label3;
        private Label label4;
        private Label label2;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label lbDateInterval;
        private Label lbNumberOfDays;
        private Label lbStartDate;
        private Label lbHypo;
        private Label lbPostMeal;
        private Label lbPreMeal;
        private ToolStripButton DeviceLogo;
        private ImageList imageDevices;
        private Label lbID;
        private Label label9;
        private BackgroundWorker backWorkInsertData;
        private ImageList imageUsers;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem menuAbout;
        private System.Windows.Forms.Timer timerEnumBluetooth;
        private Label label10;
        private Label label11;
        /// <summary>
        /// Public, unlike the other workers, so code outside this class can reach these two
        /// workers.
        /// </summary>
        public BackgroundWorker backWorkerInsertDataUSB;
        private ToolStripMenuItem menuTestgen;
        public BackgroundWorker backWorkRecordBuf;
        private ImageList imageDeviceV2;
    }
}
