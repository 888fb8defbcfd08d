/*
 * Shows the id to be confirmed with instructions, lets the user copy it to the clipboard, and
 * takes the confirmation code typed into a text box. Insert closes the form with DialogResult.OK
 * and Close closes it with Cancel; the caller reads Text2 after ShowDialog returns and does the
 * checking itself. The whole layout is built in setPanel from fixed pixel constants while the
 * constructor runs.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using storageUtils;
using storageUtils.Properties;

namespace confirmInstall.InstallerLib
{
    public class VerifyInstallDialog : Form
    {
        /// <summary>
        /// Instance initialisers run before the constructor body, so these texts are set before
        /// setPanel assigns them to controls.
        /// </summary>
        public readonly string STRING_SEND_CODE = LangTags.SendAppManufacturerFollowingCode+".";
        public readonly string STRING_ENTER_CODE = LangTags.InsertCodeToFieldAfterReceiving + ".\r\n" + LangTags.ThisWindowCanBeClosedWillPopUpWhenLaunchApp;
        public readonly string STRING_CLOSE = LangTags.Close;
        public readonly string STRING_COPY_TO_CLIPBOARD = LangTags.CopyToClipboard;
        public readonly string STRING_INSERT = LangTags.InsertCode;


        private Button closeBT;
        private Button copyBT;
        private Button insertBT;
        private Label text1LB;
        private Label idLB;
        private Label text2LB;
        
        private TextBox validatedNumTB;

        /// <summary>
        /// Holds the helper thread that copies to the clipboard when the click handler is not on an
        /// STA thread.
        /// </summary>
        private Thread th; 

        private string deviceId;

        /// <summary>
        /// Returns the raw text box contents; callers trim it before comparing.
        /// </summary>
        public string Text2 { get { return validatedNumTB.Text; } }

        /// <summary>
        /// SuspendLayout and ResumeLayout bracket control creation so layout runs once after all
        /// controls are added.
        /// </summary>
        public VerifyInstallDialog(string deviceId)
        {
            SuspendLayout();
            this.deviceId = deviceId;
            setPanel();
            ResumeLayout();
        }

        private void setPanel()
        {
            const int left = 5;
            const int buttonLeft = 350;
            const int buttonWidth = 100;
            const int heigth = 50;
            const int bigWidth = 300;
            const int bigHeigth = 50;
            const int vDist = 10;
            Font fontDeviceId = new Font("",14,FontStyle.Regular);
            // Form size works out to 500 by 300: width 100 + 300 + 100, height 3 × (50 + 50).
            Size = new Size(buttonWidth + bigWidth + 100, (3 * (heigth + bigHeigth)));
            BackColor = Color.LightYellow;
            closeBT = new Button();
            closeBT.Text = STRING_CLOSE;
            closeBT.Left = buttonLeft;
            // Location overrides the Left set just above; the button column sits at x 350, and
            // Close takes y 5.
            closeBT.Location = new Point(buttonLeft, left);
            closeBT.Size = new Size(buttonWidth, heigth);
            closeBT.BackColor = Color.IndianRed;
            closeBT.Click += closeBT_Click;
            
            copyBT = new Button();
            copyBT.Text = STRING_COPY_TO_CLIPBOARD;
            // Rows are 60 pixels apart (height 50 + gap 10): Copy is at y 65, next to the id
            // label.
            copyBT.Location = new Point(buttonLeft, left + heigth + vDist);
            copyBT.Size = new Size(buttonWidth, heigth);
            copyBT.BackColor = Color.LightGray;
            copyBT.Click += copyBT_Click;
            
            insertBT = new Button();
            insertBT.Text = STRING_INSERT;
            insertBT.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // Insert lands at y 5 + 3 × 60 = 185, the same row as the text box, leaving the 125
            // row beside the second label empty.
            insertBT.Location = new Point(buttonLeft, left + (3 * (heigth + vDist)));
            insertBT.Size = new Size(buttonWidth, heigth);
            insertBT.BackColor = Color.LightGreen;
            insertBT.Click += insertBT_Click;
            
            //labels
            text1LB = new Label();
            text1LB.Text = STRING_SEND_CODE;
            text1LB.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            text1LB.TextAlign = ContentAlignment.BottomCenter;
            text1LB.Location = new Point(left, left);
            text1LB.Size = new Size(bigWidth, bigHeigth);

            idLB = new Label();
            idLB.Text = deviceId;
            idLB.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            idLB.TextAlign = ContentAlignment.MiddleCenter;
            idLB.Location = new Point(left, left + heigth + vDist);
            idLB.BackColor = Color.Lavender;
            idLB.Font = fontDeviceId;
            idLB.Size = new Size(bigWidth, bigHeigth);

            text2LB = new Label();
            text2LB.Text = STRING_ENTER_CODE;
            text2LB.Left = left;
            // The second label sits at y 125, the row between the id label and the text box.
            text2LB.Location = new Point(left, left + (2 * (heigth + vDist)));
            text2LB.Size = new Size(bigWidth, bigHeigth);
            text2LB.TextAlign = ContentAlignment.BottomCenter;

            validatedNumTB = new TextBox();
            validatedNumTB.Left = left;
            validatedNumTB.Location = new Point(left, left + (3 * (heigth + vDist)));
            validatedNumTB.Width = bigWidth;

            this.Controls.Add(text2LB);
            this.Controls.Add(idLB);
            this.Controls.Add(text1LB);
            this.Controls.Add(insertBT);
            this.Controls.Add(copyBT);
            this.Controls.Add(closeBT);
            this.Controls.Add(validatedNumTB);            
        }

        private void closeBT_Click(Object obj, EventArgs ea)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The clipboard needs an STA thread, so from any other apartment the copy is handed to a
        /// new STA thread instead of being done here.
        /// </summary>
        private void copyBT_Click(Object obj, EventArgs ea)
        {
            ApartmentState threadState = Thread.CurrentThread.GetApartmentState();
            if (threadState != ApartmentState.STA) { setClipboar_STA(); return; }
            Clipboard.SetText(deviceId);
        }

        /// <summary>
        /// Any earlier copy thread is aborted before a new one starts, so th refers to at most one
        /// copy thread.
        /// </summary>
        private void setClipboar_STA()
        {
            if (th != null)       { th.Abort(); }
            th = new Thread(new ThreadStart(this.copySTA));
            // The STA apartment comes from this setting; STAThread on copySTA only takes effect on
            // a program entry point.
            th.ApartmentState = ApartmentState.STA;
            th.Start();
        }

        [STAThread]
        private void copySTA()
        {
            Clipboard.SetDataObject(deviceId);
            Thread.CurrentThread.Join();
        }

        /// <summary>
        /// Only closes the form with OK; the entered code is checked by the caller, not here.
        /// </summary>
        private void insertBT_Click(Object obj, EventArgs ea)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
