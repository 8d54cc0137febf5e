/*
 * Builds the chart tables that the report views read (dtAverage, dtPie) and the daily-chart
 * settings, all from the current user's rows in dtRawData. It also keeps per-view dirty flags,
 * loads the active user's profile, and handles grid edits and meter lookups. LoadCurrentUserInfo
 * fills the unit, target ranges, clock hours and m_CurrentUserID, and every generator and update
 * here depends on them, so it must run first. ReCalTrack stamps each reading with a meal-time
 * cTrack that the average and pie generators filter on. viewDirty is packed into one integer in
 * dtUserInfo on save and unpacked on load.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Data.OleDb;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

using Report1.DataClass;

namespace Report1
{
    public partial class Form1 : Form
    {
        #region Generate and save view data

        /// <summary>
        /// Sets the daily line chart's axis settings in form fields rather than writing a table,
        /// then clears the daily view's dirty flag (index 2). The Y grid step and the value column
        /// follow the user's unit, which is compared case-insensitively.
        /// </summary>
        public void GenerateDaily()
        {

            dataQuery dq1 = new dataQuery();

            string sql;

            string strDailyValueField = "";
            string strDailyYinterval = "";

            if (Unit.ToUpper() == "MMOL/L")
            {
                strDailyValueField = "cMmolValue";
                strDailyYinterval = "1";
            }
            else
            {
                strDailyValueField = "cValue";
                strDailyYinterval = "20";
            }

            sql = "select distinct uRealDate from dtRawData where "
                + GetFilterString();

            DataSet ds = dq1.getDataSet("s1", sql);
            int recordCount = 0;

            if (ds.Tables.Count > 0)
                recordCount = ds.Tables[0].Rows.Count;

            // Integer division by 12 gives the X label step: 30 distinct dates give 2, and fewer
            // than 12 dates give 0.
            recordCount = recordCount / 12;

            // The axis runs from the pre-meal minimum to the post-meal maximum. Invariant culture
            // keeps a '.' decimal point whatever the machine's locale.
            sDailyMin = TarPreMin.ToString("0.00", CultureInfo.InvariantCulture);
            sDailyMax = TarPostMax.ToString("0.00", CultureInfo.InvariantCulture);

            sDailyXinterval = recordCount.ToString();
            sDailyYinterval = strDailyYinterval;

            sDailyValueField = strDailyValueField;

            sDailyUnit = "Glucose(" + Unit + ")";

            // Clearing the flag means the daily view is not rebuilt again until something marks it
            // dirty.
            viewDirty[2] = 0;

            return;
        }

        /// <summary>
        /// Rebuilds the current user's dtAverage rows: seven meal-track averages, then seven
        /// weekday averages, each pair sharing a colour by index. It then clears the average view's
        /// dirty flag (index 1).
        /// </summary>
        private void GenerateAvg()
        {

            dataQuery dq1 = new dataQuery();

            string sql;

            // The old rows are deleted first, so that repeated runs do not pile up duplicate rows
            // for this user.
            sql = "delete * from dtAverage where uUserid"
                + "='" + m_CurrentUserID + "'";

            string strValueField = "";
            string strInv = "";
            int nType = 0;

            // Del values from "dtAverage"
            dq1.updateSQL(sql);

            // The interval is the chart grid step written into every row, 1.5 for mmol/L and 30
            // for other units.
            if (Unit.ToUpper() == "MMOL/L")
            {
                strValueField = "cMmolValue";

                strInv = "1.5";
            }
            else
            {
                strValueField = "cValue";

                strInv = "30";
            }

            // nType is always 0 here, so all fourteen rows go to dtAverage and use the report's
            // date filter, not the interval filter.
            GenAvgItem(dq1, nType, strValueField, sPrebr, ColorsOf7Items[0], strInv);
            GenAvgItem(dq1, nType, strValueField, sPostbr, ColorsOf7Items[1], strInv);
            GenAvgItem(dq1, nType, strValueField, sPrelu, ColorsOf7Items[2], strInv);
            GenAvgItem(dq1, nType, strValueField, sPostlu, ColorsOf7Items[3], strInv);
            GenAvgItem(dq1, nType, strValueField, sPredi, ColorsOf7Items[4], strInv);
            GenAvgItem(dq1, nType, strValueField, sPostdi, ColorsOf7Items[5], strInv);
            GenAvgItem(dq1, nType, strValueField, sBedTi, ColorsOf7Items[6], strInv);

            // DayOfWeek.ToString yields English names such as "Sunday", which must match the
            // stored cWD values.
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Sunday.ToString(),
                ColorsOf7Items[0], strInv);
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Monday.ToString(),
                ColorsOf7Items[1], strInv);
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Tuesday.ToString(),
                ColorsOf7Items[2], strInv);
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Wednesday.ToString(),
                ColorsOf7Items[3], strInv);
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Thursday.ToString(),
                ColorsOf7Items[4], strInv);
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Friday.ToString(),
                ColorsOf7Items[5], strInv);
            GenWeekAvgItem(dq1, strValueField, DayOfWeek.Saturday.ToString(),
                ColorsOf7Items[6], strInv);

            // The flag is cleared only after all fourteen inserts have been issued.
            viewDirty[1] = 0;

            return;
        }

        /// <summary>
        /// Averages one meal track and inserts a row of Type "Avg". nType picks the filter and the
        /// target table: 0 gives GetFilterString and dtAverage, and any other value gives
        /// GetIntervalFilterString and dtSumAverage.
        /// </summary>
        private void GenAvgItem(dataQuery dq1, int nType, string sField, string sX,
            string sColor, string sInv)
        {
            string sql;
            string s;
            string sFilterString = "";
            string strTableName = "";

            // Trend and Summary doesn't share data file

            if (nType == 0)
            {
                sFilterString = GetFilterString();
                strTableName = "dtAverage";
            }
            else
            {
                sFilterString = GetIntervalFilterString();
                strTableName = "dtSumAverage";
            }

            // Both the column name and the track are spliced into the SQL text, so sField must be
            // a real dtRawData column.
            sql = "select avg(" + sField
                + ") from dtRawData where " + sFilterString
                + " and cTrack = '" + sX + "'";

            s = dq1.getOneRecord("s1", sql);
            // An average over no rows comes back empty and becomes 0. A text that fails TryParse
            // also leaves fV at 0.
            if (s == "")
                s = "0";

            Double fV = 0;
            Double.TryParse(s, out fV);

            // Rounded to two places in invariant culture: an average of 5.678 becomes "5.68". The
            // '.' keeps the value a valid numeric literal in the INSERT.
            s = fV.ToString("0.00", CultureInfo.InvariantCulture);

            // Every row carries the same min and max (pre-meal minimum, post-meal maximum), the
            // unit label, its colour and the grid interval, so the chart can draw its axis from
            // any single row.
            sql = "insert into " + strTableName + "("
                + "uUserid,"
                + "Type, TypeName, TypeValue, TypeMin, "
                + "TypeMax, TypeUnit, TypeColor, TypeInterval)"
                + "values('"
                + m_CurrentUserID + "','"
                + "Avg" + "','" + sX + "', " + s + ", "
                + TarPreMin.ToString("0.00", CultureInfo.InvariantCulture) + "," + TarPostMax.ToString("0.00", CultureInfo.InvariantCulture)
                + ",'Glucose(" + Unit + ")', '" + sColor + "', " + sInv + ")";

            dq1.InsertRecord(sql);

            return;
        }

        /// <summary>
        /// Same as GenAvgItem, but it groups by weekday column cWD, always uses dtAverage and the
        /// date filter, and writes Type "WeekAvg".
        /// </summary>
        private void GenWeekAvgItem(dataQuery dq1, string sField, string sX,
            string sColor, string sInv)
        {
            string sql;
            string s;

            // sX is the full weekday name. It is compared with cWD as stored.
            sql = "select avg(" + sField
                + ") from dtRawData where " + GetFilterString()
                + " and cWD = '" + sX + "'";

            s = dq1.getOneRecord("s1", sql);
            if (s == "")
                s = "0";

            Double fV = 0;
            Double.TryParse(s, out fV);

            s = fV.ToString("0.00", CultureInfo.InvariantCulture);

            // TypeName is the first three letters upper-cased: "Wednesday" becomes "WED". sX must
            // have at least three characters or Substring throws.
            sql = "insert into dtAverage(uUserid,"
                + "Type, TypeName, TypeValue, TypeMin, "
                + "TypeMax, TypeUnit, TypeColor, TypeInterval)" + "values('"
                + m_CurrentUserID + "','"
                + "WeekAvg" + "','" + sX.Substring(0, 3).ToUpper() + "', " + s + ", "
                + TarPreMin.ToString("0.00", CultureInfo.InvariantCulture) + "," + TarPostMax.ToString("0.00", CultureInfo.InvariantCulture)
                + ",'Glucose(" + Unit + ")', '" + sColor + "', " + sInv + ")";

            dq1.InsertRecord(sql);

            return;
        }

        /// <summary>
        /// Rebuilds the current user's dtPie rows: one set of below/within/above shares per meal
        /// track, then a combined "Total" set. It then clears the pie view's dirty flag (index 0).
        /// </summary>
        private void GeneratePie()
        {

            dataQuery dq1 = new dataQuery();

            string sql;

            sql = "delete * from dtPie where uUserid"
                + "='" + m_CurrentUserID + "'";

            string strField = "";

            // Del values from "dtPie"
            dq1.updateSQL(sql);

            if (Unit.ToUpper() == "MMOL/L")
            {
                strField = "cMmolValue";
            }
            else
            {
                strField = "cValue";
            }

            // Reset total
            BelowTotal = 0;
            WithinTotal = 0;
            AboveTotal = 0;

            // Pre-meal tracks and bedtime are judged against the pre-meal target range. The
            // running totals were zeroed just before, because these calls add to them.
            GenPrePie(dq1, strField, sPrebr);
            GenPrePie(dq1, strField, sPrelu);
            GenPrePie(dq1, strField, sPredi);
            GenPrePie(dq1, strField, sBedTi);

            // Post-meal tracks are judged against the post-meal target range.
            GenPostPie(dq1, strField, sPostbr);
            GenPostPie(dq1, strField, sPostlu);
            GenPostPie(dq1, strField, sPostdi);

            // Must come last: it reads the totals that all seven track calls accumulated.
            GenTotalPie(dq1);

            viewDirty[0] = 0;
            return;
        }

        /// <summary>
        /// For one track, counts readings below, within and above the pre-meal range and inserts
        /// each non-zero share as a percentage of the track's count. It adds the raw counts to
        /// BelowTotal, WithinTotal and AboveTotal for GenTotalPie.
        /// </summary>
        private void GenPrePie(dataQuery dq1, string sField, string sTrack)
        {
            string sql;
            string s;

            int nTotalCnt = 0;
            int nBelowCnt = 0;
            int nWithinCnt = 0;
            int nAboveCnt = 0;
            // fTemp is reused for all three shares. When the track has no readings it stays 0, so
            // no row is inserted.
            double fTemp = 0;

            // The track's total count is the denominator for all three shares.
            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and cTrack = '" + sTrack + "'";
            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nTotalCnt);

            // Strictly below TarPreMin is "Below". The within band includes both ends, so each
            // value falls in exactly one band when min <= max.
            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and " + sField + " < " + TarPreMin.ToString("0.00", CultureInfo.InvariantCulture) 
                + " and cTrack = '" + sTrack + "'";
            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nBelowCnt);
            BelowTotal += nBelowCnt;

            // Guards against division by zero. Example: 3 below out of 12 gives 25.0.
            if (nTotalCnt != 0)
                fTemp = (nBelowCnt * 100.0) / nTotalCnt;

            // Zero shares are skipped, so a pie never gets an empty slice.
            if (fTemp > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','" + sTrack + "', 'Below', " + fTemp.ToString("0.0", CultureInfo.InvariantCulture) + ", 'Blue')";

                dq1.InsertRecord(sql);
            }


            // Inclusive band [TarPreMin, TarPreMax].
            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and " + sField + " >= " + TarPreMin.ToString("0.00", CultureInfo.InvariantCulture) 
                + " and " + sField + " <= " + TarPreMax.ToString("0.00", CultureInfo.InvariantCulture)
                + " and cTrack = '" + sTrack + "'";

            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nWithinCnt);
            WithinTotal += nWithinCnt;

            if (nTotalCnt != 0)
                fTemp = (nWithinCnt * 100.0) / nTotalCnt;

            if (fTemp > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','" + sTrack + "', 'Within', " + fTemp.ToString("0.0", CultureInfo.InvariantCulture) + ", 'LawnGreen')";

                dq1.InsertRecord(sql);
            }


            // Strictly above TarPreMax is "Above".
            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and " + sField + " > " + TarPreMax.ToString("0.00", CultureInfo.InvariantCulture) 
                + " and cTrack = '" + sTrack + "'";

            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nAboveCnt);
            AboveTotal += nAboveCnt;

            if (nTotalCnt != 0)
                fTemp = (nAboveCnt * 100.0) / nTotalCnt;

            if (fTemp > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','" + sTrack + "', 'Above', " + fTemp.ToString("0.0", CultureInfo.InvariantCulture) + ", 'Red')";

                dq1.InsertRecord(sql);
            }

        }

        /// <summary>
        /// Mirror of GenPrePie that uses the post-meal range TarPostMin to TarPostMax for the three
        /// bands. It adds to the same shared totals.
        /// </summary>
        private void GenPostPie(dataQuery dq1, string sField, string sTrack)
        {
            string sql;
            string s;

            int nTotalCnt = 0;
            int nBelowCnt = 0;
            int nWithinCnt = 0;
            int nAboveCnt = 0;
            double fTemp = 0;

            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and cTrack = '" + sTrack + "'";
            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nTotalCnt);



            // Below is strictly under TarPostMin, within is [TarPostMin, TarPostMax] inclusive,
            // and above is strictly over TarPostMax.
            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and " + sField + " < " + TarPostMin.ToString("0.00", CultureInfo.InvariantCulture) 
                + " and cTrack = '" + sTrack + "'";
            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nBelowCnt);
            BelowTotal += nBelowCnt;

            if (nTotalCnt != 0)
                fTemp = (nBelowCnt * 100.0) / nTotalCnt;

            if (fTemp > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','" + sTrack + "', 'Below', " + fTemp.ToString("0.0", CultureInfo.InvariantCulture) + ", 'Blue')";

                dq1.InsertRecord(sql);
            }


            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and " + sField + " >= " + TarPostMin.ToString("0.00", CultureInfo.InvariantCulture) 
                + " and " + sField + " <= " + TarPostMax.ToString("0.00", CultureInfo.InvariantCulture)
                + " and cTrack = '" + sTrack + "'";

            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nWithinCnt);
            WithinTotal += nWithinCnt;

            if (nTotalCnt != 0)
                fTemp = (nWithinCnt * 100.0) / nTotalCnt;

            if (fTemp > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','" + sTrack + "', 'Within', " + fTemp.ToString("0.0", CultureInfo.InvariantCulture) + ", 'LawnGreen')";

                dq1.InsertRecord(sql);
            }


            sql = "select count(*) from dtRawData where " + GetFilterString()
                + " and " + sField + " > " + TarPostMax.ToString("0.00", CultureInfo.InvariantCulture) 
                + " and cTrack = '" + sTrack + "'";

            s = dq1.getOneRecord("s1", sql);

            int.TryParse(s, out nAboveCnt);
            AboveTotal += nAboveCnt;

            if (nTotalCnt != 0)
                fTemp = (nAboveCnt * 100.0) / nTotalCnt;

            if (fTemp > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','" + sTrack + "', 'Above', " + fTemp.ToString("0.0", CultureInfo.InvariantCulture) + ", 'Red')";

                dq1.InsertRecord(sql);
            }

        }

        /// <summary>
        /// Turns the totals gathered across all seven tracks into "Total" pie shares.
        /// </summary>
        private void GenTotalPie(dataQuery dq1)
        {
            string sql = "";
            double fShare = 0;

            // The denominator is the sum of the three bands. Readings in any other cTrack are not
            // counted.
            int TotalCnt = AboveTotal + WithinTotal + BelowTotal;

            // No counted readings means no Total rows at all.
            if (TotalCnt == 0)
                return;

            // Example: below 2, within 6, above 2 gives 20.0, 60.0 and 20.0.
            fShare = (BelowTotal * 100.0) / TotalCnt;
            if (fShare > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','Total', 'Below', " + fShare.ToString("0.0", CultureInfo.InvariantCulture) + ", 'Blue')";

                dq1.InsertRecord(sql);
            }


            fShare = (WithinTotal * 100.0) / TotalCnt;
            if (fShare > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','Total', 'Within', " + fShare.ToString("0.0", CultureInfo.InvariantCulture) + ", 'LawnGreen')";

                dq1.InsertRecord(sql);
            }


            fShare = (AboveTotal * 100.0) / TotalCnt;
            if (fShare > 0)
            {
                sql = "insert into dtPie (uUserid,Type, TypeName, TypeValue, TypeColor)"
                    + "values('" + m_CurrentUserID
                    + "','Total', 'Above', " + fShare.ToString("0.0", CultureInfo.InvariantCulture) + ", 'Red')";

                dq1.InsertRecord(sql);
            }

        }


        #endregion


        /// <summary>
        /// The dirty flags are saved before anything else. QueryPowerOff runs only when a meter is
        /// ready, and ResetConnectedMeter clears that readiness.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveDirtyValue();
            if (m_bReadyForLoad == true)
                QueryPowerOff();
        }


        #region Dirty value operation

        /// <summary>
        /// Unpacks the DirtyValue integer into viewDirty, one bit per view. A missing or unparsable
        /// value gives 0, so every view counts as clean.
        /// </summary>
        public void LoadDirtyValue()
        {
            dataQuery dq1 = new dataQuery();
            string sql;
            string s;

            sql = "select DirtyValue from dtUserInfo"
                + " where UserID"
                + " ='" + m_CurrentUserID + "'";

            s = dq1.getOneRecord("s1", sql);

            int nDirtyValue = 0;
            int.TryParse(s, out nDirtyValue);

            for (int i = 0; i < viewDirty.Length; i++)
            {
                // Bit i is masked and shifted down to 0 or 1: DirtyValue 5 (binary 101) gives
                // viewDirty[0]=1, [1]=0, [2]=1.
                viewDirty[i] = (nDirtyValue & (int)Math.Pow(2, i)) >> i;
            }
        }

        /// <summary>
        /// Packs viewDirty back into one integer, the inverse of LoadDirtyValue, and stores it for
        /// the current user.
        /// </summary>
        public void SaveDirtyValue()
        {
            int nDirtyValue = 0;

            for (int i = 0; i < viewDirty.Length; i++)
            {
                // Each flag must be 0 or 1. Any other value would spill into the neighbouring
                // bits.
                nDirtyValue += viewDirty[i] * (int)Math.Pow(2, i);
            }

            dataQuery dq1 = new dataQuery();
            string sql;

            sql = "update dtUserInfo"
                + " set DirtyValue = "
                + nDirtyValue.ToString() + " where UserID"
                + " ='" + m_CurrentUserID + "'";

            dq1.updateSQL(sql);

            return;
        }

        /// <summary>
        /// Stores the port number for this user. LoadCurrentUserInfo reads it back into
        /// m_SuccessComPreTry.
        /// </summary>
        public void SavePortNumber()
        {
            dataQuery dq1 = new dataQuery();

            string sql;

            sql = "update dtUserInfo"
                + " set PortNumber = " + m_SuccessComPreTry.ToString() + " where UserID"
                + " ='" + m_CurrentUserID + "'";

            dq1.updateSQL(sql);

            return;
        }
        #endregion

        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            // The logo's left margin is the form width minus 511 pixels, so it keeps its distance
            // from the right edge: a width of 900 gives 389. Its other margins are kept as they
            // are.
            Padding padd = new Padding((Size.Width - 481 - 12 - 18),
                DeviceLogo.Margin.Top, DeviceLogo.Margin.Right, DeviceLogo.Margin.Bottom);
            DeviceLogo.Margin = padd;

        }

        /// <summary>
        /// Writes an edited cOther note back to dtRawData, matching the row by its uID cell. Unlike
        /// the cIsUsed handler, it marks no view dirty.
        /// </summary>
        private void dg1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            dataQuery dq1 = new dataQuery();
            string sql;

            // Reacts only when both the event and the current cell are in the cOther column of a
            // data row (index >= 0).
            if (e.ColumnIndex == this.dg1.Columns["cOther"].Index)
            {
                if ((this.dg1.CurrentCell != null) &&
                    (this.dg1.CurrentCell.RowIndex >= 0) &&
                    (this.dg1.CurrentCell.ColumnIndex ==
                    this.dg1.Columns["cOther"].Index))
                {
                    // Single quotes are doubled so the note stays inside the SQL string literal.
                    // Convert.ToString turns a null value into an empty note.
                    sql = "update dtRawData set " 
                        + "cOther='" + Convert.ToString(this.dg1.CurrentCell.Value).Replace("'", "''")
                        + "' where uID ='" + this.dg1.Rows[this.dg1.CurrentCell.RowIndex].Cells["uID"].Value.ToString() + "'";

                    dq1.updateSQL(sql);
                }
            }
        }

        /// <summary>
        /// Toggles whether a reading is used and stores the result. Every view is then marked
        /// dirty, because all the charts depend on which readings count.
        /// </summary>
        private void dg1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            dataQuery dq1 = new dataQuery();

            string sql;

            if (e.ColumnIndex == this.dg1.Columns["cIsUsed"].Index)
            {
                if ((this.dg1.CurrentCell != null) &&
                    (this.dg1.CurrentCell.RowIndex >= 0) &&
                    (this.dg1.CurrentCell.ColumnIndex ==
                    this.dg1.Columns["cIsUsed"].Index))
                {
                    // The stored value is the negation of what the cell holds when the click
                    // arrives. The cast throws if the cell holds no bool.
                    bool bCurrent = (bool)this.dg1.CurrentCell.Value;

                    bCurrent = !bCurrent;

                    // bool.ToString gives "True" or "False", which is spliced directly into the
                    // SQL as the value.
                    sql = "update dtRawData set cIsUsed" 
                        + "=" + bCurrent.ToString() + " where uID ='"
                        + this.dg1.Rows[this.dg1.CurrentCell.RowIndex].Cells["uID"].Value.ToString() + "'";

                    dq1.updateSQL(sql);

                    // Every dirty flag is set, so each view is rebuilt the next time it is shown.
                    DirtyAllView();

                }
            }
        }


        /// <summary>
        /// Loads the single active user's settings into form fields and labels and returns true.
        /// With zero or several active users it clears the user and labels, shows the default logo
        /// and returns false. If the query yields no table, it shows an error dialog and returns
        /// false.
        /// </summary>
        public bool LoadCurrentUserInfo()
        {
            dataQuery dq1 = new dataQuery();

            string sql;

            sql = "select * from dtUserInfo"
                + " where Active ='Yes'";
            dsUserInfo = dq1.getDataSet("s1", sql);

            if (dsUserInfo.Tables.Count > 0)
            {
                // Exactly one active row is required. Both none and duplicates count as "no
                // current user".
                if (dsUserInfo.Tables[0].Rows.Count != 1)
                {
                    m_CurrentUserID = "";

                    this.Text = sWindowTitle + "    No Current User";

                    lbUserName.Text = sNoUserDefaultText;
                    lbDateInterval.Text = sNoUserDefaultText;
                    lbStartDate.Text = sNoUserDefaultText;
                    lbNumberOfDays.Text = sNoUserDefaultText;
                    lbHypo.Text = sNoUserDefaultText;
                    lbPreMeal.Text = sNoUserDefaultText;
                    lbPostMeal.Text = sNoUserDefaultText;
                    picUser.Image = m_Oem_ImageLogo;
                    return false;
                }

                // From here on, every query in this file is scoped by this ID.
                m_CurrentUserID = dsUserInfo.Tables[0].Rows[0]["UserID"].ToString();

                // A date that fails TryParse becomes DateTime.MinValue, and that value is shown in
                // the labels.
                DateTime.TryParse(dsUserInfo.Tables[0].Rows[0]["DateIntervalFrom"].ToString(), out dtFrom);
                DateTime.TryParse(dsUserInfo.Tables[0].Rows[0]["DateIntervalTo"].ToString(), out dtTo);
                DateTime.TryParse(dsUserInfo.Tables[0].Rows[0]["StartDate"].ToString(), out dtStart);

                // Numbers that fail to parse become 0. The seven clock hours set the track
                // boundaries used by ReCalTrack.
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["NumberOfDays"].ToString(), out NumOfDays);

                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockPrebr"].ToString(), out ClockPrebr);
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockPrelu"].ToString(), out ClockPrelu);
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockPredi"].ToString(), out ClockPredi);
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockPostbr"].ToString(), out ClockPostbr);
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockPostlu"].ToString(), out ClockPostlu);
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockPostdi"].ToString(), out ClockPostdi);
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["ClockBedti"].ToString(), out ClockBedti);

                Unit = dsUserInfo.Tables[0].Rows[0]["Unit"].ToString();

                // These targets feed every band and axis in the generators. An unparsable value
                // becomes 0.
                Double.TryParse(dsUserInfo.Tables[0].Rows[0]["TargetUnder"].ToString(), out TarUnder);
                Double.TryParse(dsUserInfo.Tables[0].Rows[0]["TargetPremealMin"].ToString(), out TarPreMin);
                Double.TryParse(dsUserInfo.Tables[0].Rows[0]["TargetPremealMax"].ToString(), out TarPreMax);
                Double.TryParse(dsUserInfo.Tables[0].Rows[0]["TargetPostmealMin"].ToString(), out TarPostMin);
                Double.TryParse(dsUserInfo.Tables[0].Rows[0]["TargetPostmealMax"].ToString(), out TarPostMax);
                // PC try com port
                int.TryParse(dsUserInfo.Tables[0].Rows[0]["PortNumber"].ToString(), out m_SuccessComPreTry);

                this.Text = sWindowTitle + "    " + dsUserInfo.Tables[0].Rows[0]["UserName"].ToString();

                lbUserName.Text = dsUserInfo.Tables[0].Rows[0]["UserName"].ToString();
                lbID.Text = dsUserInfo.Tables[0].Rows[0]["UserID"].ToString();
                // The labels format with the current culture, unlike the invariant formats used in
                // SQL.
                lbDateInterval.Text = dtFrom.ToShortDateString() + "     --------     " + dtTo.ToShortDateString();
                lbStartDate.Text = "Starting Date   :      " + dtStart.ToShortDateString();
                lbNumberOfDays.Text = "Number of Days:      " + NumOfDays.ToString();
                lbHypo.Text = "Under        " + TarUnder.ToString("0.0") + "     " + Unit;
                lbPreMeal.Text = TarPreMin.ToString("0.0") + "    --------    " + TarPreMax.ToString("0.0") + "   " + Unit;
                lbPostMeal.Text = TarPostMin.ToString("0.0") + "    --------    " + TarPostMax.ToString("0.0") + "   " + Unit;

                // A NULL photo shows the default logo. An empty byte array leaves the current
                // picture as it is.
                if (dsUserInfo.Tables[0].Rows[0]["Photo"] is DBNull)
                {
                    picUser.Image = m_Oem_ImageLogo;
                }
                else
                {
                    byte[] bytArray = (byte[])dsUserInfo.Tables[0].Rows[0]["Photo"];
                    if (bytArray.Length != 0)
                    {
                        // The stream is rewound after the write so that the Bitmap decodes from
                        // the first byte.
                        MemoryStream ms = new MemoryStream(bytArray, true);
                        ms.Write(bytArray, 0, bytArray.Length);
                        ms.Position = 0;

                        // The shown photo is a copy, since a Bitmap needs its stream for as long
                        // as it lives; the photo it replaces is released.
                        Image old = picUser.Image;
                        using (Bitmap photo = new Bitmap(ms))
                            picUser.Image = new Bitmap(photo);
                        if (old != m_Oem_ImageLogo && old != null)
                            old.Dispose();

                        ms.Close();
                    }
                }

                return true;
            }
            else
            {
                // Reached only when the query returned no table at all.
                FormMsg formMsg = new FormMsg("Error", sMsgContent2, MessageBtn.MsgBtn_Ok,
                    MessageIcon.MsgIcon_Error);
                formMsg.ShowDialog();

                return false;
            }
        }

        /// <summary>
        /// Sets cTrack on each of the current user's readings from the hour of uRealDateTime and
        /// the seven clock settings. Each range is [start, next start). Bedtime takes hours before
        /// ClockPrebr or from ClockBedti on. Example: with ClockPrebr 6 and ClockPostbr 8, hours 6
        /// and 7 become PreBr. If the clocks are not ascending the ranges overlap, and the later
        /// update in this sequence wins.
        /// </summary>
        private void ReCalTrack()
        {
            dataQuery dq1 = new dataQuery();

            string sql;
            // Bedtime
            sql = "update dtRawData set cTrack = 'BedTi' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) < " + ClockPrebr.ToString() + ") or "
                + " (datepart('h',uRealDateTime) >= " + ClockBedti.ToString() + "))";

            dq1.updateSQL(sql);

            // PreBr
            sql = "update dtRawData set cTrack = 'PreBr' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) >= " + ClockPrebr.ToString() + ") and "
                + "(datepart('h',uRealDateTime) < " + ClockPostbr.ToString() + "))";

            dq1.updateSQL(sql);

            // PostBr
            sql = "update dtRawData set cTrack = 'PostBr' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) >= " + ClockPostbr.ToString() + ") and "
                + "(datepart('h',uRealDateTime) < " + ClockPrelu.ToString() + "))";

            dq1.updateSQL(sql);

            // PreLu
            sql = "update dtRawData set cTrack = 'PreLu' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) >= " + ClockPrelu.ToString() + ") and "
                + "(datepart('h',uRealDateTime) < " + ClockPostlu.ToString() + "))";

            dq1.updateSQL(sql);

            //PostLu
            sql = "update dtRawData set cTrack = 'PostLu' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) >= " + ClockPostlu.ToString() + ") and "
                + "(datepart('h',uRealDateTime) < " + ClockPredi.ToString() + "))";

            dq1.updateSQL(sql);

            //PreDi
            sql = "update dtRawData set cTrack = 'PreDi' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) >= " + ClockPredi.ToString() + ") and "
                + "(datepart('h',uRealDateTime) < " + ClockPostdi.ToString() + "))";

            dq1.updateSQL(sql);

            //PostDi
            sql = "update dtRawData set cTrack = 'PostDi' where "
                + "uUserid='" + m_CurrentUserID
                + "' and ((datepart('h',uRealDateTime) >= " + ClockPostdi.ToString() + ") and "
                + "(datepart('h',uRealDateTime) < " + ClockBedti.ToString() + "))";

            dq1.updateSQL(sql);

        }

        /// <summary>
        /// Enables or disables the menu, meter buttons, view buttons and print together, for
        /// example around a background copy.
        /// </summary>
        private void EnDnAllReportBtn(bool isEnable)
        {
            menuStrip1.Enabled = isEnable;

            btnConnect.Enabled = isEnable;
            btnDownLoad.Enabled = isEnable;

            // On enable, Clear is left untouched for a version 2 meter. On disable, it is always
            // turned off.
            if (isEnable == true)
            {
                if (m_MeterVersion != 2)
                    btnClear.Enabled = isEnable;
            }
            else
            {
                btnClear.Enabled = isEnable;
            }

            btnViewGrid.Enabled = isEnable;
            btnViewPie.Enabled = isEnable;
            btnViewAvg.Enabled = isEnable;
            btnViewDayLine.Enabled = isEnable;
            btnViewHourly.Enabled = isEnable;
            btnViewTestFreq.Enabled = isEnable;
            btnViewDistribution.Enabled = isEnable;
            btnViewSummary.Enabled = isEnable;

            btnPrint.Enabled = isEnable;

        }

        /// <summary>
        /// Used before checking a single view button, so that only one view shows as active.
        /// </summary>
        private void UncheckAllViewBtn()
        {
            btnViewGrid.CheckState = CheckState.Unchecked;
            btnViewPie.CheckState = CheckState.Unchecked;
            btnViewAvg.CheckState = CheckState.Unchecked;
            btnViewDayLine.CheckState = CheckState.Unchecked;
            btnViewHourly.CheckState = CheckState.Unchecked;
            btnViewTestFreq.CheckState = CheckState.Unchecked;
            btnViewDistribution.CheckState = CheckState.Unchecked;
            btnViewSummary.CheckState = CheckState.Unchecked;
        }

        /// <summary>
        /// Marks every view for rebuild. Callers use it after any change to which readings count.
        /// </summary>
        public void DirtyAllView()
        {
            for (int i = 0; i < viewDirty.Length; i++)
            {
                viewDirty[i] = 1;
            }
        }

        /// <summary>
        /// Must be paired with EndBusyInterface and not nested: a second call would save the busy
        /// title as the backup, and the real title would be lost.
        /// </summary>
        public void StartBusyInterface()
        {
            sBackupOfTitle = this.Text;

            this.Text = sMsgContent4;

            dg1.Cursor = Cursors.WaitCursor;
            dgSummaryAvg.Cursor = Cursors.WaitCursor;
            dgSummaryRaw.Cursor = Cursors.WaitCursor;
            reportViewer1.Cursor = Cursors.WaitCursor;
            toolStrip1.Cursor = Cursors.WaitCursor;
            splitContainer1.Panel1.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Restores the title saved by StartBusyInterface and the default cursors on the same
        /// controls.
        /// </summary>
        public void EndBusyInterface()
        {
            this.Text = sBackupOfTitle;

            dg1.Cursor = Cursors.Default;
            dgSummaryAvg.Cursor = Cursors.Default;
            dgSummaryRaw.Cursor = Cursors.Default;
            reportViewer1.Cursor = Cursors.Default;
            toolStrip1.Cursor = Cursors.Default;
            splitContainer1.Panel1.Cursor = Cursors.Default;
        }

        #region Product Photo

        /// <summary>
        /// Builds two lookup tables: one keyed by the numeric device type for version 1 meters, one
        /// keyed by the type name string for version 2.
        /// </summary>
        private void InitialTableProducts()
        {
            TableProducts = new Hashtable();

            // Add products list here
            TableProducts.Add(0, new ProductInfo("Unknown", "Unknown Name", 0));
            // Keys must be unique, or Hashtable.Add throws. Keys are boxed ints, which is why
            // lookups cast to int.
            TableProducts.Add(18, new ProductInfo("EG712-01", "SUPERB", 5));
            TableProducts.Add(19, new ProductInfo("EG712-13", "DIAGOMAT 2", 27));
            TableProducts.Add(8, new ProductInfo("ES-608", "EZ SMART 608", 4));
            TableProducts.Add(57, new ProductInfo("EG738-01", "Evolve", 8));
            TableProducts.Add(52, new ProductInfo("EG73401", "TB100", 23));
            TableProducts.Add(58, new ProductInfo("EG738-02", "Easy Step", 9));
            TableProducts.Add(145, new ProductInfo("EVG91A-01", "WelviRel", 11));
            TableProducts.Add(110, new ProductInfo("EVG91A-03", "WelviRel", 22));
            TableProducts.Add(147, new ProductInfo("EVG939-01", "WelviRel", 10));
            TableProducts.Add(25, new ProductInfo("EG91A-02", "WelviRel", 10));
            TableProducts.Add(149, new ProductInfo("EVG959-01", "AC 100/AC 200", 12));
            TableProducts.Add(83, new ProductInfo("EG75401", "TB200", 26));
            TableProducts.Add(84, new ProductInfo("EG75402", "EASY TOUCH", 25));
            TableProducts.Add(85, new ProductInfo("EG75403", "Plusmed", 26));
            TableProducts.Add(86, new ProductInfo("EG75404", "ABRA", 26));

            // Value For METER_V_2
            TableProductV2 = new Hashtable();

            // The string keys must match m_sUSBMeterType exactly, since Hashtable string lookups
            // are case-sensitive.
            TableProductV2.Add("UNKNOW", new ProductInfo("UNKOW", "UNKNOW", 0));
            TableProductV2.Add("AC500", new ProductInfo("EG95951", "AC500", 1));
            TableProductV2.Add("AC800", new ProductInfo("EG95981", "AC800", 2));
            TableProductV2.Add("GM100", new ProductInfo("EG96601", "GM100", 3));
            TableProductV2.Add("GM200", new ProductInfo("EG96A01", "GM200", 4));
        }

        /// <summary>
        /// Version 1 maps the device type code through TableProducts and falls back to "Unknown".
        /// Any other version, including 0 with no meter, returns m_sUSBMeterType unchanged.
        /// </summary>
        public string GetMeterTypeName()
        {
            if (m_MeterVersion == 1)
            {
                // The cast to int matters: a boxed value of another integer type would not equal
                // the boxed int keys.
                if (TableProducts.Contains((int)m_uchDeviceType))
                {
                    ProductInfo pInfo = new ProductInfo((ProductInfo)TableProducts[(int)m_uchDeviceType]);

                    return pInfo.sProductName;
                }
                else
                {
                    return "Unknown";
                }
            }
            return m_sUSBMeterType;
        }

        /// <summary>
        /// Version 1 looks up the numeric table. Every other version looks up by type name in
        /// TableProductV2. Both fall back to 0.
        /// </summary>
        public int GetMeterTypePhotoIndex()
        {
            if (m_MeterVersion == 1)
            {
                if (TableProducts.Contains((int)m_uchDeviceType))
                {
                    ProductInfo pInfo = new ProductInfo((ProductInfo)TableProducts[(int)m_uchDeviceType]);

                    return pInfo.ProductPhotoIndex;
                }
                else
                {
                    return 0;
                }
            }

            // if V2 protocol, key = string
            if (TableProductV2.Contains(m_sUSBMeterType))
            {
                ProductInfo pInfo = new ProductInfo((ProductInfo)TableProductV2[m_sUSBMeterType]);

                return pInfo.ProductPhotoIndex;
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Opens the About dialog modally, passing this form to it.
        /// </summary>
        private void menuAbout_Click(object sender, EventArgs e)
        {
            FormAbout formAbout = new FormAbout(this);

            formAbout.ShowDialog();
        }

        /// <summary>
        /// Returns the report's start date as last loaded by LoadCurrentUserInfo.
        /// </summary>
        public DateTime DtFrom_Get()
        {
            return dtFrom;
        }

        public DateTime DtTo_Get()
        {
            return dtTo;
        }

        /// <summary>
        /// This flag and the handler below bracket report rendering, so other code can tell whether
        /// the viewer is busy.
        /// </summary>
        private void reportViewer1_RenderingBegin(object sender, CancelEventArgs e)
        {
            IsReportviewerBusy = true;
        }

        private void reportViewer1_RenderingComplete(object sender, Microsoft.Reporting.WinForms.RenderingCompleteEventArgs e)
        {
            IsReportviewerBusy = false;
        }

        private void LoadOemInfo()
        {
            StringBuilder objStrBuilder = new StringBuilder(64);

            // Load text
            GetPrivateProfileString("ver", "apptitle", "WelviRel Link", objStrBuilder,
                64, m_Oem_FilePath);
            // The 64-character buffer holds at most 63 characters, so longer values are cut. The
            // builder is reused, so each value is copied out before the next read.
            m_Oem_AppTitle = objStrBuilder.ToString();
            sWindowTitle = m_Oem_AppTitle;

            GetPrivateProfileString("ver", "abouttitle", "WelviRel Link", objStrBuilder,
                64, m_Oem_FilePath);
            m_Oem_AboutTitle = objStrBuilder.ToString();

            GetPrivateProfileString("ver", "copyright", "Copyright @ 2016 WelviRel Link", objStrBuilder,
                64, m_Oem_FilePath);
            m_Oem_Copyright = objStrBuilder.ToString();
            label10.Text = m_Oem_Copyright;

            // Load image
            if (File.Exists(m_Oem_ImagePath))
            {
                // Falls back to the first built-in user image when the logo file is absent. Either
                // way, this becomes the default picture for users without a photo.
                m_Oem_ImageLogo = Image.FromFile(m_Oem_ImagePath);
            }
            else
            {
                m_Oem_ImageLogo = imageUsers.Images[0];
            }
        }

        private void backWorkerInsertDataUSB_DoWork(object sender, DoWorkEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread after the background copy. It shows the grid only when the worker
        /// reported data, but it always stops the copy display and re-enables the buttons.
        /// </summary>
        private void backWorkerInsertDataUSB_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Back works are done, load grid
            if ((bool)e.Result) // There is data , e.Result is type as bool
            {
                // e.Result must be a bool. Any other type makes the cast throw.
                currentViewMode = ViewMode.vmGrid;
                LoadGrid();

                // Switch back to Grid
                UncheckAllViewBtn();
                btnViewGrid.CheckState = CheckState.Checked;
            }

            // These steps run whether or not data arrived, so the interface is never left locked.
            formload.StopCopyData();
            EnDnAllReportBtn(true);
        }

        /// <summary>
        /// Clears all state about the connected meter, so no meter is assumed until a new
        /// connection sets it again.
        /// </summary>
        private void ResetConnectedMeter()
        {
            // Reset meter info
            m_MeterVersion = 0;                 // 0 = no meter connection
            // With this false, closing the form skips QueryPowerOff.
            m_bReadyForLoad = false;            // Not ready
            DeviceLogo.Visible = false;
            m_uchDeviceType = 0;
        }

    }
}
