/*
 * Asks how to handle a duplicate address through four buttons in a two-by-two grid: overwrite on
 * the left, skip on the right, the single choice on the top row and the "all" variant below it.
 * Each click sets DialogResult (Yes for overwrite, No for skip) and closes the form. The two "all"
 * buttons first set AddAddress_overwrite or AddAddress_skip on AppControl.InstanceAC, so that
 * choice outlives the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using storageUtils;
using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;

namespace app_manageML.dataAndGUI
{
    class AddAddressDuplicateDialog : Form
    {
        Button overwriteBT, overwriteAllBT, skipBT, skipAllBT, cancelBT;
        String deviceId;
        public AddAddressDuplicateDialog()
        {
            // Layout is suspended while setPanel creates and adds the buttons, so the form lays
            // them out once, on ResumeLayout.
            this.SuspendLayout();
            setPanel();
            this.ResumeLayout();
        }
        private void setPanel()
        {

            int leftX1 = 5, leftX2 = 350;
            int topY = 5, buttonWidth = 300;
            int height = 50;
            int marginHeight = 50;
            int dist = 10;
            Font f1 = new Font("", 14, FontStyle.Regular);
            // The form is 300 + 300 + 100 = 700 wide and 3 * (50 + 50) = 300 high, which leaves
            // room to the right of the second column (x 350 to 650).
            Size = new Size(buttonWidth + buttonWidth + 100, 3 * (height + marginHeight));
            BackColor = Color.LightYellow;

            overwriteBT = new Button();
            overwriteBT.Text = AppContext.STRING_OVERWRITE;
            overwriteBT.Location = new Point(leftX1, topY);
            overwriteBT.Size = new Size(buttonWidth, height);
            overwriteBT.BackColor = Color.IndianRed;
            overwriteBT.Click += overwriteBT_Click;

            overwriteAllBT = new Button();
            overwriteAllBT.Text = AppContext.STRING_OVERWRITE_ALL;
            // The second row starts at 5 + 50 + 10 = 65, which is one button height plus a 10
            // pixel gap below the first row.
            overwriteAllBT.Location = new Point(leftX1, topY + height + dist);
            overwriteAllBT.Size = new Size(buttonWidth, height);
            overwriteAllBT.BackColor = Color.IndianRed;
            overwriteAllBT.Click += overwriteAllBT_Click;
            skipBT = new Button();
            skipBT.Text = AppContext.STRING_SKIP;
            skipBT.Location = new Point(leftX2, topY);
            skipBT.Size = new Size(buttonWidth, height);
            skipBT.BackColor = Color.IndianRed;
            skipBT.Click += skipBT_Click;

            skipAllBT = new Button();
            skipAllBT.Text = AppContext.STRING_SKIP_ALL;
            skipAllBT.Location = new Point(leftX2, topY + height + dist);
            skipAllBT.Size = new Size(buttonWidth, height);
            skipAllBT.BackColor = Color.IndianRed;
            skipAllBT.Click += skipAllBT_Click;

            Controls.Add(overwriteBT);
            Controls.Add(overwriteAllBT);
            Controls.Add(skipBT);
            Controls.Add(skipAllBT);

        }
        private void overwriteBT_Click(Object obj, EventArgs ea)
        {
            // The caller of ShowDialog reads this value back: Yes stands for overwrite, and No
            // (below) for skip.
            DialogResult = DialogResult.Yes;
            Close();
        }
        private void overwriteAllBT_Click(Object obj, EventArgs ea)
        {

            // The flag is set before closing, so it is already on AppControl.InstanceAC when the
            // caller sees the Yes result.
            AppControl.InstanceAC.AddAddress_overwrite = true;
            DialogResult = DialogResult.Yes;
            Close();
        }
        private void skipBT_Click(Object obj, EventArgs ea)
        {
            DialogResult = DialogResult.No;
            Close();
        }
        private void skipAllBT_Click(Object obj, EventArgs ea)
        {
            AppControl.InstanceAC.AddAddress_skip = true;
            DialogResult = DialogResult.No;
            Close();
        }

    }
}
