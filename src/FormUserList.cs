/*
 * Manages the people stored in dtUserInfo. It lists them by name, shows the selected row's details
 * and photo, and adds, saves, deletes, sets the photo of, or makes current the selected user,
 * running each statement through Exec. Every change reloads the list through LoadUsers, which
 * keeps the list items and the users table aligned row for row; ShowSelected then refills the
 * fields. A change that can alter the main view sets the main form's bNeedReloadView. Before a
 * user is made current, the main form's SaveDirtyValue runs.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Report1.DataClass;

namespace Report1
{
    /// <summary>
    /// The users of dtUserInfo: add, edit, delete, photo and which one is current. Form1
    /// reloads the current user after the dialog closes.
    /// </summary>
    public class FormUserList : Form
    {
        private Form1 mainForm;
        private DataTable users;
        private ListBox lstUsers;
        private TextBox txtName;
        private ComboBox cmbSex;
        private NumericUpDown numAge;
        private TextBox txtAddress;
        private TextBox txtTelephone;
        private PictureBox picPhoto;
        private Button btnAdd;
        private Button btnSave;
        private Button btnDelete;
        private Button btnCurrent;
        private Button btnPhoto;
        private Button btnClose;

        public FormUserList(Form1 mf)
        {
            mainForm = mf;
            InitializeComponent();
            LoadUsers(mf.m_CurrentUserID);
        }

        /// <summary>
        /// Runs one statement whose ? marks take the values in order.
        /// </summary>
        internal static void Exec(string sql, params object[] values)
        {
            // Each statement opens its own connection, and finally closes it even when the
            // statement throws; only OleDbException is caught and shown, other exceptions still
            // propagate after the close.
            OleDbConnection conn = new OleDbConnection(dataQuery.source);
            try
            {
                conn.Open();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                foreach (object v in values)
                {
                    // OleDb binds parameters by position, not by name, so each one is named "?"
                    // and the values must come in the order of the ? marks.
                    cmd.Parameters.AddWithValue("?", v);
                }
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException ex)
            {
                new FormMsg("Error", ex.Message, MessageBtn.MsgBtn_Ok, MessageIcon.MsgIcon_Error).ShowDialog();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Item i of the list is row i of users; the item of selectID is selected.
        /// </summary>
        private void LoadUsers(string selectID)
        {
            DataSet ds = new dataQuery().getDataSet("s1", "select * from dtUserInfo order by UserName");
            lstUsers.Items.Clear();
            // With no table returned the list stays empty, so Selected gives null and no field is
            // refilled.
            if (ds.Tables.Count == 0)
                return;
            users = ds.Tables[0];
            foreach (DataRow r in users.Rows)
            {
                lstUsers.Items.Add(r["UserName"] + "   (" + r["UserID"] + ")" + (r["Active"].ToString() == "Yes" ? "   current" : ""));
                // If no row matches selectID, as with null after a delete, nothing is selected and
                // the fields keep their previous text.
                if (r["UserID"].ToString() == selectID)
                    lstUsers.SelectedIndex = lstUsers.Items.Count - 1;
            }
            ShowSelected();
        }

        private DataRow Selected()
        {
            // Item i is row i only because the list is filled in row order and not sorted; the
            // match holds until the next LoadUsers.
            return lstUsers.SelectedIndex < 0 ? null : users.Rows[lstUsers.SelectedIndex];
        }

        private void ShowSelected()
        {
            DataRow r = Selected();
            if (r == null)
                return;
            int age;
            txtName.Text = r["UserName"].ToString();
            cmbSex.Text = r["UserSex"].ToString();
            // An empty or non-numeric age leaves age at 0; a stored age must lie in 0..150,
            // numAge's range, or setting Value throws.
            int.TryParse(r["UserAge"].ToString(), out age);
            numAge.Value = age;
            txtAddress.Text = r["UserAddress"].ToString();
            txtTelephone.Text = r["UserTelephone"].ToString();
            // A DBNull photo fails the as cast and gives null, which clears the picture box.
            byte[] photo = r["Photo"] as byte[];
            picPhoto.Image = (photo != null && photo.Length > 0) ? Image.FromStream(new MemoryStream(photo)) : null;
        }

        private void lstUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSelected();
        }

        private bool NameMissing()
        {
            if (txtName.Text.Trim() != "")
                return false;
            new FormMsg("Notice", "Please enter the user name.").ShowDialog();
            return true;
        }

        /// <summary>
        /// Adds the user typed into the fields with menuTestgen's defaults and an ID made as it
        /// makes one, and makes it current.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (NameMissing())
                return;
            Random rnd = new Random();
            string id;
            do
            {
                // The ID is the hour stamp yyMMddHH followed by four digits from Next(9999), 0000
                // to 9998; a draw of 42 appends "0042". The loop draws again while
                // IsDuplicateUserID reports the ID as taken.
                id = DateTime.Now.ToString("yyMMddHH") + rnd.Next(9999).ToString("0000");
            } while (mainForm.IsDuplicateUserID(id));
            DateTime today = DateTime.Today;
            // Only the first nine ? marks take values; the rest are fixed defaults in the SQL.
            // With 14 days and a start 13 days back, the summary runs from today - 13 through
            // today, exactly 14 days.
            Exec("insert into dtUserInfo (UserID, UserName, UserSex, UserAge, UserAddress, UserTelephone, DateIntervalFrom,"
                + " DateIntervalTo, StartDate, NumberofDays, Unit, TargetUnder, TargetPremealMin, TargetPremealMax, TargetPostmealMin,"
                + " TargetPostmealMax, ClockPrebr, ClockPostbr, ClockPrelu, ClockPostlu, ClockPredi, ClockPostdi, ClockBedti, Active,"
                + " DirtyValue, PortNumber) values (?, ?, ?, ?, ?, ?, ?, ?, ?, 14, 'mg/dL', 70, 70, 120, 120, 180, 5, 8, 11, 14, 17, 20, 21, 'No', 127, 0)",
                id, txtName.Text.Trim(), cmbSex.Text, (int)numAge.Value, txtAddress.Text, txtTelephone.Text,
                today, today, today.AddDays(-13));
            // MakeCurrent also reloads the list with the new user selected.
            MakeCurrent(id);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            DataRow r = Selected();
            if (r == null || NameMissing())
                return;
            Exec("update dtUserInfo set UserName=?, UserSex=?, UserAge=?, UserAddress=?, UserTelephone=? where UserID=?",
                txtName.Text.Trim(), cmbSex.Text, (int)numAge.Value, txtAddress.Text, txtTelephone.Text, r["UserID"]);
            LoadUsers(r["UserID"].ToString());
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            DataRow r = Selected();
            // Default button 2 makes No the default, so pressing Enter does not delete.
            if (r == null || new FormMsg("Question", "Delete " + r["UserName"] + " and all the readings of this user?",
                MessageBtn.MsgBtn_YesNo, MessageIcon.MsgIcon_Question, 2).ShowDialog() != DialogResult.Yes)
                return;
            // The user's readings in dtRawData, keyed by uUserid, are removed first, then the user
            // row itself.
            Exec("delete from dtRawData where uUserid=?", r["UserID"]);
            Exec("delete from dtUserInfo where UserID=?", r["UserID"]);
            // Only removing the current user changes the main view, so only then is the flag
            // raised.
            if (r["Active"].ToString() == "Yes")
                mainForm.bNeedReloadView = true;
            LoadUsers(null);
        }

        private void btnCurrent_Click(object sender, EventArgs e)
        {
            DataRow r = Selected();
            if (r != null)
                MakeCurrent(r["UserID"].ToString());
        }

        /// <summary>
        /// The flags of the user who was current are saved before another becomes current.
        /// </summary>
        private void MakeCurrent(string id)
        {
            mainForm.SaveDirtyValue();
            // Clearing Active on every row before setting it on one leaves at most one user marked
            // "Yes".
            new dataQuery().updateSQL("update dtUserInfo set Active='No'");
            Exec("update dtUserInfo set Active='Yes' where UserID=?", id);
            mainForm.bNeedReloadView = true;
            LoadUsers(id);
        }

        private void btnPhoto_Click(object sender, EventArgs e)
        {
            if (Selected() == null)
                return;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Pictures|*.bmp;*.jpg;*.jpeg;*.png;*.gif|All files|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
                SetPhoto(dlg.FileName);
        }

        /// <summary>
        /// Stores the file's bytes as the selected user's photo, once they read as a picture.
        /// </summary>
        private void SetPhoto(string file)
        {
            DataRow r = Selected();
            byte[] photo = File.ReadAllBytes(file);
            try
            {
                // Image.FromStream throws ArgumentException for bytes that are not a picture; the
                // decoded image serves only as this check, so it is disposed at once and the raw
                // bytes are what gets stored.
                Image.FromStream(new MemoryStream(photo)).Dispose();
            }
            catch (ArgumentException)
            {
                new FormMsg("Notice", "The file is not a picture.").ShowDialog();
                return;
            }
            Exec("update dtUserInfo set Photo=? where UserID=?", photo, r["UserID"]);
            LoadUsers(r["UserID"].ToString());
        }

        private T Put<T>(T c, string caption, int y) where T : Control
        {
            Label lb = new Label();
            lb.AutoSize = true;
            // Every caption goes at x 330 and every control at x 410, 150 wide, so the fields form
            // one column at the given y values.
            lb.Location = new Point(330, y + 3);
            lb.Text = caption;
            c.Location = new Point(410, y);
            c.Width = 150;
            Controls.Add(lb);
            Controls.Add(c);
            return c;
        }

        private void AddButton(Button b, string text, int x, EventHandler click)
        {
            b.Location = new Point(x, 290);
            b.Size = new Size(84, 23);
            b.Text = text;
            // Adding a null handler does nothing; the Close button relies on this and closes the
            // dialog through its DialogResult, OK, instead.
            b.Click += click;
            Controls.Add(b);
        }

        private void InitializeComponent()
        {
            lstUsers = new ListBox();
            picPhoto = new PictureBox();
            btnAdd = new Button();
            btnSave = new Button();
            btnDelete = new Button();
            btnCurrent = new Button();
            btnPhoto = new Button();
            btnClose = new Button();
            SuspendLayout();
            lstUsers.Location = new Point(12, 12);
            lstUsers.Name = "lstUsers";
            lstUsers.Size = new Size(306, 266);
            lstUsers.SelectedIndexChanged += new EventHandler(lstUsers_SelectedIndexChanged);
            Controls.Add(lstUsers);
            txtName = Put(new TextBox(), "Name", 12);
            cmbSex = Put(new ComboBox(), "Sex", 40);
            cmbSex.Items.AddRange(new object[] { "Male", "Female" });
            numAge = Put(new NumericUpDown(), "Age", 68);
            numAge.Maximum = 150;
            txtAddress = Put(new TextBox(), "Address", 96);
            txtTelephone = Put(new TextBox(), "Telephone", 124);
            picPhoto.BorderStyle = BorderStyle.FixedSingle;
            picPhoto.Location = new Point(410, 158);
            picPhoto.Name = "picPhoto";
            picPhoto.Size = new Size(120, 120);
            picPhoto.SizeMode = PictureBoxSizeMode.Zoom;
            Controls.Add(picPhoto);
            AddButton(btnAdd, "Add", 12, btnAdd_Click);
            AddButton(btnSave, "Save", 102, btnSave_Click);
            AddButton(btnDelete, "Delete", 192, btnDelete_Click);
            AddButton(btnCurrent, "Set Current", 282, btnCurrent_Click);
            AddButton(btnPhoto, "Photo...", 372, btnPhoto_Click);
            AddButton(btnClose, "Close", 476, null);
            btnClose.DialogResult = DialogResult.OK;
            CancelButton = btnClose;
            ClientSize = new Size(572, 325);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormUserList";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Users";
            ResumeLayout(false);
        }
    }
}
