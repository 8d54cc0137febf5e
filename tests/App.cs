extern alias report1;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Report1.DataClass;
using Xunit;
using OleDbCommand = report1::System.Data.OleDb.OleDbCommand;
using OleDbConnection = report1::System.Data.OleDb.OleDbConnection;

// Every test works on the one database that Form1 opens beside the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Report1.Tests
{
    /// <summary>
    /// Drives the program as Program.Main joins it: Form1 on the database beside the program
    /// (the test runner is started from the tests' folder, so that is Application.StartupPath),
    /// its handlers and workers called by name, and its modal dialogs answered as a user would.
    /// </summary>
    static class App
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Queue<KeyValuePair<Type, Action<Form>>> answers = new Queue<KeyValuePair<Type, Action<Form>>>();
        static System.Windows.Forms.Timer answerTimer;
        static Form answered;

        public static string Dir { get { return Application.StartupPath; } }

        /// <summary>
        /// Deletes the database and points dataQuery where Form1_Load does; the next query creates
        /// it anew from report1.sql. No dialog is left waiting from an earlier test.
        /// </summary>
        public static void FreshDatabase()
        {
            answers.Clear();
            File.Delete(Path.Combine(Dir, "report1.mdb"));
            dataQuery.source = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Dir + "\\report1.mdb";
        }

        public static void Exec(string sql, params object[] values)
        {
            OleDbConnection conn = new OleDbConnection(dataQuery.source);
            conn.Open();
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            foreach (object v in values)
                cmd.Parameters.AddWithValue("?", v);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        public static DataTable Rows(string sql)
        {
            DataSet ds = new dataQuery().getDataSet("t", sql);
            Assert.Single(ds.Tables);
            return ds.Tables[0];
        }

        public static string One(string sql)
        {
            return new dataQuery().getOneRecord("t", sql);
        }

        /// <summary>
        /// A user with the defaults a new user gets, with an interval from..to and summary days from
        /// start.
        /// </summary>
        public static void AddUser(string id, string name, bool active, DateTime from, DateTime to, DateTime start, int days = 14)
        {
            Exec("insert into dtUserInfo (UserID, UserName, DateIntervalFrom, DateIntervalTo, StartDate, NumberofDays, Unit, " +
                "TargetUnder, TargetPremealMin, TargetPremealMax, TargetPostmealMin, TargetPostmealMax, ClockPrebr, ClockPostbr, " +
                "ClockPrelu, ClockPostlu, ClockPredi, ClockPostdi, ClockBedti, Active, DirtyValue, PortNumber) " +
                "values (?, ?, ?, ?, ?, ?, 'mg/dL', 70, 70, 120, 120, 180, 5, 8, 11, 14, 17, 20, 21, ?, 127, 0)",
                id, name, from, to, start, days, active ? "Yes" : "No");
        }

        /// <summary>
        /// A reading as a download stores it (day and weekday text, track by the default clocks).
        /// </summary>
        public static void AddReading(string user, int cId, DateTime at, int value, string track, bool used = true, string uId = null)
        {
            Exec("insert into dtRawData (uUnique, uId, uMeterType, uRealDate, uRealDateTime, uUserid, cId, cIsUsed, cDate, cWD, " +
                "cTime, cTrack, cType, cValue, cMmolValue, cEvent, cOther) values (?, ?, 145, ?, ?, ?, ?, ?, ?, ?, ?, ?, 'Glucose', ?, ?, '', '')",
                user + at.ToString("s") + value, uId ?? Guid.NewGuid().ToString(), at.Date, at, user, cId, used,
                at.ToShortDateString(), at.DayOfWeek.ToString(), at.ToShortTimeString(), track, value, Math.Round(value / 18.0, 2));
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, Members).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Calls a click handler as the control does.
        /// </summary>
        public static void Click(object target, string handler)
        {
            Call(target, handler, target, EventArgs.Empty);
        }

        public static T Get<T>(object target, string field)
        {
            Type type = target.GetType();
            FieldInfo f = type.GetField(field, Members);
            return (T)(f != null ? f.GetValue(target) : type.GetProperty(field, Members).GetValue(target));
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Members).SetValue(target, value);
        }

        /// <summary>
        /// Answers the next dialog of type T that is shown: act is run on it once it is visible.
        /// Answers are taken in the order they were given.
        /// </summary>
        public static void Answer<T>(Action<T> act) where T : Form
        {
            answers.Enqueue(new KeyValuePair<Type, Action<Form>>(typeof(T), f => act((T)f)));
            if (answerTimer == null)
            {
                answerTimer = new System.Windows.Forms.Timer { Interval = 50 };
                answerTimer.Tick += delegate
                {
                    if (answers.Count == 0)
                        return;
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f.GetType() == answers.Peek().Key && f.Visible && f != answered)
                        {
                            answered = f;
                            // Run after this tick: Mono fires no timer tick inside another, so a
                            // dialog that the answer opens could not be answered in turn.
                            Action<Form> answer = answers.Dequeue().Value;
                            f.BeginInvoke((MethodInvoker)(() => answer(f)));
                            return;
                        }
                    }
                    if (answered != null && !answered.Visible)
                        answered = null;
                };
                answerTimer.Start();
            }
        }

        /// <summary>
        /// Closes the next message box with the given result, keeping its text.
        /// </summary>
        public static void AnswerMsg(DialogResult result, List<string> texts = null)
        {
            Answer<FormMsg>(f =>
            {
                if (texts != null)
                    texts.Add(AllText(f));
                f.DialogResult = result;
            });
        }

        /// <summary>
        /// Every text the form shows, its title first.
        /// </summary>
        public static string AllText(Control c)
        {
            string s = c.Text;
            foreach (Control child in c.Controls)
                s += "\n" + AllText(child);
            return s;
        }

        /// <summary>
        /// Runs act; a dialog still open after 30 s is closed and fails the test instead of hanging
        /// the run.
        /// </summary>
        public static void Guarded(Action act)
        {
            bool late = false;
            using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 30000 })
            {
                t.Tick += delegate
                {
                    late = true;
                    foreach (Form f in new List<Form>(Application.OpenForms.Cast<Form>().Where(f => f.Modal).Reverse()))
                        f.Close();
                };
                t.Start();
                act();
            }
            Assert.False(late, "a dialog was left open");
        }

        /// <summary>
        /// Runs the message loop until done holds, as the program's own loop would.
        /// </summary>
        public static void Pump(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// Starts the main window as Program.Main does (its Load runs Form1_Load) and waits for the
        /// first view to be built.
        /// </summary>
        public static Form1 Start()
        {
            Form1 form = new Form1();
            form.Show();
            Pump(() => !Get<System.ComponentModel.BackgroundWorker>(form, "backgroundWorker1").IsBusy);
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs a worker's DoWork handler on this thread and returns its result.
        /// </summary>
        public static object Work(Form1 form, string handler, object argument = null)
        {
            System.ComponentModel.DoWorkEventArgs e = new System.ComponentModel.DoWorkEventArgs(argument);
            Call(form, handler, form, e);
            return e.Result;
        }
    }
}
