using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Thread = System.Threading.Thread;
using Xunit;

namespace Report1.Tests
{
    /// <summary>
    /// The OEM texts, connect, download and erase, on the MeterUsb stand-in whose
    /// memory is the file named by METERUSB_MEMORY.
    /// </summary>
    public class MeterTests : IDisposable
    {
        static readonly System.Reflection.FieldInfo busy = typeof(BackgroundWorker).GetField("_isRunning", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        static readonly string memory = Path.Combine(Path.GetTempPath(), "MeterTests-memory.txt");
        static readonly string ini = Path.Combine(App.Dir, "res", "vercontent.ini");
        Form1 form;

        public void Dispose()
        {
            if (form != null)
                form.Close();
            Control.CheckForIllegalCrossThreadCalls = false;
            CultureInfo.DefaultThreadCurrentCulture = null;
            Environment.SetEnvironmentVariable("METERUSB_MEMORY", null);
            File.Delete(memory);
            File.Delete(ini);
        }

        /// <summary>A version 1 meter (model 145, base year 2000) holding these readings, newest first.</summary>
        static string Meter(int erase, params string[] readings)
        {
            string text = "search 0x11\nmodel 145\nname EVG91A-01\nyear 2000\nsize 5\nerase " + erase + "\n"
                + string.Concat(readings.Select(r => r + "\n"));
            File.WriteAllText(memory, text);
            Environment.SetEnvironmentVariable("METERUSB_MEMORY", memory);
            return text;
        }

        /// <summary>
        /// Calls a click handler whose dialogs were answered beforehand, failing the test on a
        /// dialog left open.
        /// </summary>
        static void Click(Form1 form, string handler)
        {
            // Windows Forms refuses a control's use from another thread, as on Windows.
            Control.CheckForIllegalCrossThreadCalls = true;
            App.Guarded(() => App.Click(form, handler));
        }

        /// <summary>Clicks the handler, answering its message boxes with results; gives their texts.</summary>
        static string Msgs(Form1 form, string handler, params DialogResult[] results)
        {
            List<string> texts = new List<string>();
            foreach (DialogResult r in (results.Length > 0 ? results : new[] { DialogResult.OK }))
                App.AnswerMsg(r, texts);
            Click(form, handler);
            return string.Join("|", texts);
        }

        /// <summary>Connect, then Download through the dialog as a user does: click its button and
        /// wait (inside ShowDialog) until the insert has finished and closed it.</summary>
        static void Download(Form1 form)
        {
            Assert.Contains("OK!", Msgs(form, "btnConnect_Click"));
            App.Answer<FormLoad>(f => f.Controls.OfType<Button>().Single().PerformClick());
            Click(form, "btnDownLoad_Click");
            Assert.False(App.Get<FormLoad>(form, "formload").Visible);
        }

        static string[] Stored()
        {
            return App.Rows("select * from dtRawData where uUserid = 'U1' order by cId").Rows.Cast<DataRow>()
                .Select(r => $"{r["cId"]} {(DateTime)r["uRealDateTime"]:yyyy-MM-dd HH:mm} {r["cValue"]} {Convert.ToDouble(r["cMmolValue"]):0.00} {r["cEvent"]} {r["cTrack"]}")
                .ToArray();
        }

        static DateTime[] Interval()
        {
            DataRow r = App.Rows("select DateIntervalFrom, DateIntervalTo from dtUserInfo where UserID = 'U1'").Rows[0];
            return new[] { (DateTime)r[0], (DateTime)r[1] };
        }

        Form1 StartWithUser()
        {
            App.FreshDatabase();
            App.AddUser("U1", "Alice", true, new DateTime(2026, 12, 2), new DateTime(2026, 12, 3), new DateTime(2026, 12, 2));
            // Bedtime from 22 instead of 21, so 21:40 is PostDi (20..22) only by the user's clocks.
            App.Exec("update dtUserInfo set ClockBedti = 22");
            return form = App.Start();
        }

        [Fact]
        public void ConnectMakesTheMeterReadyAndNoMeterSaysSo()
        {
            StartWithUser();
            Environment.SetEnvironmentVariable("METERUSB_MEMORY", null);
            Assert.Contains("No Meter Found.", Msgs(form, "btnConnect_Click"));
            Assert.False(App.Get<bool>(form, "m_bReadyForLoad"));

            Meter(1, "2026-12-04 21:40 142 2", "2026-12-04 18:20 268 2", "2026-12-03 07:15 98 1");
            Assert.Contains("\nConnect with Device EVG91A-01 OK!\n", Msgs(form, "btnConnect_Click"));
            Assert.True(App.Get<bool>(form, "m_bReadyForLoad"));
            Assert.Equal(145u, App.Get<uint>(form, "m_uchDeviceType"));
            Assert.Equal(3, App.Get<int>(form, "m_maxRecord"));

            // On the serial link the count reply (high byte 0, then 06h, after a low byte of 5)
            // comes on the port's own thread; its message is shown on the window's thread.
            App.Set(form, "m_bReadyForLoad", false);
            App.Set(form, "m_nStatus", Form1.COMMSTATUS.WAIT_05E7H);
            App.Set(form, "m_maxRecord", 5);
            App.Set(form, "m_RecordThreshold", 300);
            App.Set(form, "m_ReadTempBufCount", 2);
            App.Get<byte[]>(form, "m_ReadTempBuf")[0] = 0;
            App.Get<byte[]>(form, "m_ReadTempBuf")[1] = 6;
            int shownOn = 0;
            Exception error = null;
            App.Answer<FormMsg>(f => { shownOn = Thread.CurrentThread.ManagedThreadId; f.DialogResult = DialogResult.OK; });
            Thread port = new Thread(() => { try { App.Call(form, "AnalyzeRec"); } catch (Exception e) { error = e; } }) { IsBackground = true };
            Control.CheckForIllegalCrossThreadCalls = true;
            port.Start();
            Assert.True(port.Join(10000));
            Assert.Null(error);
            App.Pump(() => App.Get<bool>(form, "m_bReadyForLoad"), 20);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, shownOn);
            Assert.Equal(4, App.Get<int>(form, "m_maxRecord"));
            Assert.Equal(Form1.COMMSTATUS.NEED_DOWN, App.Get<Form1.COMMSTATUS>(form, "m_nStatus"));
        }

        [Fact]
        public void DownloadStoresNewReadingsOnlyWidensTheIntervalAndReloadsTheGrid()
        {
            StartWithUser();
            DataGridView grid = App.Get<DataGridView>(form, "dg1");
            Assert.Equal(0, grid.Rows.Count);
            string old = Meter(1, "2026-12-04 21:40 300 2", "2026-12-03 12:05 131 1", "2026-12-02 06:50 104 3", "2026-12-01 04:15 63 0");

            Download(form);
            // Newest first on the meter, so cIds run 4..1 down the file. mmol = mg/dL / 18:
            // 63/18 = 3.50, 104/18 = 5.777 -> 5.78, 131/18 = 7.277 -> 7.28, 300/18 = 16.666 -> 16.67.
            // Tracks by the clocks 5/8/11/14/17/20/22: 4h BedTi, 6h PreBr, 12h PreLu, 21h PostDi.
            string[] first =
            {
                "1 2026-12-01 04:15 63 3.50  BedTi",
                "2 2026-12-02 06:50 104 5.78 Special PreBr",
                "3 2026-12-03 12:05 131 7.28 Pre-meal PreLu",
                "4 2026-12-04 21:40 300 16.67 Post-meal PostDi",
            };
            Assert.Equal(first, Stored());
            // From 2 Dec back to the oldest reading; To from 3 Dec to a day after the newest.
            Assert.Equal(new[] { new DateTime(2026, 12, 1, 4, 15, 0), new DateTime(2026, 12, 5, 21, 40, 0) }, Interval());
            Assert.Equal(4, grid.Rows.Count);

            // The download leaves the meter disconnected; connected again, the same memory adds nothing.
            Assert.Contains("\nNo Glucose Meter connected\n", Msgs(form, "btnDownLoad_Click"));
            Download(form);
            Assert.Equal(first, Stored());

            // Two newer readings: stored after the 4 there are (cIds 5, 6), To a day after 19:10.
            // 118/18 = 6.555 -> 6.56 at 7h PreBr; 205/18 = 11.388 -> 11.39 at 19h PreDi (17..20).
            File.WriteAllText(memory, old.Replace("2026-12-04 21:40", "2026-12-05 19:10 205 2\n2026-12-05 07:30 118 1\n2026-12-04 21:40"));
            Download(form);
            Assert.Equal(first.Concat(new[] { "5 2026-12-05 07:30 118 6.56 Pre-meal PreBr", "6 2026-12-05 19:10 205 11.39 Post-meal PreDi" }), Stored());
            Assert.Equal(new[] { new DateTime(2026, 12, 1, 4, 15, 0), new DateTime(2026, 12, 6, 19, 10, 0) }, Interval());
            Assert.Equal(6, grid.Rows.Count);

            // Where a comma is the decimal separator, a newer reading is stored all the same:
            // 250/18 = 13.888 -> 13.89 at 9h PostBr.
            File.WriteAllText(memory, File.ReadAllText(memory).Replace("2026-12-05 19:10", "2026-12-06 09:00 250 2\n2026-12-05 19:10"));
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            Download(form);
            CultureInfo.DefaultThreadCurrentCulture = null;
            Assert.Equal("7 2026-12-06 09:00 250 13.89 Post-meal PostBr", Stored().Last());
        }

        /// <summary>
        /// Calls a handler that may have to wait for a running insert; an insert still busy after
        /// 20 s is let go, and the test fails instead of hanging.
        /// </summary>
        static void CallWhileInserting(Form1 form, string handler, params object[] args)
        {
            BackgroundWorker insert = App.Get<BackgroundWorker>(form, "backWorkInsertData");
            bool late = false;
            using (new System.Threading.Timer(_ => { late = true; busy.SetValue(insert, false); }, null, 20000, System.Threading.Timeout.Infinite))
                App.Call(form, handler, args);
            Assert.False(late, "the window waited on the insert");
        }

        [Fact]
        public void ADownloadEndingWhileAnInsertRunsWaitsForItWithoutBlockingTheWindow()
        {
            StartWithUser();
            BackgroundWorker insert = App.Get<BackgroundWorker>(form, "backWorkInsertData");
            int inserts = 0;
            insert.RunWorkerCompleted += delegate { inserts++; };
            App.Set(form, "m_maxRecord", 0);

            // The USB download's end starts its insert once the running one has finished.
            insert.RunWorkerAsync();
            CallWhileInserting(form, "backWorkRecordBuf_RunWorkerCompleted", form, new RunWorkerCompletedEventArgs(1, null, false));
            App.Pump(() => inserts == 2 && !insert.IsBusy);

            // The serial timer's tick leaves the download complete until a later tick can start it.
            App.Set(form, "m_bConnected", true);
            App.Set(form, "m_nStatus", Form1.COMMSTATUS.DOWN_COMPLETE);
            insert.RunWorkerAsync();
            CallWhileInserting(form, "timer1_Tick", form, EventArgs.Empty);
            Assert.Equal(Form1.COMMSTATUS.DOWN_COMPLETE, App.Get<Form1.COMMSTATUS>(form, "m_nStatus"));
            App.Pump(() => inserts == 3);
            App.Click(form, "timer1_Tick");
            Assert.Equal(Form1.COMMSTATUS.NEED_DOWN, App.Get<Form1.COMMSTATUS>(form, "m_nStatus"));
            App.Pump(() => inserts == 4);
            App.Set(form, "m_bConnected", false);
        }

        [Fact]
        public void EraseEmptiesTheMeterUnlessItDoesNotSupportIt()
        {
            StartWithUser();
            Meter(1, "2026-12-04 21:40 142 2", "2026-12-03 07:15 98 1");
            Msgs(form, "btnConnect_Click");

            string texts = Msgs(form, "btnClear_Click", DialogResult.OK, DialogResult.OK);
            Assert.Contains("really want to erase", texts);
            Assert.Contains("Erase record completed.", texts);
            Assert.DoesNotContain(File.ReadAllLines(memory), l => l.Length > 0 && char.IsDigit(l[0]));
            Msgs(form, "btnConnect_Click");
            Assert.Equal(0, App.Get<int>(form, "m_maxRecord"));
            Assert.Contains("No record available in Meter Memory", Msgs(form, "btnDownLoad_Click"));

            string kept = Meter(0, "2026-12-04 21:40 142 2", "2026-12-03 07:15 98 1");
            Msgs(form, "btnConnect_Click");
            Assert.Contains("Meter not support Erase memory!", Msgs(form, "btnClear_Click", DialogResult.OK, DialogResult.OK));
            Assert.Equal(kept, File.ReadAllText(memory));
        }

        [Fact]
        public void StartShowsTheOemTitleAndCopyrightOrTheDefaults()
        {
            App.FreshDatabase();
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            File.WriteAllText(ini, "[ver]\napptitle=Acme Sugar\nabouttitle=About Acme\ncopyright=Copyright @ 2030 Acme\n");
            form = App.Start();
            Assert.StartsWith("Acme Sugar", form.Text);
            Assert.Equal("Copyright @ 2030 Acme", App.Get<Label>(form, "label10").Text);
            form.Close();

            File.Delete(ini);
            form = App.Start();
            Assert.Equal(new[] { "WelviRel Link", "Copyright @ 2016 WelviRel Link" },
                new[] { form.Text.Substring(0, 13), App.Get<Label>(form, "label10").Text });
        }

        [Fact]
        public void ImpossibleDateStopsTheDownloadWithTheCommunicationError()
        {
            StartWithUser();
            // Month 13, hour 25 and hour 24 can each come out of a record's bits.
            foreach (string bad in new[] { "2026-13-01 10:00 120", "2026-12-01 25:00 120", "2026-12-01 24:00 120" })
            {
                Meter(1, "2026-12-04 10:00 120 1", bad);
                Msgs(form, "btnConnect_Click");
                App.Call(form, "GetMaxDateTime");
                object result = App.Work(form, "backWorkRecordBuf_DoWork");
                List<string> texts = new List<string>();
                App.AnswerMsg(DialogResult.OK, texts);
                App.Call(form, "backWorkRecordBuf_RunWorkerCompleted", form, new RunWorkerCompletedEventArgs(result, null, false));
                // The bad record is the second one read.
                Assert.Contains("\nError Communication with Device, read index=2\n", texts.Single());
                Assert.Equal("0", App.One("select count(*) from dtRawData"));
            }
        }
    }
}
