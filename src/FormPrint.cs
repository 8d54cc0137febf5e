/*
 * Shows a print preview of whichever chart or table the main window is currently displaying, using
 * a local report definition and data read from an OLE DB database. When the form loads, it reads
 * the main form's view mode and picks one branch. That branch queries the user's rows, loads them
 * into typed DataSet tables, loads the embedded report definition and binds each table to the
 * report under a fixed data source name. Every branch filters by the current user ID from the main
 * form, and some also use its unit, date range and filter strings. After any branch, the viewer is
 * switched to print layout.
 */
namespace Report1
{
    using Microsoft.Reporting.WinForms;
    using Report1.DataClass;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog that holds a single ReportViewer filled to its client area; all report content is
    /// built in LoadRDLC, which the Load event runs once each time the form is shown.
    /// </summary>
    public class FormPrint : Form
    {
        private IContainer components;
        public bool IsReportCompleted;
        /// <summary>
        /// Source of everything the report depends on: view mode, current user ID, unit, date
        /// range, application title and the daily query pieces; LoadRDLC dereferences it on every
        /// branch test.
        /// </summary>
        public Form1 mainForm;
        private const string sBedTi = "BedTi";
        /// <summary>
        /// Unpadded year-month-day and 24-hour time, written between # marks to form the date
        /// literals in the grid query's range filter.
        /// </summary>
        private const string sDateTimeFormatString = "yyyy-M-d H':'m':'s";
        private const string sMsgContent1 = "Report is generating ,please wait for a while to close this window";
        private const string sPostbr = "PostBr";
        private const string sPostdi = "PostDi";
        private const string sPostlu = "PostLu";
        private const string sPrebr = "PreBr";
        private const string sPredi = "PreDi";
        private const string sPrelu = "PreLu";
        private ReportViewer PrintView1;

        /// <summary>
        /// Leaves mainForm null; because the Load handler reads mainForm.currentViewMode, this form
        /// can only load a report if mainForm is assigned before it is shown.
        /// </summary>
        public FormPrint()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Stores the owning main form, which LoadRDLC reads for the view mode, user and filters,
        /// then builds the controls; the Load event wired there starts the report.
        /// </summary>
        public FormPrint(Form1 mf)
        {
            this.mainForm = mf;
            this.IsReportCompleted = false;
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clears the viewer's report definition and data sources on close so the loaded tables are
        /// released with the form.
        /// </summary>
        private void FormPrint_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.PrintView1.Reset();
        }

        /// <summary>
        /// Runs once per showing; all database reads and report binding happen synchronously here,
        /// on the UI thread, before the form first paints.
        /// </summary>
        private void FormPrint_Load(object sender, EventArgs e)
        {
            this.IsReportCompleted = false;
            this.LoadRDLC();
        }

        /// <summary>
        /// Builds a maximized, fixed-border preview window centered on its parent, with the viewer
        /// docked to fill it, zoomed to full page, and with find, document map, progress and
        /// credential prompts hidden. It also wires the Load and FormClosing handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.PrintView1 = new ReportViewer();
            base.SuspendLayout();
            this.PrintView1.BackColor = Color.Gainsboro;
            this.PrintView1.Dock = DockStyle.Fill;
            this.PrintView1.LocalReport.ReportEmbeddedResource = "";
            this.PrintView1.Location = new Point(0, 0);
            this.PrintView1.Name = "PrintView1";
            this.PrintView1.ShowCredentialPrompts = false;
            this.PrintView1.ShowDocumentMapButton = false;
            this.PrintView1.ShowFindControls = false;
            this.PrintView1.ShowProgress = false;
            this.PrintView1.Size = new Size(583, 424);
            this.PrintView1.TabIndex = 1;
            this.PrintView1.ZoomMode = ZoomMode.FullPage;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(583, 424);
            base.Controls.Add(this.PrintView1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "FormPrint";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Print Preview";
            base.WindowState = FormWindowState.Maximized;
            base.FormClosing += new FormClosingEventHandler(this.FormPrint_FormClosing);
            base.Load += new EventHandler(this.FormPrint_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// OLE DB binds parameters by position, so this leaves exactly one value for the single ?
        /// placeholder in the user-filtered queries. A null user ID is sent as an empty string,
        /// which then matches only rows whose user column equals "". The caller can then swap
        /// CommandText as often as it likes and the same value stays bound.
        /// </summary>
        private void SetUserParameter(OleDbCommand command)
        {
            command.Parameters.Clear();
            command.Parameters.AddWithValue("?", this.mainForm.m_CurrentUserID ?? string.Empty);
        }

        /// <summary>
        /// Chooses one report by the main form's view mode; each branch has the same shape: reset
        /// the viewer, open a new connection, read tables through one reused command, close the
        /// connection, load the report definition, add the data sources, then render. If no mode
        /// matches, no data is loaded, but the display mode is still set at the end.
        /// </summary>
        private void LoadRDLC()
        {
            // Pie view: eight per-type slices plus a total, each read into its own table, and the
            // user's header data.
            if (this.mainForm.currentViewMode == Form1.ViewMode.vmPie)
            {
                // Reset drops any earlier report definition and data sources, so the Add calls
                // below start from an empty collection instead of stacking onto a previous load.
                this.PrintView1.Reset();
                // A connection is made per branch and closed both on success and in finally, so
                // nothing stays open after the preview is built.
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet pieDS = new dsProduct();
                DataSet userInfoDS = new dsUserInfo();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    // Bound once before all nine queries; only CommandText changes between them,
                    // and each of them has exactly one ? for the user ID.
                    this.SetUserParameter(command);
                    // Each Type literal selects one meal-period slice of dtPie, and it is loaded
                    // into the table whose name the report binding below expects, for example
                    // 'PreBr' into dtPreBf.
                    command.CommandText = "Select * FROM dtPie where Type = 'PreBr' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtPreBf"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'PostBr' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtPostBf"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'PreLu' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtPreLunch"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'PostLu' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtPostLunch"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'PreDi' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtPreDinner"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'PostDi'and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtPostDinner"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'BedTi' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtBedTime"].Load(reader);
                    command.CommandText = "Select * FROM dtPie where Type = 'Total' and uUserid=?";
                    reader = command.ExecuteReader();
                    pieDS.Tables["dtTotal"].Load(reader);
                    // Same header query in every branch: the user's name, target ranges, reporting
                    // interval and unit, matched on UserID rather than uUserid.
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    // Only the last reader is closed explicitly here; the connection is then
                    // closed before any report work, because all data is already held in the
                    // DataSets.
                    reader.Close();
                    connection.Close();
                    // ModifyTitle takes the main form's application title, a textbox name and the
                    // embedded report resource, and returns what LoadReportDefinition reads as the
                    // report definition.
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "textbox1", "Report1.Report1_Print.rdlc"));
                    // Each Name must match a dataset name declared in the loaded report
                    // definition, in the pattern DataSet_Table used here; a report dataset with no
                    // matching source fails to render.
                    ReportDataSource preBreakfastSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtPreBf",
                        Value = pieDS.Tables["dtPreBf"]
                    };
                    ReportDataSource postBreakfastSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtPostBf",
                        Value = pieDS.Tables["dtPostBf"]
                    };
                    ReportDataSource preLunchSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtPreLunch",
                        Value = pieDS.Tables["dtPreLunch"]
                    };
                    ReportDataSource postLunchSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtPostLunch",
                        Value = pieDS.Tables["dtPostLunch"]
                    };
                    ReportDataSource preDinnerSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtPreDinner",
                        Value = pieDS.Tables["dtPreDinner"]
                    };
                    ReportDataSource postDinnerSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtPostDinner",
                        Value = pieDS.Tables["dtPostDinner"]
                    };
                    ReportDataSource bedTimeSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtBedTime",
                        Value = pieDS.Tables["dtBedTime"]
                    };
                    ReportDataSource totalSource = new ReportDataSource
                    {
                        Name = "dsProduct_dtTotal",
                        Value = pieDS.Tables["dtTotal"]
                    };
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    // Every source has to be added before the report runs; the order of these Add
                    // calls does not affect binding, because sources are looked up by name.
                    this.PrintView1.LocalReport.DataSources.Add(preBreakfastSource);
                    this.PrintView1.LocalReport.DataSources.Add(postBreakfastSource);
                    this.PrintView1.LocalReport.DataSources.Add(preLunchSource);
                    this.PrintView1.LocalReport.DataSources.Add(postLunchSource);
                    this.PrintView1.LocalReport.DataSources.Add(preDinnerSource);
                    this.PrintView1.LocalReport.DataSources.Add(postDinnerSource);
                    this.PrintView1.LocalReport.DataSources.Add(bedTimeSource);
                    this.PrintView1.LocalReport.DataSources.Add(totalSource);
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    // Report expressions are evaluated in a separate sandboxed application domain
                    // rather than the application's own.
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    // Starts processing and rendering with the data sources now attached.
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    // Any failure, such as a connection, SQL, missing table or report definition
                    // error, is only shown as a message; the viewer keeps whatever state it
                    // reached and the form stays open.
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // Covers the case where an exception was thrown after Open but before the
                    // explicit Close in the try block.
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmGrid)
            {
                // Grid view: the user's raw readings within the main form's date range, listed in
                // entry order.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet userInfoDS = new dsUserInfo();
                DataSet gridDS = new dsGrid();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    // The unit comparison ignores case, so "mmol/l" and "MMOL/L" both choose the
                    // millimolar column.
                    if (this.mainForm.Unit.ToUpper() == "MMOL/L")
                    {
                        // cMmolValue is renamed to cValue so the report sees one column name
                        // whichever unit is chosen. The range is start-inclusive and end-exclusive
                        // at one day past DtTo_Get(), and only rows flagged cIsUsed are included,
                        // ordered by cID.
                        command.CommandText = "Select uUserid, uRealDateTime, cDate, cWD, cTime, cTrack, cType, cMmolValue as cValue,cEvent,cOther FROM dtRawData where uUserID =? and uRealDateTime >= #" + this.mainForm.DtFrom_Get().ToString(sDateTimeFormatString) + "# and uRealDateTime < #" + this.mainForm.DtTo_Get().AddDays(1.0).ToString(sDateTimeFormatString) + "# and cIsUsed = true order by cID Asc";
                    }
                    else
                    {
                        // Same query as above, but taking cValue directly, for any unit other than
                        // mmol/L.
                        command.CommandText = "Select uUserid, uRealDateTime,cDate, cWD, cTime, cTrack, cType,cValue,cEvent,cOther FROM dtRawData where uUserID =? and uRealDateTime >= #" + this.mainForm.DtFrom_Get().ToString(sDateTimeFormatString) + "# and uRealDateTime < #" + this.mainForm.DtTo_Get().AddDays(1.0).ToString(sDateTimeFormatString) + "# and cIsUsed = true order by cID Asc";
                    }
                    reader = command.ExecuteReader();
                    // The target table is named dtRawDate, and the data source below uses that
                    // exact spelling.
                    gridDS.Tables["dtRawDate"].Load(reader);
                    reader.Close();
                    connection.Close();
                    // The grid report is titled through textbox13.
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "textbox13", "Report1.ReportGrid.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource rawDataSource = new ReportDataSource
                    {
                        Name = "dsGrid_dtRawDate",
                        Value = gridDS.Tables["dtRawDate"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(rawDataSource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmAverage)
            {
                // Average view: the user's header, overall averages (Type 'Avg') and weekly
                // averages (Type 'WeekAvg') from dtAverage, each in its own table.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet avgDS = new DataSetAvg();
                DataSet userInfoDS = new dsUserInfo();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    command.CommandText = "Select * FROM dtAverage where Type='Avg' and uUserid=?";
                    reader = command.ExecuteReader();
                    avgDS.Tables["dtAverage"].Load(reader);
                    command.CommandText = "Select * FROM dtAverage where Type='WeekAvg' and uUserid=?";
                    reader = command.ExecuteReader();
                    avgDS.Tables["dtAverageWeek"].Load(reader);
                    reader.Close();
                    connection.Close();
                    // This call uses the two-argument form of ModifyTitle, with no textbox name,
                    // unlike the pie, grid and summary reports.
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "Report1.ReportAvg_Print.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource averageSource = new ReportDataSource
                    {
                        Name = "DataSetAvg_dtAverage",
                        Value = avgDS.Tables["dtAverage"]
                    };
                    ReportDataSource averageWeekSource = new ReportDataSource
                    {
                        Name = "DataSetAvg_dtAverageWeek",
                        Value = avgDS.Tables["dtAverageWeek"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(averageSource);
                    this.PrintView1.LocalReport.DataSources.Add(averageWeekSource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmLine)
            {
                // Daily line view: one row per day from dtRawData, averaged over a value field the
                // main form names, plus constant axis and range columns.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet dailyLineDS = new dsDailyLine();
                DataSet userInfoDS = new dsUserInfo();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    // Runs before the query text below is built, and that text reads the sDaily*
                    // members and GetFilterString() of the main form, so this call must stay ahead
                    // of the concatenation.
                    this.mainForm.GenerateDaily();
                    // The daily query has no ? placeholder; its filtering comes entirely from
                    // GetFilterString(), so the user parameter is removed before it runs.
                    command.Parameters.Clear();
                    // The query is assembled from main-form strings: avg of the named field gives
                    // TypeValue per uRealDate. The min, max, unit and interval expressions are
                    // repeated on each row as columns, and the unit is wrapped in quotes as a text
                    // literal. The rows are grouped and sorted by date.
                    command.CommandText = "select uRealDate as TypeDate, avg(" + this.mainForm.sDailyValueField + ") as TypeValue, (" + this.mainForm.sDailyMin + ")as TypeMin ,(" + this.mainForm.sDailyMax + ") as TypeMax, ('" + this.mainForm.sDailyUnit + "') as TypeUnit, (" + this.mainForm.sDailyXinterval + ") as TypeXInterval , (" + this.mainForm.sDailyYinterval + ") as TypeYInterval from dtRawData where " + this.mainForm.GetFilterString() + " group by uRealDate order by uRealDate asc ";
                    reader = command.ExecuteReader();
                    dailyLineDS.Tables["dtDailyLine"].Load(reader);
                    reader.Close();
                    connection.Close();
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "Report1.ReportDailyLine_Print.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource dailyLineSource = new ReportDataSource
                    {
                        Name = "dsDailyLine_dtDailyLine",
                        Value = dailyLineDS.Tables["dtDailyLine"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(dailyLineSource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmHourly)
            {
                // Hourly view: the user's rows from dtHourly and the header data.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet hourlyDS = new dsHourly();
                DataSet userInfoDS = new dsUserInfo();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    // Sorted by TypeTime so the rows reach the report in time-of-day order.
                    command.CommandText = "Select * FROM dtHourly where uUserid=? Order By TypeTime";
                    reader = command.ExecuteReader();
                    hourlyDS.Tables["dtHourly"].Load(reader);
                    reader.Close();
                    connection.Close();
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "Report1.ReportHourly_Print.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource hourlySource = new ReportDataSource
                    {
                        Name = "dsHourly_dtHourly",
                        Value = hourlyDS.Tables["dtHourly"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(hourlySource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmTestFreq)
            {
                // Test frequency view: the user's rows from dtTestFreq, in the order the provider
                // returns them, with no ORDER BY.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet testFreqDS = new dsTestFreq();
                DataSet userInfoDS = new dsUserInfo();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    command.CommandText = "Select * FROM dtTestFreq where uUserid=?";
                    reader = command.ExecuteReader();
                    testFreqDS.Tables["dtTestFreq"].Load(reader);
                    reader.Close();
                    connection.Close();
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "Report1.ReportTestFreq_Print.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource testFreqSource = new ReportDataSource
                    {
                        Name = "dsTestFreq_dtTestFreq",
                        Value = testFreqDS.Tables["dtTestFreq"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(testFreqSource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmDistribution)
            {
                // Distribution view: the user's rows from dtDistribution and the header data.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet distributionDS = new dsDistribution();
                DataSet userInfoDS = new dsUserInfo();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    // TypeIndex ordering fixes the sequence of the distribution rows in the
                    // report.
                    command.CommandText = "Select * FROM dtDistribution where uUserid=? order by TypeIndex asc";
                    reader = command.ExecuteReader();
                    distributionDS.Tables["dtDistribution"].Load(reader);
                    reader.Close();
                    connection.Close();
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "Report1.ReportDistribution_Print.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource distributionSource = new ReportDataSource
                    {
                        Name = "dsDistribution_dtDistribution",
                        Value = distributionDS.Tables["dtDistribution"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(distributionSource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            else if (this.mainForm.currentViewMode == Form1.ViewMode.vmAvgSum)
            {
                // Summary view, which combines four tables: the header, summary averages, a daily
                // line and summary statistics with raw rows. It uses the same two-step parameter
                // handling as the line view.
                this.PrintView1.Reset();
                OleDbConnection connection = new OleDbConnection(dataQuery.source);
                OleDbCommand command = new OleDbCommand();
                OleDbDataReader reader = null;
                DataSet avgDS = new DataSetAvg();
                DataSet dailyLineDS = new dsDailyLine();
                DataSet userInfoDS = new dsUserInfo();
                DataSet summaryDS = new dsSummary();
                try
                {
                    connection.Open();
                    command.CommandType = CommandType.Text;
                    command.Connection = connection;
                    this.SetUserParameter(command);
                    command.CommandText = "Select UserID, UserName, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax,DateIntervalFrom,DateIntervalTo, Unit FROM dtUserInfo where UserID =?";
                    reader = command.ExecuteReader();
                    userInfoDS.Tables["dtCurReportInfo"].Load(reader);
                    // Summary averages come from dtSumAverage but are loaded into DataSetAvg's
                    // dtAverage table, so the report binds them under the same
                    // DataSetAvg_dtAverage name as the average view.
                    command.CommandText = "Select * FROM dtSumAverage where uUserid=?";
                    reader = command.ExecuteReader();
                    avgDS.Tables["dtAverage"].Load(reader);
                    // Must run before the next query text is built from the sSumDaily* members and
                    // GetIntervalFilterString().
                    this.mainForm.GenerateSummaryDaily();
                    // The summary daily query has no placeholder, so the user parameter is dropped
                    // for it.
                    command.Parameters.Clear();
                    // Same shape as the daily line query, but the daily line query uses
                    // GetFilterString() while this one uses GetIntervalFilterString().
                    command.CommandText = "select uRealDate as TypeDate, avg(" + this.mainForm.sSumDailyValueField + ") as TypeValue, (" + this.mainForm.sSumDailyMin + ")as TypeMin ,(" + this.mainForm.sSumDailyMax + ") as TypeMax, ('" + this.mainForm.sSumDailyUnit + "') as TypeUnit, (" + this.mainForm.sSumDailyXinterval + ") as TypeXInterval , (" + this.mainForm.sSumDailyYinterval + ") as TypeYInterval from dtRawData where " + this.mainForm.GetIntervalFilterString() + " group by uRealDate order by uRealDate asc ";
                    reader = command.ExecuteReader();
                    dailyLineDS.Tables["dtDailyLine"].Load(reader);
                    // Rebinds the user ID, cleared at 554, because the two remaining queries
                    // filter again with a ? placeholder; without this they would run with no value
                    // bound.
                    this.SetUserParameter(command);
                    command.CommandText = "Select * FROM dtSumStatistics where uUserid=?";
                    reader = command.ExecuteReader();
                    summaryDS.Tables["dtSumStatistics"].Load(reader);
                    // Raw summary rows come newest first, by uRealDateTime.
                    command.CommandText = "select * from dtSumRaw where uUserid=? order by uRealDateTime Desc";
                    reader = command.ExecuteReader();
                    summaryDS.Tables["dtSumRaw"].Load(reader);
                    reader.Close();
                    connection.Close();
                    // Summary report title goes through textbox13, as in the grid report.
                    this.PrintView1.LocalReport.LoadReportDefinition(ReportUtility.ModifyTitle(this.mainForm.m_Oem_AppTitle, "textbox13", "Report1.ReportSummary_Print.rdlc"));
                    ReportDataSource userInfoSource = new ReportDataSource
                    {
                        Name = "dsUserInfo_dtCurReportInfo",
                        Value = userInfoDS.Tables["dtCurReportInfo"]
                    };
                    ReportDataSource averageSource = new ReportDataSource
                    {
                        Name = "DataSetAvg_dtAverage",
                        Value = avgDS.Tables["dtAverage"]
                    };
                    ReportDataSource dailyLineSource = new ReportDataSource
                    {
                        Name = "dsDailyLine_dtDailyLine",
                        Value = dailyLineDS.Tables["dtDailyLine"]
                    };
                    ReportDataSource statisticsSource = new ReportDataSource
                    {
                        Name = "dsSummary_dtSumStatistics",
                        Value = summaryDS.Tables["dtSumStatistics"]
                    };
                    ReportDataSource sumRawSource = new ReportDataSource
                    {
                        Name = "dsSummary_dtSumRaw",
                        Value = summaryDS.Tables["dtSumRaw"]
                    };
                    this.PrintView1.LocalReport.DataSources.Add(userInfoSource);
                    this.PrintView1.LocalReport.DataSources.Add(averageSource);
                    this.PrintView1.LocalReport.DataSources.Add(dailyLineSource);
                    this.PrintView1.LocalReport.DataSources.Add(statisticsSource);
                    this.PrintView1.LocalReport.DataSources.Add(sumRawSource);
                    this.PrintView1.LocalReport.ExecuteReportInSandboxAppDomain();
                    this.PrintView1.RefreshReport();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
            // Runs after every branch, even if a branch failed or no view mode matched, so the
            // viewer always opens in print layout rather than normal view.
            this.PrintView1.SetDisplayMode(DisplayMode.PrintLayout);
        }
    }
}
