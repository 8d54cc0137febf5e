/*
 * Shows a meter download: the meter type, the last and current record index, a percentage and a
 * progress bar, with one button that starts the download through the main form's StartLoad. Every
 * public setter wraps its change in Run, so a worker calling it reaches the controls on the
 * dialog's thread. StopCopyData fills the bar and closes the dialog. FormLoad_FormClosing then
 * puts the button text, control box and cursor back, so the next showing starts again at Download.
 */
namespace Report1
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The download dialog. Form1 creates it once and shows it again for every download. The
    /// setters are called from the download worker, so each runs on the dialog's own thread.
    /// </summary>
    public class FormLoad : Form
    {
        public Form1 mainForm;
        private Label lbMeterType;
        private Label label2;
        private Label label3;
        private Label label4;
        private ProgressBar progressBar1;
        private Button button1;

        public FormLoad(Form1 mf)
        {
            this.mainForm = mf;
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lbMeterType = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.progressBar1 = new ProgressBar();
            this.button1 = new Button();
            base.SuspendLayout();
            this.lbMeterType.Location = new Point(12, 12);
            this.lbMeterType.Size = new Size(300, 20);
            this.lbMeterType.Text = "Meter:";
            this.label2.Location = new Point(12, 36);
            this.label2.Size = new Size(300, 20);
            this.label2.Text = "Last index:";
            this.label3.Location = new Point(12, 60);
            this.label3.Size = new Size(300, 20);
            this.label3.Text = "Current index: 0";
            this.label4.Location = new Point(12, 84);
            this.label4.Size = new Size(300, 20);
            this.label4.Text = "Progress: 0%";
            this.progressBar1.Location = new Point(12, 108);
            this.progressBar1.Size = new Size(300, 20);
            this.button1.Location = new Point(212, 140);
            this.button1.Size = new Size(100, 26);
            this.button1.Text = "Download";
            this.button1.Click += new EventHandler(this.button1_Click);
            base.ClientSize = new Size(324, 178);
            base.Controls.Add(this.lbMeterType);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.progressBar1);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormLoad";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Download";
            base.FormClosing += new FormClosingEventHandler(this.FormLoad_FormClosing);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Runs m on the dialog's thread.
        /// </summary>
        private void Run(MethodInvoker m)
        {
            // Invoke blocks the calling worker until the delegate has run, so calls from one
            // worker take effect in the order they were made.
            if (this.InvokeRequired)
            {
                this.Invoke(m);
            }
            else
            {
                m();
            }
        }

        public void label2_set(int index)
        {
            this.Run(delegate { this.label2.Text = "Last index: " + index; });
        }

        public void label2_new_set(int count)
        {
            this.Run(delegate { this.label2.Text = "New records: " + count; });
        }

        public void label3_set(int index)
        {
            this.Run(delegate { this.label3.Text = "Current index: " + index; });
        }

        public void label4_set(int percent)
        {
            this.Run(delegate { this.label4.Text = "Progress: " + percent + "%"; });
        }

        public void maximum_set(int max)
        {
            this.Run(delegate { this.progressBar1.Maximum = max; });
        }

        public void progressBar1_set(int value)
        {
            // ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum..Maximum,
            // so maximum_set has to set a large enough bound before the values it must hold
            // arrive.
            this.Run(delegate { this.progressBar1.Value = value; });
        }

        public void lbMeterType_set(string type)
        {
            this.Run(delegate { this.lbMeterType.Text = "Meter: " + type; });
        }

        public void button1_enable(bool enable)
        {
            this.Run(delegate { this.button1.Enabled = enable; });
        }

        public void ButtonTxt_set(string text)
        {
            this.Run(delegate { this.button1.Text = text; });
        }

        public void Cursor_set(Cursor cursor)
        {
            this.Run(delegate { this.Cursor = cursor; });
        }

        public void StartCopyData()
        {
            this.Run(delegate { this.label4.Text = "Saving records..."; });
        }

        public void StopCopyData()
        {
            this.Run(delegate
            {
                // Filling the bar to Maximum shows completion even when the last progress value
                // fell short; Close then runs FormLoad_FormClosing.
                this.progressBar1.Value = this.progressBar1.Maximum;
                this.label4.Text = "Done";
                this.Close();
            });
        }

        /// <summary>
        /// Download starts the meter download, which the dialog cannot be closed during (the
        /// worker would be left setting a closed dialog); a button set to "Close" closes it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The && short-circuits, so StartLoad is called only when the text is not "Close"; a
            // StartLoad result other than 1 closes the dialog at once instead of locking it.
            if (this.button1.Text != "Close" && this.mainForm.StartLoad() == 1)
            {
                this.button1.Enabled = false;
                this.ControlBox = false;
                this.Cursor = Cursors.WaitCursor;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// The dialog is only hidden; it is left ready for the next download.
        /// </summary>
        private void FormLoad_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Putting the text, control box and cursor back here covers every way the dialog
            // closes, including the Close in StopCopyData.
            this.button1.Text = "Download";
            this.ControlBox = true;
            this.Cursor = Cursors.Default;
        }
    }
}
