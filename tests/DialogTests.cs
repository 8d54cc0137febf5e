using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Report1.Tests
{
    /// <summary>
    /// The users, options and about box dialogs, each through the Form1 handler that shows
    /// its dialog, the dialog driven as a user does.
    /// </summary>
    public class DialogTests
    {
        static void Press(Form f, string button)
        {
            App.Get<Button>(f, button).PerformClick();
        }

        /// <summary>
        /// Selects the user whose list item starts with the name (none when not listed).
        /// </summary>
        static void Pick(Form f, string name)
        {
            ListBox list = App.Get<ListBox>(f, "lstUsers");
            list.SelectedIndex = list.FindString(name);
        }

        static string Text(Form1 form, string label)
        {
            return App.Get<Label>(form, label).Text;
        }

        [Fact]
        public void UsersAreAddedMadeCurrentSwitchedAndDeleted()
        {
            App.FreshDatabase();
            Form1 form = App.Start();
            DataGridView grid = App.Get<DataGridView>(form, "dg1");

            // Adding to an empty database: the new user is current and the main window loads them.
            App.Answer<FormUserList>(f =>
            {
                App.Get<TextBox>(f, "txtName").Text = " Alice ";
                Press(f, "btnAdd");
                Press(f, "btnClose");
            });
            App.Click(form, "btnUser_Click");
            Assert.Equal("1", App.One("select count(*) from dtUserInfo"));
            string alice = App.One("select UserID from dtUserInfo where Active = 'Yes' and UserName = 'Alice'");
            Assert.Equal(alice, App.Get<string>(form, "m_CurrentUserID"));
            Assert.EndsWith("Alice", form.Text);
            Assert.Equal("Alice", Text(form, "lbUserName"));
            Assert.True(grid.Visible);
            Assert.Equal(0, grid.Rows.Count);
            // A new user's interval is today..today, summary from today - 13 days, every view dirty.
            Assert.Equal(DateTime.Today, App.Get<DateTime>(form, "dtFrom"));
            Assert.Equal(DateTime.Today.AddDays(-13), App.Get<DateTime>(form, "dtStart"));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, App.Get<int[]>(form, "viewDirty"));

            DateTime day = new DateTime(2026, 12, 1);
            App.AddUser("U2", "Bob", false, day, day, day);
            App.AddReading(alice, 1, DateTime.Today.AddHours(9), 150, "PostBr");
            App.AddReading("U2", 1, day.AddHours(9), 120, "PostBr");

            // Switching to Bob stores Alice's flags at the switch: 1,0,1,0,0,1,0 = 1 + 4 + 32 = 37.
            int[] dirty = App.Get<int[]>(form, "viewDirty");
            Array.Copy(new[] { 1, 0, 1, 0, 0, 1, 0 }, dirty, 7);
            App.Answer<FormUserList>(f =>
            {
                Pick(f, "Bob");
                Press(f, "btnCurrent");
                Press(f, "btnClose");
            });
            App.Click(form, "btnUser_Click");
            Assert.Equal("U2", App.One("select group_concat(UserID) from dtUserInfo where Active = 'Yes'"));
            Assert.Equal("37", App.One("select DirtyValue from dtUserInfo where UserID = '" + alice + "'"));
            Assert.EndsWith("Bob", form.Text);
            Assert.Equal("Bob", Text(form, "lbUserName"));
            Assert.Equal(1, grid.Rows.Count);
            Assert.Equal("120", grid.Rows[0].Cells["cValue"].FormattedValue);
            // Bob's stored 127 is loaded as his flags.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, App.Get<int[]>(form, "viewDirty"));

            // Deleting Alice (answered Yes) removes her and her readings, and nothing of Bob's.
            App.Answer<FormUserList>(f =>
            {
                Pick(f, "Alice");
                Press(f, "btnDelete");
                Press(f, "btnClose");
            });
            App.AnswerMsg(DialogResult.Yes);
            App.Click(form, "btnUser_Click");
            Assert.Equal("U2", App.One("select group_concat(UserID) from dtUserInfo"));
            Assert.Equal("U2", App.One("select group_concat(uUserid) from dtRawData"));
            Assert.EndsWith("Bob", form.Text);
            form.Close();
        }

        [Fact]
        public void AnEmptyNameIsRefusedAndDeletingTheCurrentUserAsksFirst()
        {
            App.FreshDatabase();
            DateTime day = new DateTime(2026, 12, 1);
            App.AddUser("U1", "Alice", true, day, day, day);
            App.AddReading("U1", 1, day.AddHours(9), 150, "PostBr");
            Form1 form = App.Start();
            List<string> notices = new List<string>();
            string afterAdd = null, afterNo = null;

            App.Answer<FormUserList>(f =>
            {
                App.Get<TextBox>(f, "txtName").Text = "   ";
                Press(f, "btnAdd");
                afterAdd = App.One("select count(*) from dtUserInfo");
                Pick(f, "Alice");
                Press(f, "btnDelete");
                afterNo = App.One("select count(*) from dtUserInfo") + "," + App.One("select count(*) from dtRawData");
                Press(f, "btnDelete");
                Press(f, "btnClose");
            });
            App.AnswerMsg(DialogResult.OK, notices);
            App.AnswerMsg(DialogResult.No, notices);
            App.AnswerMsg(DialogResult.Yes);
            App.Click(form, "btnUser_Click");

            Assert.Equal(2, notices.Count);
            Assert.Contains("Please enter the user name.", notices[0]);
            Assert.Equal("1", afterAdd);
            Assert.Contains("Delete Alice", notices[1]);
            Assert.Equal("1,1", afterNo);
            // Yes: the current user and her reading are gone and the main window has no user.
            Assert.Equal("0,0", App.One("select count(*) from dtUserInfo") + "," + App.One("select count(*) from dtRawData"));
            Assert.EndsWith("No Current User", form.Text);
            Assert.Equal("", App.Get<string>(form, "m_CurrentUserID"));
            Assert.Equal(0, App.Get<DataGridView>(form, "dg1").Rows.Count);
            form.Close();
        }

        [Fact]
        public void OptionsReTrackOnAClockChangeAndShowMmol()
        {
            App.FreshDatabase();
            DateTime day = new DateTime(2026, 12, 1);
            App.AddUser("U1", "Alice", true, day, day.AddDays(2), day);
            App.AddUser("U2", "Bob", false, day, day.AddDays(2), day);
            App.AddReading("U1", 1, day.AddHours(8).AddMinutes(30), 144, "PostBr"); // 144 / 18 = 8.00 mmol/L
            App.AddReading("U1", 2, day.AddHours(9).AddMinutes(30), 180, "PostBr"); // 180 / 18 = 10.00
            App.AddReading("U2", 1, day.AddHours(8).AddMinutes(30), 90, "PostBr");
            Form1 form = App.Start();
            int[] dirty = App.Get<int[]>(form, "viewDirty");
            Array.Clear(dirty, 0, dirty.Length);

            App.Answer<FormOption>(f =>
            {
                App.Get<NumericUpDown>(f, "numPostbr").Value = 9;
                App.Get<ComboBox>(f, "cmbUnit").SelectedIndex = 1;
                Press(f, "btnOK");
            });
            App.Click(form, "menuOption_Click");

            // Clocks 5 / 9 / 11: 8:30 is in [5, 9) PreBr, 9:30 in [9, 11) PostBr; Bob is not re-tracked.
            Assert.Equal("PreBr,PostBr", App.One("select group_concat(cTrack) from (select cTrack from dtRawData " +
                "where uUserid = 'U1' order by cId)"));
            Assert.Equal("PostBr", App.One("select cTrack from dtRawData where uUserid = 'U2'"));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, dirty);
            Assert.Equal("9 mmol/L 5 11", App.One("select ClockPostbr || ' ' || Unit || ' ' || ClockPrebr || ' ' || ClockPrelu " +
                "from dtUserInfo where UserID = 'U1'"));
            Assert.Equal("8 mg/dL", App.One("select ClockPostbr || ' ' || Unit from dtUserInfo where UserID = 'U2'"));

            DataGridView grid = App.Get<DataGridView>(form, "dg1");
            Assert.True(grid.Columns["cMmolValue"].Visible);
            Assert.False(grid.Columns["cValue"].Visible);
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal(8.0, Convert.ToDouble(grid.Rows[0].Cells["cMmolValue"].Value));
            Assert.Equal(10.0, Convert.ToDouble(grid.Rows[1].Cells["cMmolValue"].Value));
            form.Close();
        }

        [Fact]
        public void AboutShowsTheOemAboutTitleAndTheMeterUsbVersion()
        {
            App.FreshDatabase();
            string res = Path.Combine(App.Dir, "res");
            string ini = Path.Combine(res, "vercontent.ini");
            Directory.CreateDirectory(res);
            File.WriteAllText(ini, "[ver]\napptitle=Meter Link\nabouttitle=About Meter Link\ncopyright=(c) Maker\n");
            try
            {
                Form1 form = App.Start();
                string shown = null;
                App.Answer<FormAbout>(f =>
                {
                    shown = f.Text + "|" + App.AllText(f);
                    Press(f, "btnOK");
                });
                App.Click(form, "menuAbout_Click");

                Assert.Equal("About Meter Link", form.m_Oem_AboutTitle);
                Assert.StartsWith("About Meter Link|", shown);
                Assert.Contains("\nAbout Meter Link\n", shown);
                Assert.Contains("(c) Maker", shown);
                string dll = App.Get<string>(form, "m_dllVersion");
                Assert.NotNull(dll);
                Assert.Contains("MeterUsb version: " + dll, shown);
                form.Close();
            }
            finally
            {
                File.Delete(ini);
            }
        }
    }
}
