/*
 * Fills the database with test data from a menu command: 150 users, each inserted into dtUserInfo
 * with a fresh ID and fixed 2005 settings, then 500 random glucose readings for that user written
 * to dtRawData over one open connection. IsDuplicateUserID makes sure a new ID is not already
 * stored, and Dispose releases the form's components.
 */
using Report1.DataClass;
using System;
using System.Globalization;
using System.Collections.Concurrent;
using System.Data.OleDb;
using System.Windows.Forms;

namespace Report1 {
    public partial class Form1 : Form {

        private void menuTestgen_Click(object sender, EventArgs e) {
            // The seed is a sum of clock fields, so runs started at different times usually
            // produce different sequences.
            var r = new Random(DateTime.Now.Millisecond + DateTime.Now.Second + DateTime.Now.Minute + DateTime.Now.Hour);
            dataQuery dq = new dataQuery();
            for (var i = 0; i < 150; i++) {
                string newUserID;
                // Generate new random UserID
                var now = DateTime.Now;
                // Prefix is two-digit year, month, day and hour; each loop pass below puts a new
                // four-digit suffix after it.
                string prefix = $"{now.Year:0000}".Substring(2) + $"{now.Month:00}" + $"{now.Day:00}" + $"{now.Hour:00}";
                // Next(9999) returns 0 to 9998; if the ID already exists, another suffix is drawn
                // until one is free.
                do {
                    var sfx = r.Next(9999);
                    newUserID = prefix + $"{sfx:0000}";
                } while (IsDuplicateUserID(newUserID));

                string newGender = "Male", newActive = "No";
                // The day is clamped to the days in that month of 2005, so on 29 February the date
                // becomes 28 February 2005.
                DateTime startFrom = new DateTime(2005, 1, 1), endTo = new DateTime(2005, 12, 31), today = new DateTime(2005, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(2005, DateTime.Today.Month)));
                string userInfoQuery = "insert into dtUserInfo (UserID, UserName, UserSex," +
                    "UserAge, UserAddress,UserTelephone, DateIntervalFrom, DateIntervalTo, StartDate, NumberofDays, Unit, TargetUnder, TargetPremealMin, TargetPremealMax, TargetPostmealMin," +
                    "TargetPostmealMax, ClockPrebr, ClockPostbr,ClockPrelu,ClockPostlu,ClockPredi,ClockPostdi,ClockBedti,Active,DirtyValue, PortNumber)" +
                    $"Values('{newUserID}', '{i}', '{newGender}',30, '', '', #{startFrom.ToString(sDateTimeFormatString)}#, #{endTo.ToString(sDateTimeFormatString)}#," +
                    $"#{today.ToString(sDateTimeFormatString)}#,14, 'mg/dL', 70, 70, 120, 120, 180," +
                    $" 5, 8, 11, 14, 17, 20, 21, '{newActive}',127, 0)";
                dq.InsertRecord(userInfoQuery);
                // One connection per user is opened once and shared by all 500 inserts through a
                // single reused command.
                OleDbConnection myconn = null;
                try {
                    myconn = new OleDbConnection(dataQuery.source);
                    OleDbCommand comm = new OleDbCommand("", myconn);
                    myconn.Open();
                    for (var j = 0; j < 500; j++) {
                        // Next has an exclusive upper bound, so hours fall in 0 to 22 and minutes
                        // and seconds in 0 to 58.
                        var randTime = new DateTime(2005, 1, 1, r.Next(0, 23), r.Next(0, 59), r.Next(0, 59));
                        var randGuid = Guid.NewGuid();
                        var value = r.Next(50, 200);
                        var mmol = value / 18.0;
                        // Integer division gives three readings per day: j 0 to 2 stay on 1
                        // January, and j = 499 lands 166 days later, on 16 June.
                        randTime = randTime.AddDays(j / 3);
                        // The key joins the user ID, the timestamp, the meter type 52 and the
                        // value.
                        var newUnique = $"{newUserID}{randTime.ToString(sDateTimeFormatString)}52{value}";
                        var rawDataQuery = $"insert into dtRawData (uUnique, uId , uMeterType, uRealDate, uRealDateTime, uUserid, cID, cIsUsed, cDate, cWD, cTime," +
                            $"cTrack, cType, cValue, cMmolValue, cEvent)values('{newUnique}','{randGuid}',52," +
                            $"#{randTime.ToString(sDateFormatString)}#,#{randTime.ToString(sDateTimeFormatString)}#,'{newUserID}'," +
                            $"{j}, true, '{randTime.ToShortDateString()}', '{randTime.DayOfWeek}', " +
                            $"'{randTime.ToShortTimeString()}','{GetTrack(randTime.Hour)}', 'Glucose', {value},{mmol.ToString("0.00", CultureInfo.InvariantCulture)}, '')";
                        comm.CommandText = rawDataQuery;
                        comm.ExecuteNonQuery();
                    }
                    myconn.Close();
                } catch (OleDbException ex) {
                    // A database error ends the readings for this user only; the outer loop goes
                    // on to the next user.
                    Debug_Db_Print(ex.Message);
                } finally {
                    if (myconn != null) {
                        // Closing an already closed OleDbConnection is allowed, so this is safe
                        // after the Close in the try block.
                        myconn.Close();
                    }
                }

            }
        }

        internal bool IsDuplicateUserID(string sNewUid) {
            dataQuery dq = new dataQuery();
            // Single quotes in the ID are doubled so the value stays inside the SQL string
            // literal.
            string sql = $"select count(UserID) from dtUserInfo where UserID = '{sNewUid?.Replace("'", "''")}'";
            // If the result does not parse, iRtn is 0, so the ID counts as unused.
            Int32.TryParse(dq.getOneRecord("s1", sql), out int iRtn);
            if (iRtn > 0)
                return true;
            return false;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
