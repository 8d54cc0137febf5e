/*
 * Builds report views and drives the meter buttons of the main form. Each Load method opens an OLE
 * DB connection and reads rows for the current user (or for the daily-line filter) into a typed
 * dataset. It then binds the tables by name to an embedded RDLC report in reportViewer1. The
 * connect handler detects the meter and records its version, model string, device type and record
 * count in form fields. The download, erase and logo code later read those fields, so Connect must
 * succeed before download or erase are allowed. The view buttons check for a user and for idle
 * background workers, then either load the grid directly or start backgroundWorker1 with an
 * encoded view mode.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;

using System.Resources;

using Microsoft.Reporting.WinForms;

namespace Report1
{
    public partial class Form1 : Form
    {
        #region for paint report's function chart
        /// <summary>
        /// Fills the eight pie tables of dsProduct from dtPie, one query per Type code, and shows
        /// them in Report1.rdlc. Each Type code maps to a differently named table (PreBr goes into
        /// dtPreBf). A failure at any step is shown in a message box and nothing is rendered.
        /// </summary>
        private void LoadPie()
        {
            // Reset clears the previous report definition and its DataSources, so sources added by
            // an earlier view do not pile up in the same LocalReport.
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            dsProduct dataSetCriteria = new dsProduct();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // OLE DB binds parameters by position, not by name, so this one value fills the
                // single ? in each of the following queries. It stays on the command while only
                // CommandText changes. A null user ID is sent as an empty string.
                cmd.Parameters.AddWithValue("@uUserid", m_CurrentUserID ?? "");

                String mysqlstr = "Select * FROM dtPie" + " where Type = 'PreBr'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                // Load appends the reader's rows to the typed table; the dataset is new on each
                // call, so rows start empty.
                dataSetCriteria.Tables["dtPreBf"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'PostBr'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtPostBf"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'PreLu'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtPreLunch"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'PostLu'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtPostLunch"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'PreDi'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtPreDinner"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'PostDi'" + "and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtPostDinner"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'BedTi'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtBedTime"].Load(rs);

                mysqlstr = "Select * FROM dtPie" + " where Type = 'Total'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtTotal"].Load(rs);

                rs.Close();
                conn.Close();

                // The resource name is the assembly namespace plus the report file name; it must
                // match the embedded .rdlc exactly or the viewer cannot find the report.
                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.Report1.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                // Each data source name must equal a dataset name declared inside the report
                // definition. Local reports match sources by that name, and rendering fails for
                // any dataset left without a source.
                datasource.Name = "dsProduct_dtPreBf";
                datasource.Value = dataSetCriteria.Tables["dtPreBf"];

                ReportDataSource datasource1 = new ReportDataSource();
                datasource1.Name = "dsProduct_dtPostBf";
                datasource1.Value = dataSetCriteria.Tables["dtPostBf"];

                ReportDataSource datasource2 = new ReportDataSource();
                datasource2.Name = "dsProduct_dtPreLunch";
                datasource2.Value = dataSetCriteria.Tables["dtPreLunch"];

                ReportDataSource datasource3 = new ReportDataSource();
                datasource3.Name = "dsProduct_dtPostLunch";
                datasource3.Value = dataSetCriteria.Tables["dtPostLunch"];

                ReportDataSource datasource4 = new ReportDataSource();
                datasource4.Name = "dsProduct_dtPreDinner";
                datasource4.Value = dataSetCriteria.Tables["dtPreDinner"];

                ReportDataSource datasource5 = new ReportDataSource();
                datasource5.Name = "dsProduct_dtPostDinner";
                datasource5.Value = dataSetCriteria.Tables["dtPostDinner"];

                ReportDataSource datasource6 = new ReportDataSource();
                datasource6.Name = "dsProduct_dtBedTime";
                datasource6.Value = dataSetCriteria.Tables["dtBedTime"];

                ReportDataSource datasource7 = new ReportDataSource();
                datasource7.Name = "dsProduct_dtTotal";
                datasource7.Value = dataSetCriteria.Tables["dtTotal"];

                reportViewer1.LocalReport.DataSources.Add(datasource);
                reportViewer1.LocalReport.DataSources.Add(datasource1);
                reportViewer1.LocalReport.DataSources.Add(datasource2);
                reportViewer1.LocalReport.DataSources.Add(datasource3);
                reportViewer1.LocalReport.DataSources.Add(datasource4);
                reportViewer1.LocalReport.DataSources.Add(datasource5);
                reportViewer1.LocalReport.DataSources.Add(datasource6);
                reportViewer1.LocalReport.DataSources.Add(datasource7);

                // Report expressions are evaluated in a separate sandboxed AppDomain rather than
                // in the application's own domain.
                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();
                
           
            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reached when an exception fired after Open but before the explicit Close in the
                // try block; the connection is otherwise already closed here.
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Reads the overall and weekly averages from dtAverage, selected by Type Avg and WeekAvg
        /// for the current user, into DataSetAvg. It shows them in ReportAvg.rdlc, following the
        /// same open, load, bind and refresh steps as LoadPie.
        /// </summary>
        private void LoadAvg()
        {
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            DataSetAvg dataSetCriteria = new DataSetAvg();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.Parameters.AddWithValue("@uUserid", m_CurrentUserID ?? "");

                String mysqlstr = "Select * FROM dtAverage" + " where Type='Avg'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtAverage"].Load(rs);

                mysqlstr = "Select * FROM dtAverage" + " where Type='WeekAvg'" + " and uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtAverageWeek"].Load(rs);

                rs.Close();
                conn.Close();

                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.ReportAvg.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                datasource.Name = "DataSetAvg_dtAverage";
                datasource.Value = dataSetCriteria.Tables["dtAverage"];

                ReportDataSource datasource2 = new ReportDataSource();
                datasource2.Name = "DataSetAvg_dtAverageWeek";
                datasource2.Value = dataSetCriteria.Tables["dtAverageWeek"];

                reportViewer1.LocalReport.DataSources.Add(datasource);
                reportViewer1.LocalReport.DataSources.Add(datasource2);

                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();


            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Builds a per-day line chart from raw readings in dtRawData. It averages one value field
        /// per uRealDate and shows the result in ReportDailyLine.rdlc.
        /// </summary>
        private void LoadDailyLine()
        {
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            dsDailyLine dataSetCriteria = new dsDailyLine();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;

                // Called before the command text is assembled, because that text reads
                // sDailyValueField, sDailyMin, sDailyMax, sDailyUnit and the two interval fields.
                GenerateDaily();

                // Returns one row per uRealDate in ascending date order. TypeValue is the average
                // of the chosen field, and the min, max, unit and interval expressions repeat
                // unchanged on every row for the chart's axes. The unit is wrapped in quotes as a
                // text literal. Rows are restricted by GetFilterString, and no parameter is bound
                // to this command.
                cmd.CommandText = "select uRealDate as TypeDate, avg(" + sDailyValueField +
                                    ") as TypeValue, (" + sDailyMin + ")as TypeMin ,(" + sDailyMax +
                                  ") as TypeMax, ('" + sDailyUnit + "') as TypeUnit, (" + 
                                  sDailyXinterval + ") as TypeXInterval , (" + sDailyYinterval +
                                  ") as TypeYInterval " +
                                  "from dtRawData where " + GetFilterString() +
                                 " group by uRealDate order by uRealDate asc ";

                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtDailyLine"].Load(rs);

                rs.Close();
                conn.Close();

                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.ReportDailyLine.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                datasource.Name = "dsDailyLine_dtDailyLine";
                datasource.Value = dataSetCriteria.Tables["dtDailyLine"];

                reportViewer1.LocalReport.DataSources.Add(datasource);

                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();


            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// Loads the current user's dtHourly rows, sorted by TypeTime, into dsHourly and shows them
        /// in ReportHourly.rdlc.
        /// </summary>
        private void LoadHourly()
        {
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            dsHourly dataSetCriteria = new dsHourly();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.Parameters.AddWithValue("@uUserid", m_CurrentUserID ?? "");

                cmd.CommandText = "Select * FROM dtHourly"+" where uUserid=? Order By TypeTime";

                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtHourly"].Load(rs);

                rs.Close();
                conn.Close();

                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.ReportHourly.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                datasource.Name = "dsHourly_dtHourly";
                datasource.Value = dataSetCriteria.Tables["dtHourly"];

                reportViewer1.LocalReport.DataSources.Add(datasource);

                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }


        /// <summary>
        /// Loads the current user's dtTestFreq rows into dsTestFreq and shows them in
        /// ReportTestFreq.rdlc. No ORDER BY is used, so row order is whatever the provider returns.
        /// </summary>
        private void LoadTestFreq()
        {
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            dsTestFreq dataSetCriteria = new dsTestFreq();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.Parameters.AddWithValue("@uUserid", m_CurrentUserID ?? "");

                cmd.CommandText = "Select * FROM dtTestFreq" + " where uUserid=?";
                     
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtTestFreq"].Load(rs);

                rs.Close();
                conn.Close();

                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.ReportTestFreq.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                datasource.Name = "dsTestFreq_dtTestFreq";
                datasource.Value = dataSetCriteria.Tables["dtTestFreq"];

                reportViewer1.LocalReport.DataSources.Add(datasource);

                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }


        /// <summary>
        /// Loads the current user's dtDistribution rows in ascending TypeIndex order into
        /// dsDistribution and shows them in ReportDistribution.rdlc.
        /// </summary>
        private void LoadDistribution()
        {
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            dsDistribution dataSetCriteria = new dsDistribution();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.Parameters.AddWithValue("@uUserid", m_CurrentUserID ?? "");

                cmd.CommandText = "Select * FROM dtDistribution" + " where uUserid=?" +
                                " order by TypeIndex asc";

                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtDistribution"].Load(rs);

                rs.Close();
                conn.Close();

                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.ReportDistribution.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                datasource.Name = "dsDistribution_dtDistribution";
                datasource.Value = dataSetCriteria.Tables["dtDistribution"];

                reportViewer1.LocalReport.DataSources.Add(datasource);

                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }


        /// <summary>
        /// Combines two sources in ReportSummary.rdlc. The first is the user's dtSumAverage rows
        /// loaded into DataSetAvg's dtAverage table. The second is a per-day average line loaded
        /// into dsDailyLine, built like LoadDailyLine but from the sSumDaily fields and
        /// GetIntervalFilterString.
        /// </summary>
        private void LoadSummary()
        {
            reportViewer1.Reset();
            OleDbConnection conn = new OleDbConnection(DataClass.dataQuery.source);
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader rs;

            DataSetAvg dataSetCriteria = new DataSetAvg();
            dsDailyLine dataSetCriteria2 = new dsDailyLine();
            try
            {
                conn.Open();

                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;

                //sum average
                cmd.Parameters.AddWithValue("@uUserid", m_CurrentUserID ?? "");
                String mysqlstr = "Select * FROM dtSumAverage" + " where uUserid=?";
                cmd.CommandText = mysqlstr;
                rs = cmd.ExecuteReader();
                dataSetCriteria.Tables["dtAverage"].Load(rs);
                // Removes the user-ID parameter so it is not bound to the next command text, which
                // is built by concatenation only.
                cmd.Parameters.Clear();

                // Must run before the next command text is built, because that text reads
                // sSumDailyValueField and the other sSumDaily fields.
                GenerateSummaryDaily();
                cmd.CommandText = "select uRealDate as TypeDate, avg(" + sSumDailyValueField +
                                   ") as TypeValue, (" + sSumDailyMin + ")as TypeMin ," +
                                   "(" + sSumDailyMax +  ") as TypeMax, ('" + sSumDailyUnit + "') as TypeUnit, (" + 
                                   sSumDailyXinterval + ") as TypeXInterval , (" + sSumDailyYinterval +
                                    ") as TypeYInterval from dtRawData where " + GetIntervalFilterString() +
                                   " group by uRealDate order by uRealDate asc ";

                rs = cmd.ExecuteReader();
                dataSetCriteria2.Tables["dtDailyLine"].Load(rs);

                rs.Close();
                conn.Close();

                reportViewer1.LocalReport.ReportEmbeddedResource = "Report1.ReportSummary.rdlc";
                ReportDataSource datasource = new ReportDataSource();
                // The same name as the average source in LoadAvg, so ReportSummary.rdlc is
                // expected to declare a dataset with this name too.
                datasource.Name = "DataSetAvg_dtAverage";
                datasource.Value = dataSetCriteria.Tables["dtAverage"];


                ReportDataSource datasource2 = new ReportDataSource();
                datasource2.Name = "dsDailyLine_dtDailyLine";
                datasource2.Value = dataSetCriteria2.Tables["dtDailyLine"];

                reportViewer1.LocalReport.DataSources.Add(datasource);
                reportViewer1.LocalReport.DataSources.Add(datasource2);

                reportViewer1.LocalReport.ExecuteReportInSandboxAppDomain();
                this.reportViewer1.RefreshReport();


            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }
        #endregion

        #region for functions of MCAA
        /// <summary>
        /// Picks the picture for the device logo. Version 1 meters are looked up in TableProducts
        /// by their integer device type. Any other version is looked up in TableProductV2 by the
        /// model string. When the key is absent from the chosen table, the application's Main
        /// resource image is returned.
        /// </summary>
        private System.Drawing.Image GetMeterImage()
        {
            if (m_MeterVersion == 1)
            {
                if (TableProducts.Contains((int)m_uchDeviceType))
                {
                    // Builds a ProductInfo from the table entry and uses its ProductPhotoIndex as
                    // the index into the matching image list.
                    ProductInfo product = new ProductInfo((ProductInfo)TableProducts[(int)m_uchDeviceType]);
                    return imageDevices.Images[product.ProductPhotoIndex];
                }
            }
            else
            {
                if (TableProductV2.Contains(m_sUSBMeterType))
                {
                    ProductInfo product = new ProductInfo((ProductInfo)TableProductV2[m_sUSBMeterType]);
                    return imageDeviceV2.Images[product.ProductPhotoIndex];
                }
            }

            return Properties.Resources.Main;

        }

        /// <summary>
        /// Returns true on Windows NT 5.1 and later. For example, 5.0 gives false, 5.1 gives true
        /// and 6.1 gives true. A platform other than Win32NT always gives false.
        /// </summary>
        private Boolean OsVersion()
        {
            Boolean bXpOrLater;
            bXpOrLater = false;

            OperatingSystem myOS = Environment.OSVersion;

            if (myOS.Platform == PlatformID.Win32NT)
            {
                if (myOS.Version.Major == 5)       // Windows 2000 when = 5.0, Windows XP = 5.1
                {
                    if (myOS.Version.Minor != 0)
                    {
                        bXpOrLater = true;
                    }
                }
                else if (myOS.Version.Major > 5)   // Windows Vista & Windows 7
                {
                    bXpOrLater = true;
                }
            }

            return (bXpOrLater);
        }

        /// <summary>
        /// Returns the meter's model string decoded as ASCII, or an empty string when the query
        /// reports zero or fewer bytes. As a side effect it sets m_YearSince: the meter's own value
        /// when positive, otherwise 2000 for version 1 meters and 2010 for the rest.
        /// </summary>
        protected string GetMeterModelInfo()
        {
            ASCIIEncoding SE = new ASCIIEncoding();
            byte[] ModelStr = new byte[64];
            int nLength = 0;
            int nSince = 0;

            // Called before the model query, so m_YearSince is set even when no model string comes
            // back.
            nSince = QueryMeterYearSINCE();

            if (nSince > 0)
            {
                m_YearSince = nSince;
            }
            else
            {
                m_YearSince = m_MeterVersion == 1 ? 2000 : 2010;
            }

            // The returned length decides how many bytes of the 64-byte buffer are decoded; bytes
            // past that length are ignored.
            nLength = (int)QueryMeterModelStr(ModelStr);

            if (nLength > 0)
            {
                return SE.GetString(ModelStr, 0, nLength);
            }
            else
            {
                return "";
            }

        }

        #endregion


        /// <summary>
        /// Connects to the meter and records its state in form fields. SearchMeter returns a packed
        /// byte. The low nibble is the meter family: 1 for the older protocol and 2 for newer
        /// meters. For family 1, the high nibble is the version. For example, 0x21 is family 1
        /// version 2, 0x11 is family 1 version 1, and 0x02 is family 2. A result of 0 means no
        /// meter. Any other value returns without a message.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            // Only an empty string counts as no user here. The handler shows a notice and opens
            // the user selection through btnUser_Click instead of continuing.
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            // While either worker is still running, connecting is refused so the meter fields are
            // not changed under a running job.
            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }
            // Cleared first so a failed search does not leave the version of an earlier meter in
            // place.
            m_MeterVersion = 0;

            int nMeterVer = SearchMeter(0, 0);          // Connect with meter and find the version of meter
            int nIsOldMeter = nMeterVer & 0x0F;
            if (nIsOldMeter == 1)                       // V1 meter
            {
                // Takes the high nibble as the version: (0x21 & 0xF0) >> 4 gives 2.
                m_MeterVersion = (nMeterVer & 0xF0) >> 4;
                m_bNewUSBMeter = false;
                // Set for both meter families; download and erase refuse to run until this is
                // true.
                m_bReadyForLoad = true;

                m_uchDeviceType = QueryMeterModel();

                if (m_MeterVersion == 1)
                {
                    // Device type 0x95 gets a record threshold of 500; every other version 1
                    // device type gets 300.
                    if (m_uchDeviceType == 0x95)
                    {
                        m_RecordThreshold = 500;
                    }
                    else
                    {
                        m_RecordThreshold = 300;
                    }
                }
                else
                {
                    m_RecordIndex = 500;
                }
                // The count is read after the threshold choice, and the record index then starts
                // again from 0 for the next download.
                m_maxRecord = QueryMeterActualRecord();
                m_RecordIndex = 0;

                // The load dialog is shown the record count minus one together with the reset
                // index.
                formload.label2_set(m_maxRecord - 1);
                formload.label3_set(m_RecordIndex);

                if (m_MeterVersion == 1)
                {
                    // An empty model string falls back to the name from GetMeterTypeName. The
                    // tooltip prefers that name, but uses the model string when the name is
                    // Unknown.
                    m_sUSBMeterType = GetMeterModelInfo();
                    string sMeterName = GetMeterTypeName();

                    if (String.IsNullOrEmpty(m_sUSBMeterType) == true)
                    {
                        m_sUSBMeterType = sMeterName;
                    }

                    DeviceLogo.Visible = true;
                    DeviceLogo.Image = GetMeterImage();
                    if (sMeterName == "Unknown")
                    {
                        sMeterName = m_sUSBMeterType;
                    }
                    DeviceLogo.ToolTipText = "[" + sMeterName + "] Connected";
                    // Erase is enabled only for version 1 meters; both version 2 paths below
                    // disable it.
                    btnClear.Enabled = true;
                }
                else if (m_MeterVersion == 2)
                {
                    byte[] ModelStr = new byte[64];

                    QueryMeterModelStr(ModelStr);
                    m_sUSBMeterType = GetMeterModelInfo();

                    btnClear.Enabled = false;

                    DeviceLogo.Visible = true;
                    // The image is chosen before the AC500 rename below, so the TableProductV2
                    // lookup uses the model string as the meter reported it.
                    DeviceLogo.Image = GetMeterImage();
                    // The case-insensitive comparison means both AC500 and ac500 are shown as
                    // ONE-CARE in the tooltip and in the connect message.
                    if (String.Compare(m_sUSBMeterType, "AC500", true) == 0)
                    {
                        m_sUSBMeterType = "ONE-CARE";
                    }
                    DeviceLogo.ToolTipText = "[" + m_sUSBMeterType + "] Connected";

                }

                FormMsg fmm1 = new FormMsg("Information", "Connect with Device " + m_sUSBMeterType + " OK!");
                fmm1.ShowDialog();
                return;
            }
            if (nIsOldMeter == 2)                      // V2 meter or newer
            {
                // Family 2 meters are always treated as version 2, so GetMeterImage uses
                // TableProductV2 for them.
                m_MeterVersion = 2;
                m_bNewUSBMeter = false;
                m_bReadyForLoad = true;

                m_uchDeviceType = QueryMeterModel();
                m_maxRecord = QueryMeterActualRecord();
                m_RecordIndex = 0;

                formload.label2_set(m_maxRecord - 1);
                formload.label3_set(m_RecordIndex);

                m_sUSBMeterType = GetMeterModelInfo();

                btnClear.Enabled = false;

                DeviceLogo.Visible = true;
                DeviceLogo.Image = GetMeterImage();
                DeviceLogo.ToolTipText = "[" + m_sUSBMeterType + "] Connected";
                FormMsg fmm1 = new FormMsg("Information", "Connect with Device " + m_sUSBMeterType + " OK!");
                fmm1.ShowDialog();
                return;
            }

            if (nMeterVer == 0)
            {
                // With Bluetooth support, the user may choose a Bluetooth search. The fmb dialog
                // opens only when FindBluetoothCom reports success. Without Bluetooth support,
                // only a "No Meter Found" message is shown.
                if (m_SupportBT == true)
                {
                    FormMsg fmm = new FormMsg("Question", "No Meter Found ,Do you want to try with Bluetooth?",
                                        MessageBtn.MsgBtn_YesNo, MessageIcon.MsgIcon_Question, 1);
                    DialogResult result = fmm.ShowDialog();
                    if (result == DialogResult.Yes)
                    {
                        if (FindBluetoothCom() == true)
                            fmb.ShowDialog();
                    }
                }
                else
                {
                    FormMsg fmm2 = new FormMsg("Information", "No Meter Found.",
                                        MessageBtn.MsgBtn_Ok, MessageIcon.MsgIcon_Information, 1);
                    fmm2.ShowDialog();
                }

                return;
            }
        }

        /// <summary>
        /// Opens the modal download dialog after four checks, in this order: a user is selected,
        /// both workers are idle, a meter has been connected, and the meter reports at least one
        /// record. The first failing check shows its notice and stops.
        /// </summary>
        private void btnDownLoad_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }
            if (m_bReadyForLoad == false)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent5);
                fmm.ShowDialog();
                return;
            }
            if (m_maxRecord <= 0)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent6);
                fmm.ShowDialog();
                return;
            }
            // Runs before the dialog opens, so the download starts from the latest stored date and
            // time it finds.
            GetMaxDateTime();

            nNewRecords = int.MaxValue;
            // Resets the dialog's labels and progress bar to 0 of 100 and enables its button. This
            // happens on every call because the same formload instance is reused.
            formload.label4_set(0);
            formload.maximum_set(100);
            formload.progressBar1_set(0);
            formload.label3_set(0);
            formload.button1_enable(true);
            formload.lbMeterType_set(m_sUSBMeterType);

            formload.ShowDialog();
        }

        /// <summary>
        /// Erases the meter's stored records after an OK/Cancel confirmation. Any answer other than
        /// OK leaves the meter untouched.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }
            if (m_bReadyForLoad == false)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent5);
                fmm.ShowDialog();
                return;
            }

            FormMsg fmm1 = new FormMsg("Notice", sMsgContent8, 
                    MessageBtn.MsgBtn_OkCancel, MessageIcon.MsgIcon_Question, 2);
            DialogResult result = fmm1.ShowDialog();

            if (result == DialogResult.OK)
            {
                // A result of -1 shows sMsgContent9, and -2 reports a communication error. Any
                // other value, including 0 or a positive number, is shown as a completed erase.
                int iRet = QueryMeterClearMemory();
                if (iRet == -1)
                {
                    FormMsg fmmResult = new FormMsg("Notice", sMsgContent9);
                    fmmResult.ShowDialog();
                    return;
                }
                else if (iRet == -2)
                {
                    FormMsg fmmResult = new FormMsg("Notice", "Error Commnunication with Meter");
                    fmmResult.ShowDialog();
                    return;
                }
                else
                {
                    FormMsg fmmResult = new FormMsg("Notice", "Erase record completed.");
                    fmmResult.ShowDialog();
                    return;
                }
            }

        }

        /// <summary>
        /// Shows sMsgContent7 only when the Bluetooth flag is off; in Bluetooth mode it does
        /// nothing.
        /// </summary>
        private void MyMessageBox7()
        {
            if (m_bBlueTooth == false)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent7);
                fmm.ShowDialog();
            }
        }

        /// <summary>
        /// Switches to the grid view. Unlike the chart views, the grid is loaded on the UI thread
        /// through LoadGrid before the toggle buttons are updated.
        /// </summary>
        private void btnViewGrid_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            // Clicking the view that is already checked does nothing, so an open view is not
            // reloaded.
            if (btnViewGrid.CheckState == CheckState.Checked)
                return;

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }

            // currentViewMode is set before LoadGrid runs.
            currentViewMode = ViewMode.vmGrid;
            LoadGrid();

            // Unchecking every view button before checking this one keeps exactly one view toggle
            // checked.
            UncheckAllViewBtn();
            btnViewGrid.CheckState = CheckState.Checked;
        }

        /// <summary>
        /// Switches to the pie view. The report is loaded by backgroundWorker1 rather than on the
        /// UI thread, and the button state changes before the worker starts.
        /// </summary>
        private void btnViewPie_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (btnViewPie.CheckState == CheckState.Checked)
                return;

            // This check also keeps RunWorkerAsync from being called on a worker that is already
            // busy, which BackgroundWorker rejects with an InvalidOperationException.
            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }

            currentViewMode = ViewMode.vmPie;

            UncheckAllViewBtn();
            btnViewPie.CheckState = CheckState.Checked;

            // The worker argument is the view mode's integer value plus 0x100; for a mode value of
            // 2 that is 258. The worker's DoWork handler receives it as e.Argument.
            int parameter = (int)currentViewMode + 0x100;
            backgroundWorker1.RunWorkerAsync(parameter);
        }

        /// <summary>
        /// Switches to the average view through backgroundWorker1, with the same guards and
        /// argument encoding as the pie view.
        /// </summary>
        private void btnViewAvg_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (btnViewAvg.CheckState == CheckState.Checked)
                return;

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }

            currentViewMode = ViewMode.vmAverage;
            UncheckAllViewBtn();
            btnViewAvg.CheckState = CheckState.Checked;

            int parameter = (int)currentViewMode + 0x100;
            backgroundWorker1.RunWorkerAsync(parameter);
        }

        /// <summary>
        /// Switches to the daily line view through backgroundWorker1. The already-checked test
        /// reads btnViewDayLine, the toggle this handler checks.
        /// </summary>
        private void btnDailyLine_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (btnViewDayLine.CheckState == CheckState.Checked)
                return;

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }

            currentViewMode = ViewMode.vmLine;
            UncheckAllViewBtn();
            btnViewDayLine.CheckState = CheckState.Checked;

            int parameter = (int)currentViewMode + 0x100;
            backgroundWorker1.RunWorkerAsync(parameter);
        }

        /// <summary>
        /// Switches to the hourly view through backgroundWorker1, encoding ViewMode.vmHourly plus
        /// 0x100 as the argument.
        /// </summary>
        private void btnViewHourly_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (btnViewHourly.CheckState == CheckState.Checked)
                return;

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }

            currentViewMode = ViewMode.vmHourly;
            UncheckAllViewBtn();
            btnViewHourly.CheckState = CheckState.Checked;

            int parameter = (int)currentViewMode + 0x100;
            backgroundWorker1.RunWorkerAsync(parameter);
        }

        /// <summary>
        /// Switches to the test frequency view through backgroundWorker1, using the same user,
        /// checked-state and busy guards as the other chart views.
        /// </summary>
        private void btnViewTestFreq_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent1);
                fmm.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }

            if (btnViewTestFreq.CheckState == CheckState.Checked)
                return;

            if (backWorkInsertData.IsBusy == true || backgroundWorker1.IsBusy == true)
            {
                FormMsg fmm = new FormMsg("Notice", sMsgContent3);
                fmm.ShowDialog();
                return;
            }
            currentViewMode = ViewMode.vmTestFreq;
            UncheckAllViewBtn();
            btnViewTestFreq.CheckState = CheckState.Checked;

            int parameter = (int)currentViewMode + 0x100;
            backgroundWorker1.RunWorkerAsync(parameter);
        }


    }
}
