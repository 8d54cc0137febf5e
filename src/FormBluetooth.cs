/*
 * Lets the user pick one of the main form's Bluetooth COM ports, or all of them, then passes the
 * choice to the main form through m_nSpecialCommIndex and calls StartQueryBTComm. The list is
 * rebuilt from m_BTComs each time the form becomes visible. The two public setters let other
 * threads change the status label and the second button's text. While that button reads "Cancel",
 * it stops the query instead of closing the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Report1
{
    /// <summary>
    /// Lists the Bluetooth COM ports the main form found, plus "all", and starts the meter query
    /// on the chosen one. Form1 creates it once and shows it again for every query.
    /// </summary>
    public class FormBluetooth : Form
    {
        private Form1 mainForm;
        private ListBox lstPorts;
        private Label lbStatus;
        private Button btnQuery;
        private Button button2;

        public FormBluetooth(Form1 mf)
        {
            mainForm = mf;
            InitializeComponent();
        }

        public void lbStatus_set(string s)
        {
            // Controls may only be changed on the thread that created them, so a call from another
            // thread re-invokes the same setter there; Invoke blocks until it has run.
            if (InvokeRequired)
            {
                Invoke(new Action<string>(lbStatus_set), s);
                return;
            }
            lbStatus.Text = s;
        }

        public void button2_set(string s)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(button2_set), s);
                return;
            }
            button2.Text = s;
        }

        /// <summary>
        /// The ports are only known when the form is shown, so the list is filled then.
        /// </summary>
        private void FormBluetooth_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible)
                return;
            lstPorts.Items.Clear();
            // Only the first m_nBTTotalCom entries of m_BTComs are listed; with a count of 2 and
            // ports 3 and 7 the list is "COM3", "COM7", "all", and "all" starts selected.
            for (int i = 0; i < mainForm.m_nBTTotalCom; i++)
            {
                lstPorts.Items.Add("COM" + mainForm.m_BTComs[i].ToString());
            }
            lstPorts.Items.Add("all");
            lstPorts.SelectedIndex = lstPorts.Items.Count - 1;
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            // "all" is the last item and, like no selection, means -1.
            int i = lstPorts.SelectedIndex;
            // With two ports, index 1 stays 1 and index 2 ("all") becomes -1; m_nBTCurCom is set
            // back to 0 for every new query before StartQueryBTComm runs.
            mainForm.m_nSpecialCommIndex = i < mainForm.m_nBTTotalCom ? i : -1;
            mainForm.m_nBTCurCom = 0;
            mainForm.StartQueryBTComm();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The text tested here is set from outside through button2_set; any text other than
            // "Cancel" closes the form.
            if (button2.Text == "Cancel")
                mainForm.StopQueryBTComm();
            else
                Close();
        }

        private void InitializeComponent()
        {
            lstPorts = new ListBox();
            lbStatus = new Label();
            btnQuery = new Button();
            button2 = new Button();
            SuspendLayout();
            lstPorts.Location = new Point(12, 12);
            lstPorts.Name = "lstPorts";
            lstPorts.Size = new Size(150, 108);
            lbStatus.Location = new Point(12, 128);
            lbStatus.Name = "lbStatus";
            lbStatus.Size = new Size(256, 20);
            btnQuery.Location = new Point(176, 12);
            btnQuery.Name = "btnQuery";
            btnQuery.Size = new Size(92, 23);
            btnQuery.Text = "Query";
            btnQuery.Click += new EventHandler(btnQuery_Click);
            button2.Location = new Point(176, 41);
            button2.Name = "button2";
            button2.Size = new Size(92, 23);
            button2.Text = "Close";
            button2.Click += new EventHandler(button2_Click);
            ClientSize = new Size(280, 156);
            Controls.Add(lstPorts);
            Controls.Add(lbStatus);
            Controls.Add(btnQuery);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormBluetooth";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Bluetooth";
            VisibleChanged += new EventHandler(FormBluetooth_VisibleChanged);
            ResumeLayout(false);
        }
    }
}
