/*
 * Builds a modal message box from a title, a text, an icon choice and a button set, and maps each
 * button to a DialogResult so ShowDialog returns the one clicked. Yes/No and OK/Cancel use both
 * buttons. OK alone hides the second button and moves the first into its place. The two shorter
 * constructors use the information icon with the first button as default, and the shortest also
 * picks OK alone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Report1
{
    public enum MessageBtn { MsgBtn_Ok, MsgBtn_YesNo, MsgBtn_OkCancel }

    public enum MessageIcon { MsgIcon_Error, MsgIcon_Question, MsgIcon_Information }

    /// <summary>
    /// The program's message box: a title, a text, an icon and one or two buttons whose
    /// DialogResult ShowDialog returns.
    /// </summary>
    public class FormMsg : Form
    {
        private PictureBox picIcon;
        private Label lbText;
        private Button button1;
        private Button button2;

        public FormMsg(string title, string text)
            : this(title, text, MessageBtn.MsgBtn_Ok, MessageIcon.MsgIcon_Information, 1)
        {
        }

        public FormMsg(string title, string text, MessageBtn btn, MessageIcon icon)
            : this(title, text, btn, icon, 1)
        {
        }

        /// <summary>
        /// defaultButton 2 makes the second button the default (Enter and first focus); any
        /// other value, or a single button, makes it the first.
        /// </summary>
        public FormMsg(string title, string text, MessageBtn btn, MessageIcon icon, int defaultButton)
        {
            InitializeComponent();
            Text = title;
            lbText.Text = text;
            // Error and Question get their system icons; any other value, Information included,
            // gets the information icon.
            picIcon.Image = (icon == MessageIcon.MsgIcon_Error ? SystemIcons.Error
                : icon == MessageIcon.MsgIcon_Question ? SystemIcons.Question : SystemIcons.Information).ToBitmap();
            if (btn == MessageBtn.MsgBtn_YesNo)
            {
                SetButton(button1, "Yes", DialogResult.Yes);
                SetButton(button2, "No", DialogResult.No);
            }
            else
            {
                // MsgBtn_OkCancel and MsgBtn_Ok both land here; for MsgBtn_Ok the Cancel result on
                // button2 is set, but that button is hidden below.
                SetButton(button1, "OK", DialogResult.OK);
                SetButton(button2, "Cancel", DialogResult.Cancel);
            }
            if (btn == MessageBtn.MsgBtn_Ok)
            {
                // The single OK button takes the place of the second one, at the right.
                button2.Visible = false;
                button1.Location = button2.Location;
            }
            // The hidden button2 of MsgBtn_Ok can never be pressed, so the default falls back to
            // button1 whatever defaultButton says; MsgBtn_YesNo with 2 makes No the default.
            Button def = (defaultButton == 2 && btn != MessageBtn.MsgBtn_Ok) ? button2 : button1;
            AcceptButton = def;
            // Setting ActiveControl as well as AcceptButton gives the default button the first
            // focus, not only Enter.
            ActiveControl = def;
        }

        private static void SetButton(Button b, string text, DialogResult result)
        {
            b.Text = text;
            // Clicking a button whose DialogResult is set closes a modal form, and ShowDialog
            // returns that value, so the buttons need no click handlers.
            b.DialogResult = result;
        }

        private void InitializeComponent()
        {
            picIcon = new PictureBox();
            lbText = new Label();
            button1 = new Button();
            button2 = new Button();
            SuspendLayout();
            picIcon.Location = new Point(16, 16);
            picIcon.Name = "picIcon";
            picIcon.Size = new Size(32, 32);
            lbText.Location = new Point(60, 16);
            lbText.Name = "lbText";
            lbText.Size = new Size(284, 60);
            button1.Location = new Point(188, 86);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 0;
            button2.Location = new Point(269, 86);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            ClientSize = new Size(360, 121);
            Controls.Add(picIcon);
            Controls.Add(lbText);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormMsg";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
