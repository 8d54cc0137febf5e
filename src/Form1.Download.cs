/*
 * Runs the main form's report views and moves meter readings into the database. View buttons and
 * the options dialog start backgroundWorker1, which builds a view's data off the UI thread. Its
 * completion handler shows the result and turns the report buttons back on. Readings come in by
 * one of two routes. In the first, backWorkRecordBuf polls records through QueryRecordBuf and
 * stops at the first one that is not newer than dtMaxOfCurUser, which GetMaxDateTime fills. In the
 * second, timer1 steps a request state machine over serialPort1 under m_Mutex. Both routes end by
 * starting backWorkInsertData, which writes the first nNewRecords entries of m_Infos to dtRawData
 * and then switches the form to the grid view.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using Report1.DataClass;

namespace Report1
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Shows the distribution view. When m_CurrentUserID is empty it opens the user list
        /// instead. A click on the button that is already checked does nothing. While either worker
        /// runs it only shows a notice, because RunWorkerAsync throws on a busy worker.
        /// </summary>
        private void btnViewDistribution_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent1);
                formMsg.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }
            if (btnViewDistribution.CheckState == CheckState.Checked)
            {
                return;
            }
            if (backWorkInsertData.IsBusy || backgroundWorker1.IsBusy)
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent3);
                formMsg.ShowDialog();
                return;
            }
            currentViewMode = ViewMode.vmDistribution;
            UncheckAllViewBtn();
            btnViewDistribution.CheckState = CheckState.Checked;
            // The added 256 sets bit 8, which tells backgroundWorker1_DoWork to regenerate the
            // data first; the low byte carries the mode. For example, a mode value of 6 becomes
            // 262: DoWork sees 262 >= 0x100 and recovers 262 & 255 = 6. This only works while
            // every ViewMode value stays below 256.
            int argu = (int)currentViewMode + 256;
            backgroundWorker1.RunWorkerAsync(argu);
            return;
        }

        /// <summary>
        /// Same guard order as the distribution button: user check first, then the already-checked
        /// test, then the busy test, and only then the mode switch and a regenerating run of
        /// backgroundWorker1.
        /// </summary>
        private void btnViewSummary_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent1);
                formMsg.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }
            if (btnViewSummary.CheckState == CheckState.Checked)
            {
                return;
            }
            if (backWorkInsertData.IsBusy || backgroundWorker1.IsBusy)
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent3);
                formMsg.ShowDialog();
                return;
            }
            currentViewMode = ViewMode.vmAvgSum;
            UncheckAllViewBtn();
            btnViewSummary.CheckState = CheckState.Checked;
            int argu = (int)currentViewMode + 256;
            backgroundWorker1.RunWorkerAsync(argu);
            return;
        }

        /// <summary>
        /// Printing is offered only for the eight view modes listed in the condition. The user and
        /// busy checks run only inside that branch, so any other mode gets the information dialog
        /// whatever the user state.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            if ((currentViewMode == ViewMode.vmPie || currentViewMode == ViewMode.vmGrid || currentViewMode == ViewMode.vmAverage || currentViewMode == ViewMode.vmLine || currentViewMode == ViewMode.vmHourly || currentViewMode == ViewMode.vmTestFreq || currentViewMode == ViewMode.vmDistribution) || currentViewMode == ViewMode.vmAvgSum)
            {
                if (m_CurrentUserID == "")
                {
                    FormMsg formMsg = new FormMsg("Notice", sMsgContent1);
                    formMsg.ShowDialog();
                    btnUser_Click(sender, e);
                    return;
                }
                if (backWorkInsertData.IsBusy || backgroundWorker1.IsBusy)
                {
                    FormMsg formMsg = new FormMsg("Notice", sMsgContent3);
                    formMsg.ShowDialog();
                }
                else
                {
                    // FormPrint receives this form, so it works on whatever the current view has
                    // loaded. That is why it is refused while either worker is still filling the
                    // view.
                    FormPrint formPrint = new FormPrint(this);
                    formPrint.ShowDialog();
                }
            }
            else
            {
                FormMsg formMsg = new FormMsg("Information", "test version , only Pie Print");
                formMsg.ShowDialog();
            }
            return;
        }

        /// <summary>
        /// Opens the user list and afterwards reloads the user's settings through
        /// LoadCurrentUserInfo and LoadDirtyValue. It is refused while a worker runs, because
        /// backWorkInsertData builds its SQL from m_CurrentUserID.
        /// </summary>
        private void btnUser_Click(object sender, EventArgs e)
        {
            if (backWorkInsertData.IsBusy || backgroundWorker1.IsBusy)
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent3);
                formMsg.ShowDialog();
                return;
            }
            // The flag is cleared before the modal dialog, so a true value afterwards can only
            // have been set while the dialog was open.
            bNeedReloadView = false;
            FormUserList formUserList = new FormUserList(this);
            formUserList.ShowDialog();
            LoadCurrentUserInfo();
            LoadDirtyValue();
            // The view falls back to the grid when the dialog asked for a reload, or when still no
            // user is selected. LoadGrid runs directly on the UI thread rather than through
            // backgroundWorker1.
            if (bNeedReloadView || m_CurrentUserID == "")
            {
                currentViewMode = ViewMode.vmGrid;
                LoadGrid();
                UncheckAllViewBtn();
                btnViewGrid.CheckState = CheckState.Checked;
            }
            return;
        }

        /// <summary>
        /// Opens the options dialog, then applies what it flagged. Track recalculation comes first,
        /// then marking every view dirty and reloading the current one.
        /// </summary>
        private void menuOption_Click(object sender, EventArgs e)
        {
            if (m_CurrentUserID == "")
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent1);
                formMsg.ShowDialog();
                btnUser_Click(sender, e);
                return;
            }
            if (backWorkInsertData.IsBusy || backgroundWorker1.IsBusy)
            {
                FormMsg formMsg = new FormMsg("Notice", sMsgContent3);
                formMsg.ShowDialog();
                return;
            }
            // Both flags are cleared before the modal dialog so that only changes made during it
            // trigger work below.
            bNeedReCalTrack = false;
            bNeedReloadView = false;
            FormOption formOption = new FormOption(this);
            formOption.ShowDialog();
            LoadCurrentUserInfo();
            if (bNeedReCalTrack)
            {
                // This recalculation runs before the reload further down, so a reload in the same
                // call follows it.
                ReCalTrack();
                bNeedReCalTrack = false;
            }
            if (bNeedReloadView)
            {
                DirtyAllView();
                // The grid view is rebuilt synchronously. Every other mode is regenerated through
                // backgroundWorker1 with the 256 bit set.
                if (currentViewMode == ViewMode.vmGrid)
                {
                    LoadGrid();
                    return;
                }
                int argument = (int)currentViewMode + 256;
                backgroundWorker1.RunWorkerAsync(argument);
            }
            return;
        }

        /// <summary>
        /// Runs on the worker thread. It optionally regenerates the view data, loads the view
        /// chosen by the low byte of the argument, and then waits a bounded time for the report
        /// viewer.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The buttons belong to the UI thread: changed from this thread they race with its
            // painting, and the exception would end the work before the view is loaded.
            Invoke((MethodInvoker)delegate { EnDnAllReportBtn(false); });
            // Without bit 8 only the Load step runs, on data already generated.
            if ((int)e.Argument >= 0x100)
                GenerateCurrentViewData();
            // The mask keeps the low byte. Modes that none of the branches below names, such as
            // vmGrid, load nothing here.
            ViewMode vm = (ViewMode)((int)e.Argument & 255);
            if(vm == ViewMode.vmPie)
            {
                LoadPie();
            }
            else if(vm == ViewMode.vmAverage)
            {
                LoadAvg();
            }
            else if(vm == ViewMode.vmLine)
            {
                LoadDailyLine();
            }
            else if(vm == ViewMode.vmHourly)
            {
                LoadHourly();
            }
            else if(vm == ViewMode.vmTestFreq)
            {
                LoadTestFreq();
            }
            else if(vm == ViewMode.vmDistribution)
            {
                LoadDistribution();
            }
            else if(vm == ViewMode.vmAvgSum)
            {
                LoadSummary();
            }
            // The loop polls IsReportviewerBusy every 500 ms. With a count of 30, the decrement
            // reaches -1 on the 31st pass, so it sleeps at most 30 times, about 15 seconds, before
            // the completion handler runs anyway.
            int nWaitCount = 30;
            while (IsReportviewerBusy)
            {
                if (--nWaitCount < 0)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            return;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. It swaps the grid for the report panel and, for the
        /// summary mode, fills the two summary grids.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (currentViewMode != ViewMode.vmGrid)
            {
                dg1.Visible = false;
                panelView.Visible = true;
                // The summary panel is shown only for vmAvgSum. Its title is NumOfDays followed by
                // sDefaultSummaryTitle, and the two summary grids are loaded here on the UI thread
                // after the worker has produced their data.
                if (currentViewMode != ViewMode.vmAvgSum)
                {
                    panelSummary.Visible = false;
                }
                else
                {
                    panelSummary.Visible = true;
                    label3.Text = NumOfDays.ToString() + sDefaultSummaryTitle;
                    LoadSumGrid();
                    LoadSumStatisticsGrid();
                }               
            }
            // This matches the disabling done at the start of DoWork. BackgroundWorker raises this
            // event even when DoWork throws, so the buttons come back either way.
            EnDnAllReportBtn(true);
            return;
        }

        /// <summary>
        /// Reads meter records one index at a time into m_Infos. e.Result is 1 for success, 0 for a
        /// communication or date failure, and -1 when QueryRecordBuf returns -1. m_RecordIndex is
        /// left at the point where reading stopped, and the completion handler relies on it.
        /// </summary>
        private void backWorkRecordBuf_DoWork(object sender, DoWorkEventArgs e)
        {
            m_BufferLen = QueryRecDataSize();
            // A single buffer of the size the meter reports is reused for every record.
            byte[] buf = new byte[m_BufferLen];
            m_RecordIndex = 0;
            while (m_RecordIndex < m_maxRecord)
            {
                int retValue = QueryRecordBuf(buf, (uint)m_RecordIndex);
                if (retValue == 0)
                {
                    // Each record is unpacked from packed bits. Take buf = {0x4A, 0x35, 0x8F,
                    // 0x78, 0x51}. The year is 0x4A & 0x3F = 10 plus m_YearSince, and the meal
                    // type is (0x4A & 0xC0) >> 6 = 1. The month is 0x35 >> 4 = 3, and the day is
                    // 0x8F & 0x1F = 15. The hour is 16 from bit 7 of buf[2] plus 0x35 & 0xF = 5,
                    // giving 21. The minute is (0x51 & 0xFC) >> 2 = 20, and the value is 0x78 +
                    // ((0x51 & 3) << 8) = 120 + 256 = 376.
                    m_Infos[m_RecordIndex].Year = (ushort)((buf[0] & 0x3F) + m_YearSince);
                    m_Infos[m_RecordIndex].Month = (ushort)((buf[1] & 0xF0) >> 4);
                    m_Infos[m_RecordIndex].Day = (ushort)(buf[2] & 0x1F);
                    m_Infos[m_RecordIndex].Hour = (ushort)(((buf[2] & 0x80) >> 3) + (buf[1] & 0xF));
                    m_Infos[m_RecordIndex].Minute = (ushort)((buf[4] & 0xFC) >> 2);
                    m_Infos[m_RecordIndex].Second = 0;
                    m_Infos[m_RecordIndex].reserved1 = 0;
                    m_Infos[m_RecordIndex].Value = (ushort)(buf[3] + ((buf[4] & 0x3) << 8));
                    m_Infos[m_RecordIndex].MealType = (ushort)((buf[0] & 0xC0) >> 6);
                    // Records longer than five bytes carry a selector in the low two bits of
                    // buf[5], which is passed to QueryMeterUSTR. Only a positive return count is
                    // decoded as ASCII. Otherwise Other keeps whatever that m_Infos entry already
                    // held.
                    if (buf.Length > 5)
                    {
                        int nUSTR = buf[5] & 3;
                        byte[] strUSTR = new byte[64];
                        int result;
                        if ((result = QueryMeterUSTR(strUSTR, nUSTR)) > 0)
                        {
                            m_Infos[m_RecordIndex].Other = Encoding.ASCII.GetString(strUSTR, 0, result);
                        }
                    }
                    else
                    {
                        m_Infos[m_RecordIndex].Other = "";
                    }               
                    // This check comes before the DateTime constructor below, which throws
                    // ArgumentOutOfRangeException on out-of-range parts. On failure the meter is
                    // told to stop, and 0 makes the completion handler report an error at the
                    // current index.
                    if (!CheckDateTimeValue())
                    {
                        QueryStopDown();
                        e.Result = 0;
                        return;
                    }
                    DateTime recordTime = new DateTime(m_Infos[m_RecordIndex].Year, m_Infos[m_RecordIndex].Month, m_Infos[m_RecordIndex].Day, m_Infos[m_RecordIndex].Hour, m_Infos[m_RecordIndex].Minute, m_Infos[m_RecordIndex].Second);
                    // Reading stops at the first record that is not newer than the user's newest
                    // stored reading. Every record before it is new, so nNewRecords
                    // becomes the count of records to insert.
                    if (recordTime <= dtMaxOfCurUser)
                    {
                        // Setting m_RecordIndex to m_maxRecord makes the completion handler's
                        // index test take the insert path. For example, if record 3 is the first
                        // one not newer than the stored data, nNewRecords becomes 3 and records 0
                        // to 2 are inserted.
                        CancelLoad();
                        nNewRecords = m_RecordIndex;
                        m_RecordIndex = m_maxRecord;
                        e.Result = 1;
                        this.formload.label2_new_set(nNewRecords);
                        return;
                    }
                    else 
                    {
                        // Progress uses integer division and is never reached when m_maxRecord is
                        // 0. Index 150 of 300 shows 50 percent, while the bar, scaled to 95, shows
                        // 150 * 95 / 300 = 47.
                        this.formload.label3_set(m_RecordIndex);
                        this.formload.label4_set(m_RecordIndex * 100 / m_maxRecord);
                        this.formload.progressBar1_set(m_RecordIndex * 95 / m_maxRecord);
                    }

                }
                else if (retValue == -2)
                {
                    e.Result = 0;
                    return;
                }
                else if (retValue == -3)
                {
                    e.Result = 0;
                    return;
                }
                else if (retValue == -1)
                {
                    // A result of -1 resets the index and reports -1. The completion handler then
                    // closes the load form without any message, because its message appears only
                    // for 0.
                    m_RecordIndex = 0;
                    e.Result = -1;
                    return;
                }
                
                // A return value not handled above leaves this entry unfilled, and the loop moves
                // on to the next index.
                m_RecordIndex++;
            }
            // The loop ran through every record without meeting an older one, so all m_maxRecord
            // records count as new.
            nNewRecords = m_maxRecord;
            e.Result = 1;   // Download Success
        }

        /// <summary>
        /// Success is read from m_RecordIndex, not from e.Result. Both the normal end of the loop
        /// and the early stop at an older record leave the index at m_maxRecord.
        /// </summary>
        private void backWorkRecordBuf_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_RecordIndex >= m_maxRecord)
            {
                formload.StartCopyData();
                // RunWorkerAsync throws while the worker is still busy, so a previous insert has
                // to finish first. Its completion comes through the message loop, which is kept
                // running while waiting.
                while (backWorkInsertData.IsBusy)
                {
                    Application.DoEvents();
                    Thread.Sleep(500);
                }
                backWorkInsertData.RunWorkerAsync();
            }
            else
            {
                // Only result 0 shows the one-based failing index. A result of -1 closes silently.
                if ((int)e.Result == 0)
                {
                    new FormMsg("Information", "Error Communication with Device, read index=" + (m_RecordIndex + 1).ToString())
                    {
                        StartPosition = FormStartPosition.CenterScreen
                    }.ShowDialog();
                }
                // The index is reset so that the next download starts from record 0.
                m_RecordIndex = 0;
                formload.Close();
            }
            return;
        }

        /// <summary>
        /// Loads the newest stored uRealDateTime for the current user into dtMaxOfCurUser, which
        /// backWorkRecordBuf compares each meter record against.
        /// </summary>
        private void GetMaxDateTime()
        {
            dtMaxOfCurUser = new DateTime(1900, 1, 1, 1, 1, 1);
            dataQuery dataQuery = new dataQuery();
            string sql = "";
            sql = "select MAX(uRealDateTime) from dtRawData where uUserid = '" + EscapeSql(m_CurrentUserID) + "'";
            DataSet ds = dataQuery.getDataSet("s1", sql);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
            {
                // TryParse writes its out argument even when it fails. When MAX is empty because
                // the user has no readings, the value becomes DateTime.MinValue. The constructed
                // default survives only when the query returns no table, or a row count other than
                // one.
                DateTime.TryParse(ds.Tables[0].Rows[0][0].ToString(), out dtMaxOfCurUser);
            }
            return ;
        }

        /// <summary>
        /// Runs on the worker thread. It turns the first nNewRecords entries of m_Infos into INSERT
        /// statements, runs them, and rereads the user's rows to widen the stored date interval.
        /// e.Result is true only when that reread finds rows.
        /// </summary>
        private void backWorkInsertData_DoWork(object sender, DoWorkEventArgs e)
        {
            Invoke((MethodInvoker)delegate { EnDnAllReportBtn(false); });
            dataQuery dataQuery = new dataQuery();
            string sql = "";
            e.Result = false;
            int id = 1;
            sql = "select * from dtRawData where uUserid = '" + EscapeSql(m_CurrentUserID) + "'";
            DataSet ds = dataQuery.getDataSet("s1", sql);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // New cID values start after the existing row count. With 40 stored rows, id is
                // 41.
                id = ds.Tables[0].Rows.Count + 1;
            }
            List<string> list_sql = new List<string>();
            // The loop spans m_maxRecord entries but builds SQL only for the first nNewRecords. If
            // nNewRecords is 0, an empty list reaches InsertRecords.
            for (int i = 0; i < m_maxRecord; i++)
            {
                // Only the first nNewRecords records are newer than the stored data. The
                // rest are skipped.
                if (i < nNewRecords)
                {
                    DateTime dt = new DateTime(m_Infos[i].Year, m_Infos[i].Month, m_Infos[i].Day, m_Infos[i].Hour, m_Infos[i].Minute, m_Infos[i].Second);
                    Guid uId = Guid.NewGuid();
                    // 376 / 18 = 20.888..., stored as "20.89". Invariant culture keeps the decimal
                    // point a dot whatever the machine's locale.
                    double cMmolValue = m_Infos[i].Value / 18.0;
                    string meal = "";
                    // Meal type 0, and any value above 3, leaves cEvent empty.
                    if (m_Infos[i].MealType == 1) { meal = "Pre-meal"; }
                    else if(m_Infos[i].MealType == 2) { meal = "Post-meal"; }
                    else if(m_Infos[i].MealType == 3) { meal = "Special"; }
                    // The index is reversed so that entry 0 gets the highest cID. With nNewRecords
                    // = 3 and id = 41, entries 0, 1 and 2 get cIDs 43, 42 and 41, so the lowest
                    // cID goes to the last new entry.
                    int id_index = nNewRecords - 1 - i;
                    // uUnique joins the user ID, the formatted timestamp, the device type and the
                    // raw value.
                    string sUnique = m_CurrentUserID + dt.ToString(sDateTimeFormatString) + m_uchDeviceType.ToString() + m_Infos[i].Value.ToString();

                    // The dates are wrapped in # as Access SQL date literals. The short date,
                    // short time and weekday columns use the current culture's formatting, unlike
                    // cMmolValue.
                    sql = "insert into dtRawData (uUnique, uId , uMeterType, uRealDate, uRealDateTime, uUserid, cID, cIsUsed, cDate, cWD, cTime,cTrack, cType, cValue, cMmolValue, cEvent,cOther)values('"
                         + EscapeSql(sUnique) + "','"
                         + uId.ToString() + "'," + m_uchDeviceType.ToString() + ",#"
                         + dt.ToString(sDateFormatString) +"#,#"
                         + dt.ToString(sDateTimeFormatString) + "#,'"
                         + EscapeSql(m_CurrentUserID) + "',"
                         + (id+ id_index).ToString() + ", true, '" + dt.ToShortDateString() + "', '"
                         + dt.DayOfWeek.ToString() + "', '"
                         + dt.ToShortTimeString() + "','" 
                         + GetTrack(dt.Hour) + "', 'Glucose', "
                         + m_Infos[i].Value.ToString() + "," + cMmolValue.ToString("0.00", CultureInfo.InvariantCulture)+ ", '"
                         + meal +"','"
                         + EscapeSql(m_Infos[i].Other) + "')";
                    list_sql.Add(sql);
                }
            }
            // All statements are handed to InsertRecords as one list, after the loop has finished
            // building them.
            dataQuery.InsertRecords(list_sql);
            // With descending order, row 0 holds the newest reading and the last row holds the
            // oldest.
            sql = "select * from dtRawData where uUserid = '" + EscapeSql(m_CurrentUserID) + "' order by uRealDateTime desc";
            DataSet ds2 = dataQuery.getDataSet("s1", sql);
            if (ds2.Tables.Count > 0 && ds2.Tables[0].Rows.Count > 0)
            {
                OleDbConnection OleCon = null;
                try
                {
                    OleCon = new OleDbConnection(dataQuery.source);
                    OleCon.Open();
                    OleCon.Close();
                }
                catch (OleDbException oleDbException)
                {
                    Debug_Db_Print(oleDbException.Message);
                }
                finally
                {
                    if (OleCon != null)
                    {
                        OleCon.Close();
                    }
                }
                // One day is added to the newest time to give the end of the interval. The stored
                // interval only ever grows: dtFrom moves earlier if the oldest reading precedes
                // it, and dtTo moves later if the newest reading plus a day exceeds it.
                DateTime.TryParse(ds2.Tables[0].Rows[0]["uRealDateTime"].ToString(), out DateTime end);
                end = end.AddDays(1.0);
                DateTime.TryParse(ds2.Tables[0].Rows[ds2.Tables[0].Rows.Count - 1]["uRealDateTime"].ToString(), out DateTime start);
                bool widened = false;
                if (start < dtFrom)
                {
                    dtFrom = start;
                    widened = true;
                }
                if (end > dtTo)
                {
                    dtTo = end;
                    widened = true;
                }
                // dtUserInfo and the label are written only when a bound moved. The label goes
                // through Invoke because this code runs on the worker thread.
                if (widened)
                {
                    sql = "update dtUserInfo set DateIntervalFrom = #" + dtFrom.ToString(sDateTimeFormatString) + "#, DateIntervalTo = #" + dtTo.ToString(sDateTimeFormatString) + "# where UserID = '" + EscapeSql(m_CurrentUserID) + "'";
                    dataQuery.updateSQL(sql);
                    Invoke((MethodInvoker)delegate { lbDateInterval.Text = dtFrom.ToShortDateString() + "     --------     " + dtTo.ToShortDateString(); });
                }
                // Every view is marked dirty so that the next report request regenerates its data
                // from the new rows.
                DirtyAllView();
                e.Result = true;
            }
            return;
        }

        /// <summary>
        /// On success it switches to the grid view and resets the connected-meter state. The copy
        /// indicator and the report buttons are restored whether or not the insert found rows.
        /// </summary>
        private void backWorkInsertData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((bool)e.Result)
            {
                currentViewMode = ViewMode.vmGrid;
                LoadGrid();
                UncheckAllViewBtn();
                btnViewGrid.CheckState = CheckState.Checked;
                ResetConnectedMeter();
            }
            formload.StopCopyData();
            EnDnAllReportBtn(true);
            return;
        }

        /// <summary>
        /// QueryBTSerial fills m_BTComs and returns how many ports it found. The method returns
        /// true only when that count is positive, and it also stores the count in m_nBTTotalCom for
        /// the port scan.
        /// </summary>
        private bool FindBluetoothCom()
        {
            m_nBTTotalCom = QueryBTSerial(m_BTComs);
            if (m_nBTTotalCom > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When m_nSpecialCommIndex is set, one chosen port is probed synchronously. Otherwise
        /// timerEnumBluetooth probes the ports from m_nBTCurCom onward, one per tick. The probe
        /// block duplicates the one in timerEnumBluetooth_Tick, so a change to one belongs in both.
        /// </summary>
        public void StartQueryBTComm()
        {
            if (m_nSpecialCommIndex != -1)
            {
                nComPort = m_BTComs[m_nSpecialCommIndex];
                fmb.lbStatus_set("COM" + nComPort.ToString() + " is Querying");
                m_MeterVersion = 0;
                int nMeterVer = SearchMeter(1, nComPort);
                // A low nibble of 3 counts as a meter found, and the high nibble is taken as the
                // version. For example, 0x23 gives version 2.
                if ((nMeterVer & 0xF) == 0x3)
                {
                    m_MeterVersion = (nMeterVer & 0xF0) >> 4;
                    m_bNewUSBMeter = false;
                    m_bReadyForLoad = true;
                    m_uchDeviceType = QueryMeterModel();
                    if (m_MeterVersion == 1)
                    {
                        if (m_uchDeviceType == 0x95)
                            m_RecordThreshold = 500;
                        else
                            m_RecordThreshold = 300;
                    }
                    else
                        m_RecordIndex = 500;
                    // label2 shows m_maxRecord - 1, the last record index, and m_RecordIndex
                    // restarts at 0 for the download.
                    m_maxRecord = QueryMeterActualRecord();
                    m_RecordIndex = 0;
                    formload.label2_set(m_maxRecord - 1);
                    formload.label3_set(m_RecordIndex);
                    // Version 1 takes its name from GetMeterTypeName and its image from
                    // imageDevices, and enables the clear button. Version 2 reads its name as an
                    // ASCII string from the meter, uses imageDeviceV2 and disables the clear
                    // button. Any other version leaves the logo unchanged.
                    if (m_MeterVersion == 1)
                    {
                        DeviceLogo.Visible = true;
                        DeviceLogo.Image = imageDevices.Images[GetMeterTypePhotoIndex()];
                        DeviceLogo.ToolTipText = "[" + GetMeterTypeName() + "] Connected";
                        m_sUSBMeterType = GetMeterTypeName();
                        btnClear.Enabled = true;
                    }
                    else if (m_MeterVersion == 2)
                    {
                        byte[] str = new byte[64];
                        int nLength = (int)QueryMeterModelStr(str);
                        if (nLength > 0)
                        {
                            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                            m_sUSBMeterType = asciiEncoding.GetString(str, 0, nLength);
                        }
                        btnClear.Enabled = false;
                        DeviceLogo.Visible = true;
                        DeviceLogo.Image = imageDeviceV2.Images[GetMeterTypePhotoIndex()];
                        DeviceLogo.ToolTipText = "[" + m_sUSBMeterType + "] Connected";
                    }
                    fmb.lbStatus_set("COM" + nComPort.ToString() + " Connected");
                    fmb.button2_set("Close");
                }
                else
                {
                    fmb.lbStatus_set("Query Bluetooth failed");
                    fmb.button2_set("Close");
                }
            }
            else
            {
                // The dialog button reads Cancel while the timer scan runs. StopQueryBTComm turns
                // it back to Close.
                fmb.button2_set("Cancel");
                nComPort = m_BTComs[m_nBTCurCom];
                fmb.lbStatus_set("COM" + nComPort.ToString() + " is Querying");
                timerEnumBluetooth.Enabled = true;
            }
        }

        /// <summary>
        /// Stops the port scan and restores the dialog button. It is called on success and after
        /// the last port fails.
        /// </summary>
        public void StopQueryBTComm()
        {
            fmb.button2_set("Close");
            timerEnumBluetooth.Enabled = false;
        }

        /// <summary>
        /// Reopens serialPort1 on COM plus nComPort and starts timer1's state machine from INITIAL.
        /// An open connection is closed first, and m_bReadyForLoad is cleared so a stale ready
        /// state is not reused.
        /// </summary>
        private void OpenConnection()
        {
            if (m_bConnected)
            {
                serialPort1.Close();
                m_bConnected = false;
            }
            if (m_bReadyForLoad)
                m_bReadyForLoad = false;
            serialPort1.PortName = "COM" + nComPort.ToString();
            try
            {
                serialPort1.Open();
                // The half-second pause comes before the IsOpen check and before timer1 sends its
                // first request.
                Thread.Sleep(500);
                if (serialPort1.IsOpen)
                {
                    // The listener named Report1 is removed before the new one is added, so
                    // repeated connects do not stack duplicate console listeners.
                    System.Diagnostics.TextWriterTraceListener tw = new System.Diagnostics.TextWriterTraceListener(System.Console.Out, "Report1");
                    System.Diagnostics.Debug.Listeners.Remove("Report1");
                    System.Diagnostics.Debug.Listeners.Add(tw);
                    System.Diagnostics.Debug.AutoFlush = true;

                    m_bConnected = true;
                    m_nStatus = COMMSTATUS.INITIAL;
                    timer1.Enabled = true;
                }
                else
                {
                    MyMessageBox7();
                }
                return;
            }
            catch (Exception message)
            {
                MyMessageBox7();
                Debug_Print(message.ToString());
            }
            return;
        }

        /// <summary>
        /// Each tick probes one port and advances m_nBTCurCom. With 3 ports, ticks probe indexes 0,
        /// 1 and 2. After the third failure m_nBTCurCom equals m_nBTTotalCom, and the scan stops
        /// with a failure status.
        /// </summary>
        private void timerEnumBluetooth_Tick(object sender, EventArgs e)
        {
            nComPort = m_BTComs[m_nBTCurCom++];
            fmb.lbStatus_set("COM" + nComPort.ToString() + " Queryed");
            m_MeterVersion = 0;
            int nMeterVer = SearchMeter(1, nComPort);
            if ((nMeterVer & 0xF) == 0x3)
            {
                m_MeterVersion = (nMeterVer & 0xF0) >> 4;
                m_bNewUSBMeter = false;
                m_bReadyForLoad = true;
                m_uchDeviceType = QueryMeterModel();
                if (m_MeterVersion == 1)
                {
                    if (m_uchDeviceType == 0x95)
                        m_RecordThreshold = 500;
                    else
                        m_RecordThreshold = 300;
                }
                else
                    m_RecordIndex = 500;
                m_maxRecord = QueryMeterActualRecord();
                m_RecordIndex = 0;
                formload.label2_set(m_maxRecord - 1);
                formload.label3_set(m_RecordIndex);
                if (m_MeterVersion == 1)
                {
                    DeviceLogo.Visible = true;
                    DeviceLogo.Image = imageDevices.Images[GetMeterTypePhotoIndex()];
                    DeviceLogo.ToolTipText = "[" + GetMeterTypeName() + "] Connected";
                    m_sUSBMeterType = GetMeterTypeName();
                    btnClear.Enabled = true;
                }
                else if (m_MeterVersion == 2)
                {
                    byte[] str = new byte[64];
                    int nLength = (int)QueryMeterModelStr(str);
                    if (nLength > 0)
                    {
                        ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                        m_sUSBMeterType = asciiEncoding.GetString(str, 0, nLength);
                    }
                    btnClear.Enabled = false;
                    DeviceLogo.Visible = true;
                    DeviceLogo.Image = imageDeviceV2.Images[GetMeterTypePhotoIndex()];
                    DeviceLogo.ToolTipText = "[" + m_sUSBMeterType + "] Connected";
                }
                fmb.lbStatus_set("COM" + nComPort.ToString() + " Connected");
                fmb.button2_set("Close");
                StopQueryBTComm();
            }
            else if (m_nBTCurCom == m_nBTTotalCom)
            {
                fmb.lbStatus_set("Query Meter by Bluetooth failed");
                StopQueryBTComm();
            }
            return;
        }

        public void Debug_Db_Print(string message)
        {
        }

        private void Debug_Print(string message)
        {
        }

        /// <summary>
        /// Returns 0 after a successful write and 1 when Write throws. The finally block zeroes
        /// m_ErrorCount and m_ReadTempBufCount after every attempt, so each request starts its
        /// timeout count afresh.
        /// </summary>
        private int self_Write(byte[] buf, int offset, int count)
        {
            try
            {
                serialPort1.Write(buf, offset, count);
            }
            catch (Exception message)
            {
                Debug_Print(message.ToString());
                return 1;
            }
            finally
            {
                m_ErrorCount = 0;
                m_ReadTempBufCount = 0;
            }
            return 0;
        }

        /// <summary>
        /// Each tick holds m_Mutex and takes one step. A send state writes its request and moves to
        /// the matching WAIT state, and a WAIT state only counts the tick as an error. Moves out of
        /// WAIT states are not made here. When m_ErrorCount reaches nMaxErrorCount, the port is
        /// closed and the state returns to NEED_DOWN.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (m_bConnected)
            {
                m_Mutex.WaitOne();
                switch (m_nStatus)
                {
                    case COMMSTATUS.INITIAL:
                        {
                            int count = 2;
                            byte[] buf =
                            {
                                54,
                                13
                            };
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_06H;
                            Debug_Print("Timer: Current-> INITIALL,  Next->WAIT_06H\n");
                            break;
                        }
                    case COMMSTATUS.OK_06H:
                        {
                            int count;
                            byte[] buf;
                            // m_bBlueTooth picks a different request for this step and for some
                            // later ones. The states and their order are the same on both links.
                            if (m_bBlueTooth)
                            {
                                count = 2;
                                buf = new byte[2]
                                {
                                    54,
                                    13
                                };
                            }
                            else
                            {
                                count = 3;
                                buf = new byte[3]
                                {
                                    50,
                                    1,
                                    13
                                };
                            }
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_3206H;
                            Debug_Print("Timer: Current-> OK_06H,  Next->WAIT_3206H\n");
                            break;
                        }
                    case COMMSTATUS.OK_3206H:
                        {
                            int count = 4;
                            byte[] buf =
                            {
                                92,
                                6,
                                4,
                                13
                            };
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_0604H;
                            Debug_Print("Timer: Current-> OK_3206H,  Next->WAIT_0604H\n");
                            break;
                        }
                    case COMMSTATUS.OK_0604H:
                        {
                            int count = 4;
                            byte[] buf;
                            if (m_bBlueTooth)
                            {
                                buf = new byte[4]
                                {
                                    83,
                                    31,
                                    124,
                                    13
                                };
                            }
                            else
                            {
                                buf = new byte[4]
                                {
                                    83,
                                    5,
                                    237,
                                    13
                                };
                            }
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_05EDH;
                            Debug_Print("Timer: Current-> OK_0604H,  Next->WAIT_05EDH\n");
                            break;
                        }
                    case COMMSTATUS.NEED_05E6H:
                        {
                            int count = 4;
                            byte[] buf;
                            if (m_bBlueTooth)
                            {
                                buf = new byte[4]
                                {
                                    83,
                                    31,
                                    117,
                                    13
                                };
                            }
                            else
                            {
                                buf = new byte[4]
                                {
                                    83,
                                    5,
                                    230,
                                    13
                                };
                            }
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_05E6H;
                            Debug_Print("Timer: Current-> NEED_05E6H,  Next->WAIT_05E6H\n");
                            break;
                        }
                    case COMMSTATUS.NEED_05E7H:
                        {
                            int count = 4;
                            byte[] buf;
                            if (m_bBlueTooth)
                            {
                                buf = new byte[4]
                                {
                                    83,
                                    31,
                                    118,
                                    13
                                };
                            }
                            else
                            {
                                buf = new byte[4]
                                {
                                    83,
                                    5,
                                    231,
                                    13
                                };
                            }
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_05E7H;
                            Debug_Print("Timer: Current-> NEED_05E7H,  Next->WAIT_05E7H\n");
                            break;
                        }
                    // Requests the record at m_RecordIndex whenever the index has advanced since
                    // the last tick. If it has not, each tick adds one error, and the request is
                    // resent once, when the count equals exactly half of nMaxErrorCount.
                    case COMMSTATUS.START_DOWN:
                        {
                            if (m_PreRecIndex == m_RecordIndex)
                            {
                                m_ErrorCount++;
                            }
                            int count = 4;
                            byte[] buf = new byte[8];
                            // When the index reaches m_maxRecord, the next tick runs
                            // DOWN_COMPLETE.
                            if (m_RecordIndex >= m_maxRecord)
                            {
                                m_nStatus = COMMSTATUS.DOWN_COMPLETE;
                                Debug_Print("Timer: Current-> START_DOWN,  Next->DOWN_COMPLETE\n");
                            }
                            else if (m_ErrorCount == nMaxErrorCount / 2 || m_PreRecIndex != m_RecordIndex)
                            {
                                // Records are five bytes apart. Bluetooth adds an offset of 5, so
                                // index 2 gives 10 on cable and 15 on Bluetooth. On cable, indexes
                                // from 300 on restart at 0x830, so index 301 gives 0x835, sent as
                                // bytes 0x08 and 0x35.
                                int nAddress = m_RecordIndex * 5;

                                buf[0] = 92;
                                if (m_bBlueTooth)
                                {
                                    nAddress += 5;
                                    buf[1] = (byte)((nAddress & 0xFF00) >> 8);
                                    buf[2] = (byte)(nAddress & 0xFF);
                                }
                                else
                                {
                                    if (m_RecordIndex >= 300)
                                    {
                                        nAddress = 0x830 + (m_RecordIndex - 300) * 5;
                                        buf[1] = (byte)((nAddress & 0xFF00) >> 8);
                                        buf[2] = (byte)(nAddress & 0xFF);
                                    }
                                    else
                                    {
                                        buf[1] = (byte)((nAddress & 0xFF00) >> 8);
                                        buf[2] = (byte)(nAddress & 0xFF);
                                    }
                                }
                                buf[3] = 13;
                                // A Bluetooth resend first calls ResetCom.
                                if (m_bBlueTooth && m_PreRecIndex == m_RecordIndex)
                                    ResetCom();                                  
                                self_Write(buf, 0, count);
                                // self_Write has just zeroed the count, so it is set to one above
                                // half. For example, with nMaxErrorCount 20 the resend happens at
                                // 10 and the count resumes at 11. Nine more idle ticks then reach
                                // 20 and trigger the failure handling.
                                if(m_PreRecIndex == m_RecordIndex)
                                    m_ErrorCount = nMaxErrorCount/2 + 1;
                                Debug_Print("Timer: Current-> START_DOWN,  Next->START_DOWN\n");
                            }
                            m_PreRecIndex = m_RecordIndex;
                            break;
                        }
                    // The insert worker is started only when every record was read. The port is
                    // then closed and the state returns to NEED_DOWN. If the insert worker is
                    // busy, the state stays DOWN_COMPLETE so that a later tick tries again.
                    case COMMSTATUS.DOWN_COMPLETE:
                        {
                            if (m_RecordIndex >= m_maxRecord)
                            {
                                formload.StartCopyData();
                                // A previous insert still running is waited for by the next ticks,
                                // since its completion needs this thread.
                                if (backWorkInsertData.IsBusy)
                                    break;
                                backWorkInsertData.RunWorkerAsync();
                            }
                            m_ErrorCount = 0;
                            m_nStatus = COMMSTATUS.NEED_DOWN;
                            try
                            {
                                if (serialPort1.IsOpen)
                                {
                                    serialPort1.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug_Print(ex.Message);
                            }
                            Debug_Print("Timer: Current-> DOWN_COMPLETE,  Next->NEED_DOWN\n");
                            break;
                        }
                    // Sends the erase request and waits in WAIT_ERASE.
                    case COMMSTATUS.START_ERASE:
                        {
                            int count = 2;
                            byte[] buf = new byte[8];
                            buf[0] = 172;
                            buf[1] = 13;
                            self_Write(buf, 0, count);
                            m_nStatus = COMMSTATUS.WAIT_ERASE;
                            Debug_Print("Timer: Current-> START_ERASE,  Next->WAIT_ERASE\n");
                            break;
                        }
                    // Each tick spent in a WAIT state adds one error.
                    case COMMSTATUS.WAIT_06H:
                        m_ErrorCount++;
                        Debug_Print("Timer: Current-> WAIT_06H,  error!\n");
                        break;
                    case COMMSTATUS.WAIT_3206H:
                        m_ErrorCount++;
                        Debug_Print("Timer: Current-> WAIT_3206H,  error!\n");
                        break;
                    case COMMSTATUS.WAIT_05EDH:
                        m_ErrorCount++;
                        Debug_Print("Timer: Current-> WAIT_05EDH,  error!\n");
                        break;
                    case COMMSTATUS.WAIT_05E6H:
                        m_ErrorCount++;
                        Debug_Print("Timer: Current-> WAIT_05E6H,  error!\n");
                        break;
                    case COMMSTATUS.WAIT_05E7H:
                        m_ErrorCount++;
                        Debug_Print("Timer: Current-> WAIT_05E7H,  error!\n");
                        break;
                    case COMMSTATUS.WAIT_ERASE:
                        m_ErrorCount++;
                        Debug_Print("Timer: Current-> WAIT_ERASE,  error!\n");
                        break;
                }
                // The count rises by one per tick and is tested for equality. In Bluetooth-wait
                // mode the failure is silent and m_nWaitBTErrorCount is loaded. Otherwise the load
                // form is released and the failing index is shown one-based. Both paths close the
                // port.
                if (m_ErrorCount == nMaxErrorCount)
                {
                    if (m_bWaitBTCommMessage)
                    {
                        m_nWaitBTErrorCount = nMaxWaitForBT;
                        m_ErrorCount = 0;
                        m_nStatus = COMMSTATUS.NEED_DOWN;
                        try
                        {
                            if (serialPort1.IsOpen)
                            {
                                serialPort1.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug_Print(ex.Message);
                        }
                    }
                    else
                    {
                        formload.ButtonTxt_set("Close");
                        formload.Cursor_set(Cursors.Default);
                        m_ErrorCount = 0;
                        m_nStatus = COMMSTATUS.NEED_DOWN;
                        try
                        {
                            if (serialPort1.IsOpen)
                            {
                                serialPort1.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug_Print(ex.Message);
                        }
                        // The dialog is modal and opens before ReleaseMutex. Anything else waiting
                        // on m_Mutex stays blocked until the user closes it.
                        FormMsg formMsg = new FormMsg("Information", "Error Communication with Device, read index=" + (m_RecordIndex + 1).ToString());
                        formMsg.ShowDialog();
                    }
                }
                // Each case ends with a break that only leaves the switch, so a tick that finishes
                // normally always reaches this release.
                m_Mutex.ReleaseMutex();
            }
            return;
        }
    }
}
