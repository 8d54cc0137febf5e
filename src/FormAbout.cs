/*
 * Builds a fixed dialog of a logo, four stacked labels and an OK button, then fills it from
 * Form1's fields; the labels exist only once InitializeComponent has run, so it comes first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Report1
{
    /// <summary>
    /// The about box: the OEM about title, copyright and logo, the program's version and the
    /// MeterUsb library's version.
    /// </summary>
    public class FormAbout : Form
    {
        private PictureBox picLogo;
        private Label lbTitle;
        private Label lbCopyright;
        private Label lbVersion;
        private Label lbDllVersion;
        private Button btnOK;

        public FormAbout(Form1 mf)
        {
            InitializeComponent();
            Text = mf.m_Oem_AboutTitle;
            lbTitle.Text = mf.m_Oem_AboutTitle;
            lbCopyright.Text = mf.m_Oem_Copyright;
            picLogo.Image = mf.m_Oem_ImageLogo;
            lbVersion.Text = "Version " + Application.ProductVersion;
            // A null m_dllVersion reads as "not available".
            lbDllVersion.Text = "MeterUsb version: " + (mf.m_dllVersion ?? "not available");
        }

        private Label AddLabel(int y)
        {
            Label lb = new Label();
            // Callers step y by 32, leaving 2 pixels between the 30-pixel labels.
            lb.Location = new Point(126, y);
            lb.Size = new Size(282, 30);
            Controls.Add(lb);
            return lb;
        }

        private void InitializeComponent()
        {
            picLogo = new PictureBox();
            btnOK = new Button();
            SuspendLayout();
            lbTitle = AddLabel(12);
            lbTitle.Name = "lbTitle";
            lbCopyright = AddLabel(44);
            lbCopyright.Name = "lbCopyright";
            lbVersion = AddLabel(76);
            lbVersion.Name = "lbVersion";
            lbDllVersion = AddLabel(108);
            lbDllVersion.Name = "lbDllVersion";
            picLogo.Location = new Point(12, 12);
            picLogo.Name = "picLogo";
            picLogo.Size = new Size(100, 100);
            picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(333, 150);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.Text = "OK";
            AcceptButton = btnOK;
            ClientSize = new Size(420, 185);
            Controls.Add(picLogo);
            Controls.Add(btnOK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormAbout";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
