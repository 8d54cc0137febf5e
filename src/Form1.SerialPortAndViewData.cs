/*
 * Talks to a glucose meter over a serial port and turns stored readings into the per-user tables
 * that the report views read. serialPort1_DataReceived collects incoming bytes in m_ReadTempBuf,
 * guarded by m_Mutex, until the reply length expected in the current m_nStatus has arrived. It
 * then calls AnalyzeRec, which moves m_nStatus forward and learns the device type and record
 * count, then fills m_Infos with one decoded record per 6-byte frame. UI work started from the
 * port thread goes through BeginInvoke or the formload helpers. The Generate methods delete the
 * current user's rows in a view table, rebuild them from dtRawData with SQL strings, and clear
 * that view's viewDirty flag.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Data.OleDb;
using System.IO.Ports;
using Report1.DataClass;
using Microsoft.Reporting.WinForms;

namespace Report1
{
    public partial class Form1 : Form
    {
        #region COMM port
        /// <summary>
        /// Runs on the serial port's event thread each time data arrives. It appends the bytes to
        /// the shared m_ReadTempBuf and calls AnalyzeRec once a whole reply of the length the
        /// current state expects has built up.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            int wCount;
            // Holds 101 bytes; more bytes than that stay in the port for the next event.
            byte[] byNewBuf = new byte[101];
            int nNeedCount = 0;
            string str;

            // m_Mutex is released in the finally block on every path, an exception included, or
            // the next event would block forever.
            m_Mutex.WaitOne();
            try
            {
                // Reads only as many bytes as are waiting, capped at the local buffer size. With
                // 150 bytes waiting, 101 are taken now and 49 are left for a later event.
                wCount = Math.Min(sp.BytesToRead, byNewBuf.Length);
                sp.Read(byNewBuf, 0, wCount);

                // An event can fire with nothing to read. The early return still releases the
                // mutex through the finally block.
                if (wCount == 0)
                {
                    Debug_Print("serialPort1_DataReceived: wCount == 0\n");

                    return;
                }

                str = string.Format("serialPort1_DataReceived:, count = {0:d}\n", wCount);
                Debug_Print(str);

                // The expected reply length depends on the request now in flight: 1 byte for the
                // single-byte acknowledgements, 2 bytes for a value byte plus 06h, and 6 bytes for
                // the device-type reply and for each record. States not listed expect 1 byte,
                // which covers WAIT_ERASE.
                switch (m_nStatus)
                {
                    case COMMSTATUS.WAIT_06H:
                    case COMMSTATUS.WAIT_3206H:
                        nNeedCount = 1;
                        break;
                    case COMMSTATUS.WAIT_05EDH:
                    case COMMSTATUS.WAIT_05E6H:
                    case COMMSTATUS.WAIT_05E7H:
                        nNeedCount = 2;
                        break;
                    case COMMSTATUS.WAIT_0604H:
                    case COMMSTATUS.START_DOWN:
                        nNeedCount = 6;
                        break;
                    default:
                        nNeedCount = 1;
                        break;
                }

                // Bytes are kept only while they leave room in m_ReadTempBuf. A chunk that would
                // reach or pass its length is not copied, and the count is left as it was.
                if (m_ReadTempBufCount + wCount < m_ReadTempBuf.Length)
                {
                    Array.Copy(byNewBuf, 0, m_ReadTempBuf, m_ReadTempBufCount, wCount);
                    m_ReadTempBufCount += wCount;

                    // The frame is handed on only when the total equals the expected length
                    // exactly. A reply that comes in pieces, for example 2 bytes and then 4 for a
                    // record, is parsed after the second piece.
                    if (m_ReadTempBufCount == nNeedCount)
                    {
                        AnalyzeRec();
                        // The count is reset only after AnalyzeRec has read the buffer, so the
                        // next reply starts at index 0.
                        m_ReadTempBufCount = 0;
                    }
                }
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Parses one complete reply and advances the download state machine. The trailing byte
        /// must be 06h in every accepted frame. Frames of the right length that fit no state are
        /// ignored. It runs on the serial port's thread, so what it shows is handed to the form's
        /// own thread with BeginInvoke.
        /// </summary>
        private void AnalyzeRec()
        {
            // Reads the shared receive buffer in place, with no copy. It relies on
            // serialPort1_DataReceived holding m_Mutex and keeping the count unchanged until it
            // returns.
            byte[] byTempBuf = m_ReadTempBuf;
            int nCount = m_ReadTempBufCount;
            string str;

            // A lone 06h completes whichever single-byte wait is active. In any other state it is
            // ignored.
            if (nCount == 1 && byTempBuf[0] == 0x06)
            {
                if (m_nStatus == COMMSTATUS.WAIT_06H)
                {
                    m_nStatus = COMMSTATUS.OK_06H;
                    Debug_Print("Read: Current-> WAIT_06H,  Next->OK_06H\n");
                }
                else if (m_nStatus == COMMSTATUS.WAIT_3206H)
                {
                    m_nStatus = COMMSTATUS.OK_3206H;
                    Debug_Print("Read: Current-> WAIT_3206H,  Next->OK_3206H\n");
                }
                else if (m_nStatus == COMMSTATUS.WAIT_ERASE)
                {
                    // Once erasing finishes, the error count is cleared and the port is closed
                    // through EndErase. m_bReadyForLoad is set false, so a new connection
                    // handshake is needed before the next download.
                    m_ErrorCount = 0;
                    m_nStatus = COMMSTATUS.NEED_DOWN;
                    Debug_Print("Read: Current-> WAIT_ERASE,  Next->NEED_DOWN\n");
                    EndErase();
                    m_bReadyForLoad = false;
                    BeginInvoke((MethodInvoker)delegate
                    {
                        FormMsg formmsg = new FormMsg("Notice", "Erase record completed.");
                        formmsg.ShowDialog();
                    });
                }
            }

            // 2-byte replies carry a data byte followed by 06h. How that byte is read depends on
            // which of the three record-count requests was sent.
            if (nCount == 2 && byTempBuf[1] == 0x06)
            {
                if (m_nStatus == COMMSTATUS.WAIT_05EDH)
                {
                    // If bit 7 of the data byte is clear, the record count is then asked for in
                    // two steps (05E6h and then 05E7h). If it is set, those steps are skipped and
                    // the download length is set to m_RecordThreshold.
                    if ((byTempBuf[0] & 0x80) == 0)
                    {
                        m_nStatus = COMMSTATUS.NEED_05E6H;
                        Debug_Print("Read: Current-> WAIT_05EDH,  Next->NEED_05E6H\n");
                    }
                    else
                    {
                        // Downloading starts from record 0. The labels show the highest index,
                        // m_maxRecord - 1, as the last record.
                        m_maxRecord = m_RecordThreshold;
                        m_RecordIndex = 0;
                        m_nStatus = COMMSTATUS.NEED_DOWN;

                        try
                        {
                            // The port is closed at the end of the handshake. A failure to close
                            // is only logged, so the state change still stands.
                            serialPort1.Close();
                        }
                        catch (Exception ex)
                        {
                            Debug_Print(ex.Message);
                        }

                        formload.label2_set(m_maxRecord - 1);
                        formload.label3_set(m_RecordIndex);

                        // DeviceLogo belongs to the form, so it is changed on the UI thread. The
                        // image index and the tooltip name both come from the device type learned
                        // in the 0604h step.
                        BeginInvoke((MethodInvoker)delegate
                        {
                            DeviceLogo.Visible = true;
                            DeviceLogo.Image = imageDevices.Images[GetMeterTypePhotoIndex()];
                            DeviceLogo.ToolTipText = "[" + GetMeterTypeName() + "] Connected";
                        });

                        m_PreRecIndex = 999;

                        // Over Bluetooth the port that worked is saved and loading is allowed at
                        // once, with a limit of 60 errors. On a cable link the limit is 6, and
                        // loading is allowed only after the user clicks OK on the confirmation
                        // dialog.
                        if (m_bBlueTooth)
                        {
                            m_SuccessComPreTry = nComPort;
                            SavePortNumber();
                            m_bReadyForLoad = true;
                            nMaxErrorCount = 60;
                        }
                        else
                        {
                            nMaxErrorCount = 6;

                            str = "Connect with Device OK!";
                            BeginInvoke((MethodInvoker)delegate
                            {
                                FormMsg formmsg = new FormMsg("Information", str);
                                if (formmsg.ShowDialog() == DialogResult.OK)
                                    m_bReadyForLoad = true;
                            });
                        }
                        Debug_Print("Read: Current-> WAIT_05EDH,  Next->NEED_DOWN\n");
                    }
                }
                else if (m_nStatus == COMMSTATUS.WAIT_05E6H)
                {
                    // The first count reply holds the low byte of the record count. The 05E7h
                    // reply supplies the high byte.
                    m_maxRecord = byTempBuf[0];
                    m_nStatus = COMMSTATUS.NEED_05E7H;
                    Debug_Print("Read: Current-> WAIT_05E6H,  Next->NEED_05E7H\n");
                    str = string.Format("m_maxRecord = {0:d}\n", m_maxRecord);
                    Debug_Print(str);
                }
                else if (m_nStatus == COMMSTATUS.WAIT_05E7H)
                {
                    // ORs the high byte in above the stored low byte. For example, a low byte of
                    // 0x2C and a high byte of 0x01 give 0x012C = 300, and after the decrement
                    // below m_maxRecord is 299.
                    m_maxRecord |= byTempBuf[0] << 8;
                    str = string.Format("fially m_maxRecord = {0:d}\n", m_maxRecord);
                    Debug_Print(str);
                    m_maxRecord--;

                    // Caps the download at m_RecordThreshold (300 or 500, set during the 0604h
                    // step). When m_bReadAllRecord is set and the count is within the cap, the
                    // full threshold is downloaded anyway.
                    if (m_maxRecord > m_RecordThreshold)
                        m_maxRecord = m_RecordThreshold;
                    else if (m_bReadAllRecord == true)
                    {
                        m_maxRecord = m_RecordThreshold;
                        BeginInvoke((MethodInvoker)delegate
                        {
                            FormMsg msgInfo = new FormMsg("Information", "DEBUG MODE: No records in Meter,DONWLOAD ALL EEPROM DATA 300");
                            msgInfo.ShowDialog();
                        });
                    }


                    // The steps from here to the end of this branch repeat the ones in the 05EDH
                    // bit-7 branch: reset the index, update the labels and logo, close the port,
                    // then apply the Bluetooth or cable rules.
                    m_RecordIndex = 0;

                    formload.label2_set(m_maxRecord - 1);
                    formload.label3_set(m_RecordIndex);

                    BeginInvoke((MethodInvoker)delegate
                    {
                        DeviceLogo.Visible = true;
                        DeviceLogo.Image = imageDevices.Images[GetMeterTypePhotoIndex()];
                        DeviceLogo.ToolTipText = "[" + GetMeterTypeName() + "] Connected";
                    });

                    m_PreRecIndex = 999;

                    m_nStatus = COMMSTATUS.NEED_DOWN;
                    Debug_Print("Read: Current-> WAIT_05E7H,  Next->NEED_DOWN\n");
                    try
                    {
                        serialPort1.Close();
                    }
                    catch (Exception ex)
                    {
                        Debug_Print(ex.Message);
                    }

                    if (m_bBlueTooth)
                    {
                        m_SuccessComPreTry = nComPort;
                        SavePortNumber();
                        m_bReadyForLoad = true;
                        nMaxErrorCount = 60;
                    }
                    else
                    {
                        nMaxErrorCount = 6;

                        str = "Connect with Device OK!";
                        BeginInvoke((MethodInvoker)delegate
                        {
                            FormMsg formmsg = new FormMsg("Information", str);
                            if (formmsg.ShowDialog() == DialogResult.OK)
                                m_bReadyForLoad = true;
                        });
                    }
                }
            }
            // Every 6-byte frame must end in 06h. In WAIT_0604H it is the device-type reply; in
            // every other state it is taken as one stored record at m_RecordIndex.
            if ((nCount == 6) && (byTempBuf[5] == 0x06))
            {
                if (m_nStatus == COMMSTATUS.WAIT_0604H)
                {
                    // Over Bluetooth the type is fixed at 254. Otherwise byte 0 gives the type,
                    // and byte 2 is used when byte 0 is zero.
                    if (m_bBlueTooth)
                    {
                        m_uchDeviceType = 254;
                    }
                    else if (byTempBuf[0] == 0)
                        m_uchDeviceType = byTempBuf[2];
                    else
                        m_uchDeviceType = byTempBuf[0];

                    m_nStatus = COMMSTATUS.OK_0604H;

                    Debug_Print("Read: Current-> WAIT_0604H,  Next->OK_0604H\n");
                    // The record threshold set here caps m_maxRecord later in the 05E7h and 05EDh
                    // steps.
                    if (m_bBlueTooth)
                        m_RecordThreshold = 500;
                    else if (m_uchDeviceType == 0x95)
                        m_RecordThreshold = 500;
                    else
                        m_RecordThreshold = 300;
                    
                    str = string.Format("m_uchDeviceType = {0:x}\n", m_uchDeviceType);
                    Debug_Print(str);
                }
                else
                {
                    // Record bytes are bit-packed. Byte 0 holds the year offset in its low 6 bits
                    // and the meal type in its top 2 bits; for example, 0x4E gives offset 14 (year
                    // 2014 by cable, 2024 over Bluetooth) and meal type 1.
                    if (m_bBlueTooth)
                        m_Infos[m_RecordIndex].Year = (ushort)((byTempBuf[0] & 0x3F) +2010);
                    else		
                        m_Infos[m_RecordIndex].Year = (ushort)((byTempBuf[0] & 0x3F) + 2000);

                    // Byte 1 holds the month in its high nibble and the low 4 bits of the hour in
                    // its low nibble. Byte 2 holds the day in bits 0-4 and the hour's 16s bit in
                    // bit 7.
                    m_Infos[m_RecordIndex].Month = (ushort)(((byTempBuf[1] & 0xF0) >> 4) & 0x0F);
                    m_Infos[m_RecordIndex].Day = (ushort)(byTempBuf[2] & 0x1F);
                    // Bit 7 of byte 2, shifted right by 3, adds 16. For example, byte 1 = 0x35 and
                    // byte 2 = 0x8A give month 3, day 10 and hour 16 + 5 = 21.
                    m_Infos[m_RecordIndex].Hour = (ushort)(((byTempBuf[2] & 0x80) >> 3) + (byTempBuf[1] & 0x0F));
                    m_Infos[m_RecordIndex].Minute = (ushort)((byTempBuf[4] & 0xFC) >> 2);
                    m_Infos[m_RecordIndex].Second = 0;
                    m_Infos[m_RecordIndex].reserved1 = 0;
                    // The value has 10 bits: byte 3 is the low part and the two low bits of byte 4
                    // are the high part. Byte 4 also holds the minute in its top 6 bits. For
                    // example, byte 3 = 0x78 and byte 4 = 0x29 give value 120 + 256 = 376 and
                    // minute 10.
                    m_Infos[m_RecordIndex].Value = (ushort)(byTempBuf[3] + ((byTempBuf[4] & 3) << 8));
                    m_Infos[m_RecordIndex].MealType = (ushort)((byTempBuf[0] & 0xC0) >> 6);

                    // A record whose date or time is out of range stops the download.
                    // m_RecordIndex is not advanced, so the bad record is not counted.
                    if (CheckDateTimeValue() == false)
                    {
                        QueryStopDown();
                        return;
                    }

                    str = "m_Infos[" + m_RecordIndex + ":\n\t Time: " + m_Infos[m_RecordIndex].Year.ToString() + "-" +
                        m_Infos[m_RecordIndex].Month.ToString() + "-" +
                        m_Infos[m_RecordIndex].Day.ToString() + " " +
                        m_Infos[m_RecordIndex].Hour.ToString() + ":" +
                        m_Infos[m_RecordIndex].Minute.ToString() + ":" +
                        m_Infos[m_RecordIndex].Second.ToString() + " Value = " +
                        m_Infos[m_RecordIndex].Value.ToString() + " MealType = " +
                        m_Infos[m_RecordIndex].MealType.ToString();

                    // The label shows the index just stored, and the progress is worked out after
                    // the increment with integer division. For example, 150 records of m_maxRecord
                    // 299 give 15000 / 299 = 50 percent.
                    formload.label3_set(m_RecordIndex);
                    m_RecordIndex++;
                    formload.label4_set(m_RecordIndex * 100 / m_maxRecord);
                    formload.progressBar1_set(m_RecordIndex * 100 / m_maxRecord);
                }
            }
        }

        /// <summary>
        /// Checks the record at m_RecordIndex against fixed ranges: year 1900-3000, month 1-12, day
        /// 1-31, hour 0-23, minute and second 0-59. Day is not checked against the length of the
        /// month, so 31 February passes.
        /// </summary>
        public bool CheckDateTimeValue()
        {
            if ((m_Infos[m_RecordIndex].Year < 1900) || (m_Infos[m_RecordIndex].Year > 3000))
                return false;
            if ((m_Infos[m_RecordIndex].Month < 1) || (m_Infos[m_RecordIndex].Month > 12))
                return false;
            if ((m_Infos[m_RecordIndex].Day < 1) || (m_Infos[m_RecordIndex].Day > 31))
                return false;
            // Hour is unsigned, so only values above 23 reach this block; an hour of 24 is
            // rejected too.
            if ((m_Infos[m_RecordIndex].Hour < 0) || (m_Infos[m_RecordIndex].Hour > 23))
            {
                if (m_Infos[m_RecordIndex].Hour == 24)
                {
                    m_Infos[m_RecordIndex].Hour = 0;
                }
                return false;
            }
            if ((m_Infos[m_RecordIndex].Minute < 0) || (m_Infos[m_RecordIndex].Minute > 59))
                return false;
            if ((m_Infos[m_RecordIndex].Second < 0) || (m_Infos[m_RecordIndex].Second > 59))
                return false;
            return true;
        }

        /// <summary>
        /// Opens the port, or closes and reopens it if it is already open, with 500 ms pauses that
        /// block the calling thread. Errors are only logged, and the method returns nothing either
        /// way.
        /// </summary>
        public void ResetCom()
        {
            try
            {
                if (serialPort1.IsOpen == false)
                {
                    serialPort1.Open();
                    Thread.Sleep(500);
                    if (serialPort1.IsOpen)
                        return;
                }
                else
                {
                    serialPort1.Close();
                    Thread.Sleep(500);
                    serialPort1.Open();
                    Thread.Sleep(500);
                    if (serialPort1.IsOpen)
                        return;
                }
            }
            catch (Exception ex)
            {
                Debug_Print(ex.Message);
            }
        }
        #endregion

        #region  load and erase
        /// <summary>
        /// QueryStartDown returning 0 means the request went out. The record download then
        /// continues on backWorkRecordBuf, and the method returns 1. Any other result shows
        /// sMsgContent10, resets the meter connection, and returns 0.
        /// </summary>
        public int StartLoad()
        {
            int ret;

            ret = QueryStartDown();
            if (ret == 0)
            {
                backWorkRecordBuf.RunWorkerAsync();
                return 1;
            }
            else
            {
                FormMsg formmsg = new FormMsg("Notice", sMsgContent10);
                formmsg.ShowDialog();
                ResetConnectedMeter();
            }
            return 0;
        }

        public void CancelLoad()
        {
            QueryStopDown();
        }

        /// <summary>
        /// Puts the state machine back to NEED_DOWN and closes the port if it is open. AnalyzeRec
        /// calls it when the erase acknowledgement arrives.
        /// </summary>
        public void EndErase()
        {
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
        #endregion

        #region common used sub

        /// <summary>
        /// Doubles each single quote so that a value can be placed inside a quoted SQL literal. For
        /// example, a'b becomes a''b, and null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps an hour of the day to one of the seven reading groups, using the Clock* boundaries
        /// in the order Prebr, Postbr, Prelu, Postlu, Predi, Postdi, Bedti.
        /// </summary>
        private string GetTrack(int nHour)
        {
            // The bedtime group wraps past midnight. It covers hours from ClockBedti up to 23 and
            // from 0 up to but not including ClockPrebr.
            if (nHour >= ClockBedti || nHour < ClockPrebr)
            {
                return sBedTi;
            }
            if (nHour >= ClockPrebr && nHour < ClockPostbr)
            {
                return sPrebr;
            }
            if (nHour >= ClockPostbr && nHour < ClockPrelu)
            {
                return sPostbr;
            }
            if (nHour >= ClockPrelu && nHour < ClockPostlu)
            {
                return sPrelu;
            }
            if (nHour >= ClockPostlu && nHour < ClockPredi)
            {
                return sPostlu;
            }
            if (nHour >= ClockPredi && nHour < ClockPostdi)
            {
                return sPredi;
            }
            if (nHour >= ClockPostdi && nHour < ClockBedti)
            {
                return sPostdi;
            }
            // Reached only when no range matches the hour, for example when the boundaries are not
            // in rising order.
            return "";
        }

        /// <summary>
        /// Builds a WHERE clause for the current user's used readings between dtFrom and dtTo. It
        /// uses the #...# date literals that this OleDb database expects, formatted with
        /// sDateTimeFormatString.
        /// </summary>
        public string GetFilterString()
        {
            string str;
            DateTime dtTmp;
            str = " uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            str += " and uRealDateTime >= #" + dtFrom.ToString(sDateTimeFormatString) + "#";
            // The upper bound is the day after dtTo, with a strict less-than, so readings at any
            // time on dtTo are included.
            dtTmp = dtTo.AddDays(1);
            str += " and uRealDateTime < #" + dtTmp.ToString(sDateTimeFormatString) + "#";
            str += " and cIsUsed = true";

            return str;
        }

        /// <summary>
        /// Same clause as GetFilterString, but the window is NumOfDays days starting at dtStart.
        /// With 14 days the bound is dtStart + 14, exclusive.
        /// </summary>
        public string GetIntervalFilterString()
        {
            string str;
            DateTime dt;

            str = " uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            str += " and uRealDateTime >= #" + dtStart.ToString(sDateTimeFormatString) + "#";
            dt = dtStart.AddDays(NumOfDays);
            str += " and uRealDateTime < #" + dt.ToString(sDateTimeFormatString) + "#";
            str += " and cIsUsed = true";

            return str;
        }
        #endregion

        #region general generate data

        /// <summary>
        /// Decides whether the current view's table must be rebuilt. It returns true when the
        /// view's viewDirty entry is 1, or when the table holds no rows for the current user.
        /// </summary>
        public bool IsNeedUpdateView()
        {
            bool bRet = false;

            // viewDirty is indexed by view mode minus 2. The Generate methods below clear indexes
            // 3 to 6, which match Hourly, TestFreq, Distribution and AvgSum.
            if (viewDirty[(int)currentViewMode - 2] == 1)
            {
                bRet = true;
            }
            else
            {
                string sql;

                sql = "";
                switch (currentViewMode)
                {
                    case ViewMode.vmPie:
                        sql = "dtPie";
                        break;
                    case ViewMode.vmAverage:
                        sql = "dtAverage";
                        break;
                    case ViewMode.vmLine:
                        // The line view has no generated table here, so it always counts as
                        // needing an update.
                        return true;
                    case ViewMode.vmHourly:
                        sql = "dtHourly";
                        break;
                    case ViewMode.vmTestFreq:
                        sql = "dtTestFreq";
                        break;
                    case ViewMode.vmDistribution:
                        sql = "dtDistribution";
                        break;
                    case ViewMode.vmAvgSum:
                        sql = "dtSumAverage";
                        break;
                }
                dataQuery dq = new dataQuery();
                // Counts the user's rows in the chosen table. If the result is empty or cannot be
                // parsed, nRet stays 0 and the view is rebuilt.
                sql = "select count(uUserid) from " + sql + " where uUserid = '" + EscapeSql(m_CurrentUserID) + "'";
                int nRet;
                int.TryParse(dq.getOneRecord("s1", sql), out nRet);
                if (nRet <= 0)
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Rebuilds only the table behind the active view, and only when IsNeedUpdateView asks for
        /// it. It returns false when nothing was done. The busy UI is shown while the table is
        /// rebuilt.
        /// </summary>
        private bool GenerateCurrentViewData()
        {
            if (IsNeedUpdateView() == false)
                return false;

            StartBusyInterface();
            // The line view has no case, so it only toggles the busy interface.
            switch (currentViewMode)
            {
                case ViewMode.vmPie:
                    GeneratePie();
                    break;
                case ViewMode.vmAverage:
                    GenerateAvg();
                    break;
                case ViewMode.vmHourly:
                    GenerateHourly();
                    break;
                case ViewMode.vmTestFreq:
                    GenerateTestFreq();
                    break;
                case ViewMode.vmDistribution:
                    GenerateDistribution();
                    break;
                case ViewMode.vmAvgSum:
                    GenerateSummary();
                    break;
            }
            EndBusyInterface();
            return true;
        }

        /// <summary>
        /// Regenerates every analysis table at once, whether or not each view is marked dirty.
        /// </summary>
        private void GenerateAnalyzeData()
        {
            GeneratePie();
            GenerateAvg();
            GenerateDaily();
            GenerateHourly();
            GenerateTestFreq();
            GenerateDistribution();
            GenerateSummary();
        }

        /// <summary>
        /// Rebuilds three summary tables for the current user: per-group averages through
        /// GenAvgItem into dtSumAverage, five statistic rows into dtSumStatistics, and one row per
        /// day of per-group daily averages into dtSumRaw. All use the NumOfDays window that starts
        /// at dtStart.
        /// </summary>
        private void GenerateSummary()
        {
            dataQuery dq = new dataQuery();
            string sql;

            sql = "delete * from dtSumAverage where uUserid='" + EscapeSql(m_CurrentUserID) + "'";

            string sField;
            string sStep;
            int nType = 1;
            dq.updateSQL(sql);

            if (Unit.ToUpper() == "MMOL/L")
            {
                sField = "cMmolValue";
                sStep = "2";
            }
            else
            {
                sField = "cValue";
                sStep = "30";
            }

            // Each call covers one group and its color. The string passed as the last argument
            // differs between mmol/L and mg/dL.
            GenAvgItem(dq, nType, sField, sPrebr, ColorsOf7Items[0], sStep);
            GenAvgItem(dq, nType, sField, sPostbr, ColorsOf7Items[1], sStep);
            GenAvgItem(dq, nType, sField, sPrelu, ColorsOf7Items[2], sStep);
            GenAvgItem(dq, nType, sField, sPostlu, ColorsOf7Items[3], sStep);
            GenAvgItem(dq, nType, sField, sPredi, ColorsOf7Items[4], sStep);
            GenAvgItem(dq, nType, sField, sPostdi, ColorsOf7Items[5], sStep);
            GenAvgItem(dq, nType, sField, sBedTi, ColorsOf7Items[6], sStep);

            // The group order must match the column order TypePrebr..TypeBedti in the inserts
            // below.
            string[] sTrack = { sPrebr, sPostbr, sPrelu, sPostlu, sPredi, sPostdi, sBedTi };

            //summary
            sql = "delete * from dtSumStatistics where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            dq.updateSQL(sql);

            if (Unit.ToUpper() == "MMOL/L")
            {
                sField = "cMmolValue";
                sStep = "0.00";
            }
            else
            {
                sField = "cValue";
                sStep = "0.0";
            }
            double[] ReadingNum = new double[7];
            double[] nMax = new double[7];
            double[] nMin = new double[7];
            double[] Avg = new double[7];
            double[] Std = new double[7];
            DataSet ds;
            // One aggregate query per group. When a group has no readings, the aggregates come
            // back empty, TryParse fails, and the array entry stays 0.
            for (int i = 0; i < 7; ++i)
            {
                sql = "select count(*),Max(" + sField + "),Min(" + sField + "),avg(" + sField + "),stdev(" + sField + ")  from dtRawData where " + GetIntervalFilterString() + " and cTrack ='" + sTrack[i] + "'";
                ds = dq.getDataSet("s1", sql);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
                {
                    double.TryParse(ds.Tables[0].Rows[0][0].ToString(), out ReadingNum[i]);
                    double.TryParse(ds.Tables[0].Rows[0][1].ToString(), out nMax[i]);
                    double.TryParse(ds.Tables[0].Rows[0][2].ToString(), out nMin[i]);
                    double.TryParse(ds.Tables[0].Rows[0][3].ToString(), out Avg[i]);
                    double.TryParse(ds.Tables[0].Rows[0][4].ToString(), out Std[i]);
                }
            }

            // Each insert writes one statistic across all seven groups as columns. Counts use the
            // "0" format, and the other statistics use the unit's decimal format.
            sql = "insert into dtSumStatistics (uUserid, TypeStat, TypePrebr, TypePostbr, TypePrelu, TypePostlu, TypePredi, TypePostdi,TypeBedti, TypeDays)";
            sql += "values('" + EscapeSql(m_CurrentUserID) + "', 'Readings', " + ReadingNum[0].ToString("0") + "," + ReadingNum[1].ToString("0") + "," + ReadingNum[2].ToString("0") + "," + ReadingNum[3].ToString("0") + "," + ReadingNum[4].ToString("0") + "," + ReadingNum[5].ToString("0") + "," + ReadingNum[6].ToString("0") + ",'" + NumOfDays.ToString() + "Days Average Summary')";
            dq.InsertRecord(sql);

            sql = "insert into dtSumStatistics (uUserid,TypeStat, TypePrebr, TypePostbr, TypePrelu, TypePostlu, TypePredi, TypePostdi,TypeBedti, TypeDays)";
            // InvariantCulture keeps a dot as the decimal separator, so the numbers stay valid
            // inside the SQL text.
            sql += "values('" + EscapeSql(m_CurrentUserID) + "','Maximum', " + nMax[0].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMax[1].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMax[2].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMax[3].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMax[4].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMax[5].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMax[6].ToString(sStep, CultureInfo.InvariantCulture) + ",'" + NumOfDays.ToString() + "Days Average Summary')";
            dq.InsertRecord(sql);

            sql = "insert into dtSumStatistics (uUserid, TypeStat, TypePrebr, TypePostbr, TypePrelu, TypePostlu, TypePredi, TypePostdi,TypeBedti, TypeDays)";
            sql += "values('" + EscapeSql(m_CurrentUserID) + "','Minimum', " + nMin[0].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMin[1].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMin[2].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMin[3].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMin[4].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMin[5].ToString(sStep, CultureInfo.InvariantCulture) + "," + nMin[6].ToString(sStep, CultureInfo.InvariantCulture) + ",'" + NumOfDays.ToString() + "Days Average Summary')";
            dq.InsertRecord(sql);

            sql = "insert into dtSumStatistics (uUserid,TypeStat, TypePrebr, TypePostbr, TypePrelu, TypePostlu, TypePredi, TypePostdi,TypeBedti, TypeDays)";
            sql += "values('" + EscapeSql(m_CurrentUserID) + "','Average', " + Avg[0].ToString(sStep, CultureInfo.InvariantCulture) + "," + Avg[1].ToString(sStep, CultureInfo.InvariantCulture) + "," + Avg[2].ToString(sStep, CultureInfo.InvariantCulture) + "," + Avg[3].ToString(sStep, CultureInfo.InvariantCulture) + "," + Avg[4].ToString(sStep, CultureInfo.InvariantCulture) + "," + Avg[5].ToString(sStep, CultureInfo.InvariantCulture) + "," + Avg[6].ToString(sStep, CultureInfo.InvariantCulture) + ",'" + NumOfDays.ToString() + "Days Average Summary')";
            dq.InsertRecord(sql);

            sql = "insert into dtSumStatistics (uUserid,TypeStat, TypePrebr, TypePostbr, TypePrelu, TypePostlu, TypePredi, TypePostdi,TypeBedti, TypeDays)";
            sql += "values('" + EscapeSql(m_CurrentUserID) + "','Standard Dev', " + Std[0].ToString(sStep, CultureInfo.InvariantCulture) + "," + Std[1].ToString(sStep, CultureInfo.InvariantCulture) + "," + Std[2].ToString(sStep, CultureInfo.InvariantCulture) + "," + Std[3].ToString(sStep, CultureInfo.InvariantCulture) + "," + Std[4].ToString(sStep, CultureInfo.InvariantCulture) + "," + Std[5].ToString(sStep, CultureInfo.InvariantCulture) + "," + Std[6].ToString(sStep, CultureInfo.InvariantCulture) + ",'" + NumOfDays.ToString() + "Days Average Summary')";
            dq.InsertRecord(sql);

            sql = "delete * from dtSumRaw where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            dq.updateSQL(sql);


            if (Unit.ToUpper() == "MMOL/L")
            {
                sField = "cMmolValue";
                sStep = "0.00";
            }
            else
            {
                sField = "cValue";
                sStep = "0.0";
            }
            // One table per group, keyed by each day in the window and starting at 0.0. Days with
            // no readings therefore come out as 0 in dtSumRaw.
            Hashtable[] hts = new Hashtable[7];
            for (int i = 0; i < 7; i++)
            {
                hts[i] = new Hashtable();
                for (int j = 0; j < NumOfDays; j++)
                {
                    hts[i].Add(dtStart.AddDays(j), 0.0);
                }
            }

            for (int i = 0; i < 7; ++i)
            {
                sql = "select uRealDate as uRealDateTime, (avg(" + sField + "))as AvgValue from dtRawData where uUserid ='" + EscapeSql(m_CurrentUserID) + "' and";
                sql += " (uRealDateTime >=#" + dtStart.ToString(sDateTimeFormatString) + "# and uRealDateTime <#";
                // The query runs one day past the window. Only dates that are keys in the table
                // are kept, so the extra day is dropped.
                sql += dtStart.AddDays(NumOfDays + 1).ToString(sDateTimeFormatString) + "#)";
                sql += " and cIsUsed =true and cTrack ='" + sTrack[i] + "' group by uRealDate";
                ds = dq.getDataSet("s1", sql);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        DateTime dtTmp;
                        double dbTmp;
                        DateTime.TryParse(ds.Tables[0].Rows[j]["uRealDateTime"].ToString(), out dtTmp);
                        // Keys are midnight dates; the query gives one average a day.
                        dtTmp = dtTmp.Date;
                        // A date from the query is stored only if it matches a key built from
                        // dtStart.AddDays.
                        if (hts[i].Contains(dtTmp))
                        {
                            dbTmp = 0.0;
                            double.TryParse(ds.Tables[0].Rows[j]["AvgValue"].ToString(), out dbTmp);
                            hts[i][dtTmp] = dbTmp;
                        }

                    }
                }
            }

            OleDbConnection con = null;
            try
            {
                // The daily rows go through one open connection and a reused command instead of
                // dataQuery, one insert per day.
                con = new OleDbConnection(dataQuery.source);
                OleDbCommand cmd = new OleDbCommand("", con);
                con.Open();

                for (int i = 0; i < NumOfDays; i++)
                {
                    cmd.CommandText = "insert into dtSumRaw (uUserid, uRealDateTime,TypeDate, TypePrebr, TypePostbr, TypePrelu, TypePostlu, TypePredi, TypePostdi,TypeBedti)";
                    // Each row stores the date both as a date literal and as a short date string,
                    // followed by the seven group averages in the sTrack order.
                    cmd.CommandText += "values('" + EscapeSql(m_CurrentUserID) + "',#" + dtStart.AddDays(i).ToString(sDateTimeFormatString) + "#, '" + dtStart.AddDays(i).ToShortDateString() + "'," + ((double)hts[0][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture) + "," + ((double)hts[1][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture);
                    cmd.CommandText += "," + ((double)hts[2][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture) + "," + ((double)hts[3][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture) + "," + ((double)hts[4][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture) + "," + ((double)hts[5][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture) + "," + ((double)hts[6][dtStart.AddDays(i)]).ToString(sStep, CultureInfo.InvariantCulture) + ")";
                    cmd.ExecuteNonQuery();
                }
                con.Close();
            }
            catch (OleDbException)
            {
                // The view stays dirty, so that it is built again.
                return;
            }
            finally
            {
                if (con != null)
                {
                    con.Close();
                }
            }

            // Reached only when every daily insert succeeded.
            viewDirty[6] = 0;
        }

        /// <summary>
        /// Writes nothing to the database. It only sets the fields the daily summary chart reads:
        /// target band, axis steps, value field and unit label.
        /// </summary>
        public void GenerateSummaryDaily()
        {
            dataQuery dq = new dataQuery();
            string sql;
            string sField;
            string sStep;
            if (Unit.ToUpper() == "MMOL/L")
            {
                sField = "cMmolValue";
                sStep = "1";
            }
            else
            {
                sField = "cValue";
                sStep = "20";
            }

            sql = "select distinct uRealDate from dtRawData where " + GetIntervalFilterString();
            DataSet ds = dq.getDataSet("s1", sql);
            int recordCount = 0;
            if (ds.Tables.Count > 0)
                recordCount = ds.Tables[0].Rows.Count;
            // The X-axis interval is the number of days with readings divided by 15 using integer
            // division. For example, 45 days give 3, and fewer than 15 days give 0.
            recordCount = (recordCount / 15);

            sSumDailyMin = TarPreMin.ToString("0.00", CultureInfo.InvariantCulture);
            sSumDailyMax = TarPostMax.ToString("0.00", CultureInfo.InvariantCulture);
            sSumDailyXinterval = recordCount.ToString();
            sSumDailyYinterval = sStep;
            sSumDailyValueField = sField;
            sSumDailyUnit = "Glucose(" + Unit + ")";
        }

        /// <summary>
        /// Fills dtDistribution with 12 value bins of the user's readings in the dtFrom to dtTo
        /// range. Bins are 50 wide in mg/dL and 3 wide in mmol/L.
        /// </summary>
        private void GenerateDistribution()
        {
            dataQuery dq = new dataQuery();
            string sql;
            sql = "delete * from dtDistribution where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            dq.updateSQL(sql);

            string strField;
            int nStep;

            if (Unit.ToUpper() == "MMOL/L")
            {
                strField = "cMmolValue";
                nStep = 3;
            }
            else
            {
                strField = "cValue";
                nStep = 50;
            }
            // Covers values above 0 up to 12 steps, that is up to 600 mg/dL or 36 mmol/L. Readings
            // above that fall in no bin.
            for (int i = 0; i < 12; i++)
            {
                GenDisItem(dq, strField, i, nStep);
            }
            viewDirty[5] = 0;
        }

        /// <summary>
        /// Counts the readings in bin index, where a value is counted when it is greater than
        /// index*step and at most (index+1)*step. It inserts that count with a range label and a
        /// color.
        /// </summary>
        private void GenDisItem(dataQuery dq1, string sField, int index, int step)
        {
            string sql;
            string sCount;
            int p1, p2;
            int low, high;

            if (sField.ToUpper() == "CVALUE")
            {
                // For mg/dL the first label starts at 0 and later labels start one above the lower
                // bound: with step 50, index 0 is "0-50" and index 1 is "51-100". For mmol/L every
                // label is shifted by one, so index 0 is "1-3".
                if (index == 0)
                {
                    low = index * step;
                    high = (index + 1) * step;
                    p1 = index * step;
                    p2 = (index + 1) * step;
                }
                else
                {
                    low = index * step;
                    high = (index + 1) * step;
                    p1 = index * step + 1;
                    p2 = (index + 1) * step;
                }
                sql = "select count(*) from dtRawData where " + GetFilterString() + " and (" + sField + " > " + low + " and " + sField + " <= " + high + ")";
            }
            else
            {
                low = index * step;
                high = (index + 1) * step;
                p1 = index * step + 1;
                p2 = (index + 1) * step;

                sql = "select count(*) from dtRawData where " + GetFilterString() + " and (" + sField + " > " + low + " and " + sField + " <= " + high + ")";
            }

            // An empty result from the query is stored as a count of 0.
            sCount = dq1.getOneRecord("s1", sql);
            if (sCount == "")
                sCount = "0";

            sql = "insert into dtDistribution (uUserid, TypeIndex, TypeName, TypeValue, TypeColor,TypeUnit)values('" + EscapeSql(m_CurrentUserID) + "',";
            // Colors repeat every seven bins, so bins 0 and 7 share a color.
            sql += index.ToString() + ",'" + p1.ToString() + "-" + p2.ToString() + "', " + sCount + ", '" + ColorsOf7Items[index % 7] + "','Glucose(" + EscapeSql(Unit) + ")')";
            dq1.InsertRecord(sql);
        }

        /// <summary>
        /// Counts the readings in each of the seven groups into dtTestFreq. It then stores one
        /// shared axis interval, which is the largest group count divided by 10.
        /// </summary>
        private void GenerateTestFreq()
        {
            dataQuery dq = new dataQuery();
            string sql;

            sql = "delete * from dtTestFreq where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            dq.updateSQL(sql);

            GenTestFreq(dq, sPrebr, ColorsOf7Items[0]);
            GenTestFreq(dq, sPostbr, ColorsOf7Items[1]);
            GenTestFreq(dq, sPrelu, ColorsOf7Items[2]);
            GenTestFreq(dq, sPostlu, ColorsOf7Items[3]);
            GenTestFreq(dq, sPredi, ColorsOf7Items[4]);
            GenTestFreq(dq, sPostdi, ColorsOf7Items[5]);
            GenTestFreq(dq, sBedTi, ColorsOf7Items[6]);

            sql = "select Max(TypeValue) from dtTestFreq where uUserid='" + EscapeSql(m_CurrentUserID) + "'";

            string sCount = dq.getOneRecord("s1", sql);                
            int nMaxCount;
            int.TryParse(sCount, out nMaxCount);           
            // Integer division: a largest count of 37 gives an interval of 3, and counts under 10
            // give 0.
            int nInterval = nMaxCount / 10;

            sql = "update dtTestFreq set TypeInterval =" + nInterval.ToString() + " where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            dq.updateSQL(sql);

            viewDirty[4] = 0;
        }

        /// <summary>
        /// Inserts one dtTestFreq row with the number of the user's filtered readings whose cTrack
        /// equals sX. An empty count is stored as 0.
        /// </summary>
        private void GenTestFreq(dataQuery dq1, string sX, string sColor)
        {
            string sql;
            string sCount;
            sql = "select count(*) from dtRawData where " + GetFilterString() + " and cTrack = '" + sX + "'";
            sCount = dq1.getOneRecord("s1", sql);
            if (sCount == "")
                sCount = "0";
            sql = "insert into dtTestFreq (uUserid,TypeName, TypeValue,TypeColor) values('" + EscapeSql(m_CurrentUserID) + "','" + sX + "', " + sCount + ",'" + sColor + "')";
            dq1.InsertRecord(sql);
        }

        /// <summary>
        /// Fills dtHourly with 24 rows, one for each hour of the day, each holding the average
        /// reading in that hour over the filtered range and the target band TarPreMin to
        /// TarPostMax.
        /// </summary>
        private void GenerateHourly()
        {
            dataQuery dq = new dataQuery();
            string sql;

            sql = "delete * from dtHourly where uUserid='" + EscapeSql(m_CurrentUserID) + "'";
            string sField;
            dq.updateSQL(sql);

            if (Unit.ToUpper() == "MMOL/L")
            {
                sField = "cMmolValue";
            }
            else
            {
                sField = "cValue";
            }

            for (int i = 0; i <= 23; i++)
            {
                DateTime dtTmp;
                // The date is a fixed placeholder, and only the hour part of TypeTime carries
                // meaning.
                dtTmp = new DateTime(2010, 1, 1, i, 0, 0);

                sql = "select avg(" + sField + ") from dtRawData where " + GetFilterString() + " and datepart('h',uRealDateTime) = " + i.ToString();
                // Hours with no readings return an empty average, which is stored as 0.
                string nAvg = dq.getOneRecord("s1", sql);
                if (nAvg == "")
                    nAvg = "0";
                sql = "insert into dtHourly(uUserid,TypeTime, TypeValue,TypeMin,TypeMax,TypeUnit)values('" + EscapeSql(m_CurrentUserID) + "',#" + dtTmp.ToString(sDateTimeFormatString) + "#," + Convert.ToDouble(nAvg).ToString(CultureInfo.InvariantCulture) + "," + TarPreMin.ToString("0.00", CultureInfo.InvariantCulture) + "," + TarPostMax.ToString("0.00", CultureInfo.InvariantCulture) + ",'Glucose(" + EscapeSql(Unit) + ")')";
                dq.InsertRecord(sql);
            }

            // Clears the hourly view's dirty flag, index 3, so IsNeedUpdateView will not rebuild
            // it again until the flag is set.
            viewDirty[3] = 0;
        }
        #endregion
    }

}
