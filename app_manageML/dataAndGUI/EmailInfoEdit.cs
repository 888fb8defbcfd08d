/*
 * Runs a dialog that edits the sender and recipient mail settings held in a DestinationEmailInfo,
 * with callbacks from the caller doing all loading, saving and sending. The constructor stores the
 * callbacks, builds the controls and fills them from the given info. Typing in any tracked box
 * shows a red unsaved-changes label. Save validates the fields and only on success hands the nine
 * texts to the save callback. Cancel and Activate/Deactivate ask the reload callback for fresh
 * data, passing false or true, and refill the form from it.
 */
using app_manageML.utils;
using storageUtils;
using storageUtils.Properties;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EmailUtilsMy;

namespace app_manageML.dataAndGUI
{
  public class EmailInfoEdit : Form
  {

    private IContainer components;
    private Button okBt;
    private Label loginLb;
    private TextBox loginTb;
    private TextBox passwordTb;
    private Label passwordLb;
    private TextBox smtpTb;
    private Label smtpLb;
    private TextBox senderTb;
    private Label senderLb;
    private TextBox recipientTb;
    private Label recipientLb;
    private TextBox portTb;
    private Label portLb;
    private Button testEmailBt;
    private Button turnOnOff;
    private TextBox msgSubjectTb;
    private TextBox msgBodyTb;
    private GroupBox senderInfoGB;
    private GroupBox recipientInfoGB;
    private Label subjectLb;
    private Label bodyLb;
    private Label textChangedLb;
    private Button cancelChangesBt;
    private Label fileNameLb;
    private TextBox msgFileNameTb;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Layout and captions come from LangTags; every editable box except msgFileNameTb routes
    /// TextChanged to textChanged, and the file-name box and its label start hidden.
    /// </summary>
    private void InitializeComponent()
    {
        this.okBt = new System.Windows.Forms.Button();
        this.loginLb = new System.Windows.Forms.Label();
        this.loginTb = new System.Windows.Forms.TextBox();
        this.passwordTb = new System.Windows.Forms.TextBox();
        this.passwordLb = new System.Windows.Forms.Label();
        this.smtpTb = new System.Windows.Forms.TextBox();
        this.smtpLb = new System.Windows.Forms.Label();
        this.senderTb = new System.Windows.Forms.TextBox();
        this.senderLb = new System.Windows.Forms.Label();
        this.recipientTb = new System.Windows.Forms.TextBox();
        this.recipientLb = new System.Windows.Forms.Label();
        this.portTb = new System.Windows.Forms.TextBox();
        this.portLb = new System.Windows.Forms.Label();
        this.testEmailBt = new System.Windows.Forms.Button();
        this.turnOnOff = new System.Windows.Forms.Button();
        this.msgSubjectTb = new System.Windows.Forms.TextBox();
        this.msgBodyTb = new System.Windows.Forms.TextBox();
        this.senderInfoGB = new System.Windows.Forms.GroupBox();
        this.recipientInfoGB = new System.Windows.Forms.GroupBox();
        this.fileNameLb = new System.Windows.Forms.Label();
        this.msgFileNameTb = new System.Windows.Forms.TextBox();
        this.bodyLb = new System.Windows.Forms.Label();
        this.subjectLb = new System.Windows.Forms.Label();
        this.textChangedLb = new System.Windows.Forms.Label();
        this.cancelChangesBt = new System.Windows.Forms.Button();
        this.senderInfoGB.SuspendLayout();
        this.recipientInfoGB.SuspendLayout();
        this.SuspendLayout();
        // 
        // okBt
        // 
        this.okBt.Location = new System.Drawing.Point(10, 395);
        this.okBt.Name = "okBt";
        this.okBt.Size = new System.Drawing.Size(124, 39);
        this.okBt.TabIndex = 21;
        this.okBt.Text = storageUtils.Properties.LangTags.Save;
        this.okBt.UseVisualStyleBackColor = true;
        this.okBt.Click += new System.EventHandler(this.okBt_Click);
        // 
        // loginLb
        // 
        this.loginLb.AutoSize = true;
        this.loginLb.Location = new System.Drawing.Point(10, 90);
        this.loginLb.Name = "loginLb";
        this.loginLb.Size = new System.Drawing.Size(101, 13);
        this.loginLb.TabIndex = 83;
        this.loginLb.Text = storageUtils.Properties.LangTags.LoginName + ":";
        // 
        // loginTb
        // 
        this.loginTb.Location = new System.Drawing.Point(117, 87);
        this.loginTb.Name = "loginTb";
        this.loginTb.Size = new System.Drawing.Size(310, 20);
        this.loginTb.TabIndex = 4;
        this.loginTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // passwordTb
        // 
        this.passwordTb.Location = new System.Drawing.Point(117, 113);
        this.passwordTb.Name = "passwordTb";
        this.passwordTb.PasswordChar = '*';
        this.passwordTb.Size = new System.Drawing.Size(310, 20);
        this.passwordTb.TabIndex = 5;
        this.passwordTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // passwordLb
        // 
        this.passwordLb.AutoSize = true;
        this.passwordLb.Location = new System.Drawing.Point(10, 116);
        this.passwordLb.Name = "passwordLb";
        this.passwordLb.Size = new System.Drawing.Size(61, 13);
        this.passwordLb.TabIndex = 84;
        this.passwordLb.Text = storageUtils.Properties.LangTags.Password + ":        ";
        // 
        // smtpTb
        // 
        this.smtpTb.Location = new System.Drawing.Point(117, 13);
        this.smtpTb.Name = "smtpTb";
        this.smtpTb.Size = new System.Drawing.Size(310, 20);
        this.smtpTb.TabIndex = 1;
        this.smtpTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // smtpLb
        // 
        this.smtpLb.AutoSize = true;
        this.smtpLb.Location = new System.Drawing.Point(10, 16);
        this.smtpLb.Name = "smtpLb";
        this.smtpLb.Size = new System.Drawing.Size(87, 13);
        this.smtpLb.TabIndex = 80;
        this.smtpLb.Text = storageUtils.Properties.LangTags.SmtpServer + ":     ";
        // 
        // senderTb
        // 
        this.senderTb.Location = new System.Drawing.Point(117, 63);
        this.senderTb.Name = "senderTb";
        this.senderTb.Size = new System.Drawing.Size(310, 20);
        this.senderTb.TabIndex = 3;
        this.senderTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // senderLb
        // 
        this.senderLb.AutoSize = true;
        this.senderLb.Location = new System.Drawing.Point(10, 66);
        this.senderLb.Name = "senderLb";
        this.senderLb.Size = new System.Drawing.Size(103, 13);
        this.senderLb.TabIndex = 82;
        this.senderLb.Text = storageUtils.Properties.LangTags.SenderEmail + ":     ";
        // 
        // recipientTb
        // 
        this.recipientTb.Location = new System.Drawing.Point(114, 19);
        this.recipientTb.Name = "recipientTb";
        this.recipientTb.Size = new System.Drawing.Size(310, 20);
        this.recipientTb.TabIndex = 6;
        this.recipientTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // recipientLb
        // 
        this.recipientLb.AutoSize = true;
        this.recipientLb.Location = new System.Drawing.Point(7, 22);
        this.recipientLb.Name = "recipientLb";
        this.recipientLb.Size = new System.Drawing.Size(95, 13);
        this.recipientLb.TabIndex = 85;
        this.recipientLb.Text = storageUtils.Properties.LangTags.RecepientAddress + ":     ";
        // 
        // portTb
        // 
        this.portTb.Location = new System.Drawing.Point(117, 39);
        this.portTb.Name = "portTb";
        this.portTb.Size = new System.Drawing.Size(310, 20);
        this.portTb.TabIndex = 2;
        this.portTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // portLb
        // 
        this.portLb.AutoSize = true;
        this.portLb.Location = new System.Drawing.Point(10, 42);
        this.portLb.Name = "portLb";
        this.portLb.Size = new System.Drawing.Size(91, 13);
        this.portLb.TabIndex = 81;
        this.portLb.Text = storageUtils.Properties.LangTags.PortDef + ":";
        // 
        // testEmailBt
        // 
        this.testEmailBt.Location = new System.Drawing.Point(174, 469);
        this.testEmailBt.Name = "testEmailBt";
        this.testEmailBt.Size = new System.Drawing.Size(124, 39);
        this.testEmailBt.TabIndex = 26;
        this.testEmailBt.Text = storageUtils.Properties.LangTags.SaveAndSendTestEmail;
        this.testEmailBt.UseVisualStyleBackColor = true;
        this.testEmailBt.Click += new System.EventHandler(this.testEmailBt_Click);
        // 
        // turnOnOff
        // 
        this.turnOnOff.Location = new System.Drawing.Point(13, 469);
        this.turnOnOff.Name = "turnOnOff";
        this.turnOnOff.Size = new System.Drawing.Size(124, 39);
        this.turnOnOff.TabIndex = 25;
        this.turnOnOff.Text = storageUtils.Properties.LangTags.ActivateDeactivate;
        this.turnOnOff.UseVisualStyleBackColor = true;
        this.turnOnOff.Click += new System.EventHandler(this.turnOnOff_Click);
        // 
        // msgSubjectTb
        // 
        this.msgSubjectTb.Location = new System.Drawing.Point(114, 45);
        this.msgSubjectTb.Name = "msgSubjectTb";
        this.msgSubjectTb.Size = new System.Drawing.Size(237, 20);
        this.msgSubjectTb.TabIndex = 7;
        this.msgSubjectTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // msgBodyTb
        // 
        this.msgBodyTb.Location = new System.Drawing.Point(114, 71);
        this.msgBodyTb.Name = "msgBodyTb";
        this.msgBodyTb.Size = new System.Drawing.Size(310, 20);
        this.msgBodyTb.TabIndex = 8;
        this.msgBodyTb.TextChanged += new System.EventHandler(this.textChanged);
        // 
        // senderInfoGB
        // 
        this.senderInfoGB.Controls.Add(this.portTb);
        this.senderInfoGB.Controls.Add(this.loginLb);
        this.senderInfoGB.Controls.Add(this.loginTb);
        this.senderInfoGB.Controls.Add(this.passwordLb);
        this.senderInfoGB.Controls.Add(this.passwordTb);
        this.senderInfoGB.Controls.Add(this.smtpLb);
        this.senderInfoGB.Controls.Add(this.portLb);
        this.senderInfoGB.Controls.Add(this.smtpTb);
        this.senderInfoGB.Controls.Add(this.senderLb);
        this.senderInfoGB.Controls.Add(this.senderTb);
        this.senderInfoGB.Location = new System.Drawing.Point(10, 11);
        this.senderInfoGB.Name = "senderInfoGB";
        this.senderInfoGB.Size = new System.Drawing.Size(445, 147);
        this.senderInfoGB.TabIndex = 83;
        this.senderInfoGB.TabStop = false;
        this.senderInfoGB.Text = storageUtils.Properties.LangTags.SenderOfEmail;
        // 
        // recipientInfoGB
        // 
        this.recipientInfoGB.Controls.Add(this.fileNameLb);
        this.recipientInfoGB.Controls.Add(this.msgFileNameTb);
        this.recipientInfoGB.Controls.Add(this.bodyLb);
        this.recipientInfoGB.Controls.Add(this.subjectLb);
        this.recipientInfoGB.Controls.Add(this.msgBodyTb);
        this.recipientInfoGB.Controls.Add(this.recipientLb);
        this.recipientInfoGB.Controls.Add(this.recipientTb);
        this.recipientInfoGB.Controls.Add(this.msgSubjectTb);
        this.recipientInfoGB.Location = new System.Drawing.Point(13, 187);
        this.recipientInfoGB.Name = "recipientInfoGB";
        this.recipientInfoGB.Size = new System.Drawing.Size(442, 135);
        this.recipientInfoGB.TabIndex = 91;
        this.recipientInfoGB.TabStop = false;
        this.recipientInfoGB.Text = storageUtils.Properties.LangTags.RecepientOfEmail;
        // 
        // fileNameLb
        // 
        this.fileNameLb.AutoSize = true;
        this.fileNameLb.Location = new System.Drawing.Point(7, 100);
        this.fileNameLb.Name = "fileNameLb";
        this.fileNameLb.Size = new System.Drawing.Size(82, 13);
        this.fileNameLb.TabIndex = 88;
        this.fileNameLb.Text = storageUtils.Properties.LangTags.FileName + ":";
        this.fileNameLb.Visible = false;
        // 
        // msgFileNameTb
        // 
        this.msgFileNameTb.Location = new System.Drawing.Point(114, 97);
        this.msgFileNameTb.Name = "msgFileNameTb";
        this.msgFileNameTb.Size = new System.Drawing.Size(310, 20);
        this.msgFileNameTb.TabIndex = 9;
        this.msgFileNameTb.Visible = false;
        // 
        // bodyLb
        // 
        this.bodyLb.AutoSize = true;
        this.bodyLb.Location = new System.Drawing.Point(7, 74);
        this.bodyLb.Name = "bodyLb";
        this.bodyLb.Size = new System.Drawing.Size(68, 13);
        this.bodyLb.TabIndex = 87;
        this.bodyLb.Text = storageUtils.Properties.LangTags.MessageBody + ": ";
        // 
        // subjectLb
        // 
        this.subjectLb.AutoSize = true;
        this.subjectLb.Location = new System.Drawing.Point(7, 48);
        this.subjectLb.Name = "subjectLb";
        this.subjectLb.Size = new System.Drawing.Size(87, 13);
        this.subjectLb.TabIndex = 86;
        this.subjectLb.Text = storageUtils.Properties.LangTags.MessageSubject + ": ";
        this.subjectLb.Click += new System.EventHandler(this.subjectLb_Click);
        // 
        // textChangedLb
        // 
        this.textChangedLb.AutoSize = true;
        this.textChangedLb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
        this.textChangedLb.ForeColor = System.Drawing.Color.Red;
        this.textChangedLb.Location = new System.Drawing.Point(7, 342);
        this.textChangedLb.Name = "textChangedLb";
        this.textChangedLb.Size = new System.Drawing.Size(330, 18);
        this.textChangedLb.TabIndex = 27;
        this.textChangedLb.Text = storageUtils.Properties.LangTags.DataWereChangedSinceSave;
        this.textChangedLb.Visible = false;
        // 
        // cancelChangesBt
        // 
        this.cancelChangesBt.Location = new System.Drawing.Point(174, 395);
        this.cancelChangesBt.Name = "cancelChangesBt";
        this.cancelChangesBt.Size = new System.Drawing.Size(124, 39);
        this.cancelChangesBt.TabIndex = 22;
        this.cancelChangesBt.Text = storageUtils.Properties.LangTags.CanceChanges;
        this.cancelChangesBt.UseVisualStyleBackColor = true;
        this.cancelChangesBt.Click += new System.EventHandler(this.cancelBt_Click);
        // 
        // EmailInfoEdit
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(466, 561);
        this.Controls.Add(this.cancelChangesBt);
        this.Controls.Add(this.textChangedLb);
        this.Controls.Add(this.recipientInfoGB);
        this.Controls.Add(this.senderInfoGB);
        this.Controls.Add(this.turnOnOff);
        this.Controls.Add(this.testEmailBt);
        this.Controls.Add(this.okBt);
        this.Name = "EmailInfoEdit";
        this.Text = storageUtils.Properties.LangTags.EmailInfoActive;
        this.senderInfoGB.ResumeLayout(false);
        this.senderInfoGB.PerformLayout();
        this.recipientInfoGB.ResumeLayout(false);
        this.recipientInfoGB.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    private SaveEmailInfoDelegate saveEmailInfoDelegate;
    private ReloadEmailInfoDelegate reloadEmailInfoDelegate;
    private SendTestEmailDelegate sendTestEmailDelegate;
    private ReloadAndChangeActivenessDelegate reloadAndChangeActivenessDelegate;

    /// <summary>
    /// InitializeComponent must run before setInitialValues, because the latter writes into the
    /// controls it creates.
    /// </summary>
    public EmailInfoEdit(SaveEmailInfoDelegate saveEmailInfoDelegate, SendTestEmailDelegate sendTestEmailDelegate
        , ReloadAndChangeActivenessDelegate reloadAndChangeActivenessDelegate, DestinationEmailInfo destinationEmailInfo)
    {
      this.saveEmailInfoDelegate = saveEmailInfoDelegate;
      this.sendTestEmailDelegate = sendTestEmailDelegate;
      this.reloadAndChangeActivenessDelegate = reloadAndChangeActivenessDelegate;
      this.InitializeComponent();
      this.setInitialValues(destinationEmailInfo);
    }

    /// <summary>
    /// With null, all nine boxes are cleared but their Enabled state and the window title keep
    /// whatever they had before.
    /// </summary>
    public void setInitialValues(DestinationEmailInfo destinationEmailInfo)
    {
      if (destinationEmailInfo != null)
      {
        loginTb.Text = destinationEmailInfo.Login;
        passwordTb.Text = destinationEmailInfo.Password;
        smtpTb.Text = destinationEmailInfo.SmtpServer;
        senderTb.Text = EmailSend.getSenderEmailAddressValue(destinationEmailInfo);
        recipientTb.Text = EmailSend.getRecipientEmailAddressValue(destinationEmailInfo);
        portTb.Text = destinationEmailInfo.Port.ToString();
        msgSubjectTb.Text = destinationEmailInfo.MsgSubject;
        msgBodyTb.Text = destinationEmailInfo.MsgBody;
        msgFileNameTb.Text = destinationEmailInfo.MsgFileName;

        // An inactive record disables all nine text boxes; the buttons stay enabled so the state
        // can still be switched.
        if (!destinationEmailInfo.Active)
        {
            loginTb.Enabled = false;
            passwordTb.Enabled = false;
            smtpTb.Enabled = false;
            senderTb.Enabled = false;
            recipientTb.Enabled = false;
            portTb.Enabled = false;
            msgSubjectTb.Enabled = false;
            msgBodyTb.Enabled = false;
            msgFileNameTb.Enabled = false;
            this.Text = "Email Info - Nieaktywne";
        }
        else
        {
            loginTb.Enabled = true;
            passwordTb.Enabled = true;
            smtpTb.Enabled = true;
            senderTb.Enabled = true;
            recipientTb.Enabled = true;
            portTb.Enabled = true;
            msgSubjectTb.Enabled = true;
            msgBodyTb.Enabled = true;
            msgFileNameTb.Enabled = true;
            this.Text = "Email Info - Aktywne";
        }
      }else
      {
        loginTb.Text = null;
        passwordTb.Text = null;
        smtpTb.Text = null;
        senderTb.Text = null;
        recipientTb.Text = null;
        portTb.Text = null;
        msgSubjectTb.Text = null;
        msgBodyTb.Text = null;
        msgFileNameTb.Text = null;
      }
      // Assigning the texts above fires textChanged, so the unsaved-changes label is hidden again
      // only after filling.
      textChangedLb.Visible = false;
    }

    private void okBt_Click(object sender, EventArgs e)
    {
      saveEmailInfo();
    }
    /// <summary>
    /// The validators only ever set this to false, so saveEmailInfo must reset it to true before
    /// running them.
    /// </summary>
    bool allValid;//to validate if is it necessary to store
    /// <summary>
    /// Every validator runs even after one fails, so each bad box turns pink at once; subject, body
    /// and file name are not checked. On success the global DataChanged and Filled flags are set;
    /// on failure Filled is cleared and the data is not passed on.
    /// </summary>
    private bool saveEmailInfo()
    {
        allValid = true;
        validateString(loginTb);
        validateString(passwordTb);
        validateString(smtpTb);
        validateEmailAddress(senderTb);
        validateEmailAddress(recipientTb);
        validatePort(portTb);

        if (allValid)
        {
            this.saveEmailInfoDelegate(loginTb.Text, passwordTb.Text, smtpTb.Text, senderTb.Text, recipientTb.Text, portTb.Text, msgSubjectTb.Text
                , msgBodyTb.Text, msgFileNameTb.Text);
            textChangedLb.Visible = false;
            controlContext.AppControl.InstanceAC.DataChanged = true;
            controlContext.AppContext.InstanceACtx.DestinationEmailInfo.Filled =true;
            return true;
        }
        else{
            controlContext.AppContext.InstanceACtx.DestinationEmailInfo.Filled =false;
            MessageBox.Show(LangTags.SomeValuesNotValidEntriesNotStored);
            return false;
        } 
    }
    //for string, invalid == empty
    private void validateString(TextBox tb)
    {
      // Whitespace-only text counts as empty: "   " trims to "" and is marked invalid.
      if (String.IsNullOrEmpty(tb.Text.Trim()))
      {
        tb.BackColor = Color.Pink;
        allValid = false;
      }else
      {
        tb.BackColor = Color.White;
      }
    }
    private void validateEmailAddress(TextBox tb)	
    {
      String value = null;
      // The trimmed text is kept in value and, if non-empty, checked with
      // EmailSend.testValidEmailAddress.
      if (String.IsNullOrEmpty(value = tb.Text.Trim())){
        tb.BackColor = Color.Pink;
        allValid = false;
      }else
      {
          if (!EmailSend.testValidEmailAddress(value))
        {
          tb.BackColor = Color.Pink;
          allValid = false;
        }else
        {
          tb.BackColor = Color.White;
        }
      }
    }
    //for integer
    private void validatePort(TextBox tb)
    {
      Int16 number;
      
      // Accepts 1 to 32767: "0" fails the lower bound, while "70000" overflows Int16 and fails
      // TryParse.
      if(!Int16.TryParse(tb.Text, out number) || number < 1)
      {
        tb.BackColor = Color.Pink;
        allValid = false;
      }else
      {
        tb.BackColor = Color.White;
      }
    }

    private void cancelBt_Click(object sender, EventArgs e)
    {
      // Passing false reloads the stored record, discarding unsaved edits.
      setInitialValues(reloadAndChangeActivenessDelegate.Invoke(false));
    }

    private void testEmailBt_Click(object sender, EventArgs e)
    {
      // The test mail is sent only if the current values validated and were saved.
      if (this.saveEmailInfo())
      {
        if (sendTestEmailDelegate.Invoke())
        {
          MessageBox.Show(LangTags.EmailSuccSent);
        }
        else
        {
          MessageBox.Show(LangTags.EmailNotSent);
        }
      }
    }

    private void turnOnOff_Click(object sender, EventArgs e)
    {
      // After refilling from the record returned for true, the values are saved again; if they
      // fail validation the warning box appears and Filled is cleared.
      setInitialValues(reloadAndChangeActivenessDelegate.Invoke(true));
      this.saveEmailInfo();
    }

    private void subjectLb_Click(object sender, EventArgs e)
    {

    }

    private void textChanged(object sender, EventArgs e)
    {
        // Stays visible until setInitialValues or a successful save hides it.
        textChangedLb.Visible = true;
    }
  }
}
