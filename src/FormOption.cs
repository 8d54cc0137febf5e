/*
 * Edits the current user's report options. It loads them from the main form's properties into
 * pickers and spinners. On OK it compares the new values with the old ones to raise the main
 * form's reload and recalculation flags, then updates the user's dtUserInfo row through
 * FormUserList.Exec. Put lays the controls out in two columns, dates, unit and targets on the left
 * and clock hours on the right, and Num fixes each spinner's range and decimals. OK and Cancel
 * close the dialog through their DialogResult values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Report1
{
    /// <summary>
    /// The current user's options: date interval, summary start and days, unit, targets and
    /// the seven meal-time clock hours. OK saves them to the user's dtUserInfo row.
    /// </summary>
    public class FormOption : Form
    {
        private Form1 mainForm;
        private DateTimePicker dtpFrom;
        private DateTimePicker dtpTo;
        private DateTimePicker dtpStart;
        private NumericUpDown numDays;
        private ComboBox cmbUnit;
        private NumericUpDown numUnder;
        private NumericUpDown numPreMin;
        private NumericUpDown numPreMax;
        private NumericUpDown numPostMin;
        private NumericUpDown numPostMax;
        private NumericUpDown numPrebr;
        private NumericUpDown numPostbr;
        private NumericUpDown numPrelu;
        private NumericUpDown numPostlu;
        private NumericUpDown numPredi;
        private NumericUpDown numPostdi;
        private NumericUpDown numBedti;
        private Button btnOK;
        private Button btnCancel;

        public FormOption(Form1 mf)
        {
            mainForm = mf;
            InitializeComponent();
            dtpFrom.Value = mf.dtFrom;
            dtpTo.Value = mf.dtTo;
            dtpStart.Value = mf.dtStart;
            numDays.Value = mf.NumOfDays;
            // The compare ignores case, so "MMOL/L" selects index 1; any other unit, null
            // included, selects mg/dL at index 0.
            cmbUnit.SelectedIndex = string.Compare(mf.Unit, "mmol/L", true) == 0 ? 1 : 0;
            // NumericUpDown throws ArgumentOutOfRangeException for a Value outside
            // Minimum..Maximum, so stored targets must lie in 0..999 and clock hours in 0..23 for
            // the form to open.
            numUnder.Value = (decimal)mf.TarUnder;
            numPreMin.Value = (decimal)mf.TarPreMin;
            numPreMax.Value = (decimal)mf.TarPreMax;
            numPostMin.Value = (decimal)mf.TarPostMin;
            numPostMax.Value = (decimal)mf.TarPostMax;
            numPrebr.Value = mf.ClockPrebr;
            numPostbr.Value = mf.ClockPostbr;
            numPrelu.Value = mf.ClockPrelu;
            numPostlu.Value = mf.ClockPostlu;
            numPredi.Value = mf.ClockPredi;
            numPostdi.Value = mf.ClockPostdi;
            numBedti.Value = mf.ClockBedti;
        }

        /// <summary>
        /// Compares every value with the main form's, raising its flags (items 10 to 16 are the
        /// clock hours), then writes the row.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Form1 m = mainForm;
            // now and old are compared item by item, so they keep the same order; the order of now
            // also matches the ? marks of the update below, with UserID last for the where clause.
            object[] now = { dtpFrom.Value.Date, dtpTo.Value.Date, dtpStart.Value.Date, (int)numDays.Value, cmbUnit.Text,
                (double)numUnder.Value, (double)numPreMin.Value, (double)numPreMax.Value, (double)numPostMin.Value, (double)numPostMax.Value,
                (int)numPrebr.Value, (int)numPostbr.Value, (int)numPrelu.Value, (int)numPostlu.Value, (int)numPredi.Value,
                (int)numPostdi.Value, (int)numBedti.Value, m.m_CurrentUserID };
            object[] old = { m.dtFrom, m.dtTo, m.dtStart, m.NumOfDays, m.Unit,
                m.TarUnder, m.TarPreMin, m.TarPreMax, m.TarPostMin, m.TarPostMax,
                m.ClockPrebr, m.ClockPostbr, m.ClockPrelu, m.ClockPostlu, m.ClockPredi,
                m.ClockPostdi, m.ClockBedti, m.m_CurrentUserID };
            for (int i = 0; i < old.Length; i++)
            {
                // Object.Equals on boxed values needs the same type and value; the pickers give
                // only .Date, so an old date that carries a time of day counts as changed.
                if (!now[i].Equals(old[i]))
                {
                    m.bNeedReloadView = true;
                    // Changing only Bedtime (item 16) raises both flags, and changing only Unit
                    // (item 4) raises only bNeedReloadView; item 17, UserID, is the same in both
                    // arrays and never differs.
                    if (i >= 10)
                        m.bNeedReCalTrack = true;
                }
            }
            // Exec shows an OleDb error in a message box and returns normally, so the dialog still
            // closes with OK after a failed update.
            FormUserList.Exec("update dtUserInfo set DateIntervalFrom=?, DateIntervalTo=?, StartDate=?, NumberofDays=?, Unit=?,"
                + " TargetUnder=?, TargetPremealMin=?, TargetPremealMax=?, TargetPostmealMin=?, TargetPostmealMax=?,"
                + " ClockPrebr=?, ClockPostbr=?, ClockPrelu=?, ClockPostlu=?, ClockPredi=?, ClockPostdi=?, ClockBedti=?"
                + " where UserID=?", now);
        }

        private static NumericUpDown Num(int max, int decimals)
        {
            NumericUpDown n = new NumericUpDown();
            // Minimum stays at NumericUpDown's default of 0, so negative values cannot be entered.
            n.Maximum = max;
            n.DecimalPlaces = decimals;
            return n;
        }

        /// <summary>
        /// Adds the control with its caption to the left of it.
        /// </summary>
        private T Put<T>(T c, string caption, int x, int y) where T : Control
        {
            Label lb = new Label();
            lb.AutoSize = true;
            lb.Location = new Point(x, y + 3);
            lb.Text = caption;
            c.Location = new Point(x + 100, y);
            // x > 12 tells the right column (x 250) from the left one: right-hand controls are 60
            // wide and left-hand ones 110, with the caption at x and the control at x + 100.
            c.Width = x > 12 ? 60 : 110;
            Controls.Add(lb);
            Controls.Add(c);
            return c;
        }

        private void InitializeComponent()
        {
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            dtpFrom = Put(new DateTimePicker(), "Date from", 12, 12);
            dtpTo = Put(new DateTimePicker(), "Date to", 12, 40);
            dtpStart = Put(new DateTimePicker(), "Summary start", 12, 68);
            dtpFrom.Format = dtpTo.Format = dtpStart.Format = DateTimePickerFormat.Short;
            numDays = Put(Num(999, 0), "Number of days", 12, 96);
            cmbUnit = Put(new ComboBox(), "Unit", 12, 124);
            cmbUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbUnit.Items.AddRange(new object[] { "mg/dL", "mmol/L" });
            numUnder = Put(Num(999, 1), "Target under", 12, 152);
            numPreMin = Put(Num(999, 1), "Pre-meal min", 12, 180);
            numPreMax = Put(Num(999, 1), "Pre-meal max", 12, 208);
            numPostMin = Put(Num(999, 1), "Post-meal min", 12, 236);
            numPostMax = Put(Num(999, 1), "Post-meal max", 12, 264);
            numPrebr = Put(Num(23, 0), "Pre-breakfast", 250, 12);
            numPostbr = Put(Num(23, 0), "Post-breakfast", 250, 40);
            numPrelu = Put(Num(23, 0), "Pre-lunch", 250, 68);
            numPostlu = Put(Num(23, 0), "Post-lunch", 250, 96);
            numPredi = Put(Num(23, 0), "Pre-dinner", 250, 124);
            numPostdi = Put(Num(23, 0), "Post-dinner", 250, 152);
            numBedti = Put(Num(23, 0), "Bedtime", 250, 180);
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(250, 262);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.Text = "OK";
            btnOK.Click += new EventHandler(btnOK_Click);
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(335, 262);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.Text = "Cancel";
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(422, 297);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormOption";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Options";
            ResumeLayout(false);
        }
    }
}
