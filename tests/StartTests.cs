/*
 * Two xunit tests rebuild the database, seed users and readings through App helpers, start the
 * main form, and check its title and the dg1 grid.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace Report1.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheActiveUserAndTheirReadingsInCIdOrder()
        {
            App.FreshDatabase();
            DateTime day = new DateTime(2026, 12, 1);
            App.AddUser("U1", "Alice", true, day, day.AddDays(2), day);
            App.AddUser("U2", "Bob", false, day, day.AddDays(2), day);
            // Readings are added out of cId order, so the loop below shows that the grid sorts
            // them rather than keeping insertion order.
            App.AddReading("U1", 2, day.AddHours(9), 140, "PostBr");
            App.AddReading("U1", 1, day.AddHours(6), 100, "PreBr");
            App.AddReading("U1", 3, day.AddDays(1).AddHours(12), 160, "PreLu");
            App.AddReading("U2", 1, day.AddHours(7), 90, "PreBr");
            // Only three rows are expected, so this reading, dated after the day.AddDays(2) passed
            // for U1, must not be shown.
            App.AddReading("U1", 4, day.AddDays(5), 200, "BedTi");

            Form1 form = App.Start();

            Assert.EndsWith("Alice", form.Text);
            DataGridView grid = App.Get<DataGridView>(form, "dg1");
            Assert.True(grid.Visible);
            Assert.Equal(3, grid.Rows.Count);
            for (int i = 0; i < 3; i++)
                Assert.Equal(i + 1, Convert.ToInt32(grid.Rows[i].Cells["cId"].Value));
            // Row 0 holds cId 1, which was seeded with value 100.
            Assert.Equal("100", grid.Rows[0].Cells["cValue"].FormattedValue);
            form.Close();
        }

        [Fact]
        public void StartWithoutActiveUserSaysSo()
        {
            App.FreshDatabase();
            Form1 form = App.Start();

            Assert.EndsWith("No Current User", form.Text);
            // With no active user, no readings are listed.
            Assert.Equal(0, App.Get<DataGridView>(form, "dg1").Rows.Count);
            form.Close();
        }
    }
}
