using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Report1.Tests
{
    /// <summary>
    /// The grid (interval, Use and Other saved), test data, and closing (it saves the view
    /// flags).
    /// </summary>
    public class DataTests
    {
        static int[] CIds(DataGridView grid)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToInt32(r.Cells["cId"].Value)).ToArray();
        }

        [Fact]
        public void GridComesBackFromAViewWithTheIntervalAndSavesUseAndOther()
        {
            App.FreshDatabase();
            DateTime day = new DateTime(2026, 12, 1);
            // Interval 1..3 Dec: shown are readings from 1 Dec 00:00 up to (not including) 4 Dec 00:00.
            App.AddUser("U1", "Alice", true, day, day.AddDays(2), day);
            App.AddUser("U2", "Bob", false, day, day.AddDays(2), day);
            App.AddReading("U1", 3, day, 100, "BedTi");                                  // first instant: shown
            App.AddReading("U1", 2, day.AddDays(2).AddHours(23).AddMinutes(59), 120, "BedTi"); // dtTo day 23:59: shown
            App.AddReading("U1", 1, day.AddMinutes(-1), 90, "BedTi");                   // 30 Nov 23:59: not shown
            App.AddReading("U1", 4, day.AddDays(3), 130, "BedTi");                      // 4 Dec 00:00: not shown
            App.AddReading("U2", 6, day.AddHours(9), 150, "PostBr");                    // another user: not shown
            Form1 form = App.Start();
            DataGridView grid = App.Get<DataGridView>(form, "dg1");

            // A reading stored while another view is up must be in the grid when it comes back.
            App.Click(form, "btnViewPie_Click");
            App.Pump(() => !App.Get<BackgroundWorker>(form, "backgroundWorker1").IsBusy);
            Assert.False(grid.Visible);
            App.AddReading("U1", 5, day.AddDays(1).AddHours(8), 140, "PostBr");
            App.Click(form, "btnViewGrid_Click");

            Assert.True(grid.Visible);
            Assert.Equal(new[] { 2, 3, 5 }, CIds(grid));

            // Clicking Use on the second row (cId 3): the cell still holds true, so false is stored
            // for that row only, and every view must be rebuilt.
            int[] dirty = App.Get<int[]>(form, "viewDirty");
            Array.Clear(dirty, 0, dirty.Length);
            grid.CurrentCell = grid.Rows[1].Cells["cIsUsed"];
            App.Call(form, "dg1_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["cIsUsed"].Index, 1));
            Assert.Equal("3", App.One("select group_concat(cId) from dtRawData where cIsUsed = 0"));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, dirty);

            // Editing Other on the third row (cId 5) stores the note, its quotes included.
            grid.CurrentCell = grid.Rows[2].Cells["cOther"];
            grid.CurrentCell.Value = "O'Neil's note";
            Assert.Equal("5", App.One("select group_concat(cId) from dtRawData where cOther <> ''"));
            Assert.Equal("O'Neil's note", App.One("select cOther from dtRawData where cId = 5"));

            // Where the time separator is a dot, the grid still shows the interval, with no error.
            List<string> errors = new List<string>();
            App.AnswerMsg(DialogResult.OK, errors);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                App.Call(form, "LoadGrid");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Application.DoEvents();
            Assert.Empty(errors);
            Assert.Equal(new[] { 2, 3, 5 }, CIds(grid));
            form.Close();
        }

        [Fact]
        public void TestDataMakes150UsersOf500ReadingsTrackedByTheCurrentClocks()
        {
            App.FreshDatabase();
            DateTime day = new DateTime(2026, 12, 1);
            App.AddUser("U1", "Alice", true, day, day.AddDays(2), day);
            Form1 form = App.Start();
            // IDs are the hour's prefix and a suffix below 9999. With the first 500 suffixes taken,
            // some of the 150 draws almost surely hit one, and another suffix is drawn for it.
            string prefix = DateTime.Now.ToString("yyMMddHH");
            for (int i = 0; i < 500; i++)
                App.Exec("insert into dtUserInfo (UserID, Active) values (?, 'No')", prefix + i.ToString("0000"));

            App.Click(form, "menuTestgen_Click");

            Assert.Equal("651", App.One("select count(*) from dtUserInfo"));
            Assert.Equal("150", App.One("select count(distinct uUserid) from dtRawData where length(uUserid) = 12"));
            Assert.Equal("U1", App.One("select group_concat(UserID) from dtUserInfo where Active = 'Yes'"));
            // 150 users * 500 readings = 75000, none for U1.
            Assert.Equal("75000", App.One("select count(*) from dtRawData"));
            Assert.Equal("150", App.One("select count(*) from (select uUserid from dtRawData where uUserid <> 'U1' " +
                "group by uUserid having count(*) = 500)"));

            // Clocks 5/8/11/14/17/20/21 of U1, hours drawn from 0..22:
            // 0-4 BedTi, 5-7 PreBr, 8-10 PostBr, 11-13 PreLu, 14-16 PostLu, 17-19 PreDi, 20 PostDi, 21-22 BedTi.
            string[] byHour = { "BedTi", "BedTi", "BedTi", "BedTi", "BedTi", "PreBr", "PreBr", "PreBr",
                "PostBr", "PostBr", "PostBr", "PreLu", "PreLu", "PreLu", "PostLu", "PostLu", "PostLu",
                "PreDi", "PreDi", "PreDi", "PostDi", "BedTi", "BedTi" };
            DataTable pairs = App.Rows("select distinct datepart('h', uRealDateTime) as h, cTrack from dtRawData");
            // Each of the 23 hours (75000 draws) appears, with one track each.
            Assert.Equal(23, pairs.Rows.Count);
            foreach (DataRow r in pairs.Rows)
                Assert.Equal(byHour[Convert.ToInt32(r["h"])], r["cTrack"]);
            form.Close();
        }

        [Fact]
        public void ClosingSavesTheViewFlagsThatTheNextStartReads()
        {
            App.FreshDatabase();
            DateTime day = new DateTime(2026, 12, 1);
            App.AddUser("U1", "Alice", true, day, day.AddDays(2), day);
            App.AddUser("U2", "Bob", false, day, day.AddDays(2), day);
            Form1 form = App.Start();

            int[] pattern = { 1, 0, 1, 1, 0, 0, 1 };
            pattern.CopyTo(App.Get<int[]>(form, "viewDirty"), 0);
            form.Close();

            // Bits 0, 2, 3, 6: 1 + 4 + 8 + 64 = 77, for the current user only (U2 keeps 127).
            Assert.Equal("77", App.One("select DirtyValue from dtUserInfo where UserID = 'U1'"));
            Assert.Equal("127", App.One("select DirtyValue from dtUserInfo where UserID = 'U2'"));

            Form1 again = App.Start();
            Assert.Equal(pattern, App.Get<int[]>(again, "viewDirty"));
            again.Close();
        }
    }
}
