/*
 * A dialog that edits a transfer-method setting: LAN folder, FTP, or email (an SMTP group when
 * sending, a POP group when receiving), plus a working folder. The caller first calls LoadData,
 * which clones the given method into objMethod, fills the text boxes and checks the matching radio
 * button. Radio changes call showGrp, which shows the group box for the selection. OK runs
 * saveData, which writes the fields back into objMethod and checks passwords only for the active
 * method; the dialog closes with OK only when that check passes. The form also implements IUIText
 * so its captions and messages can be replaced through the shared UI-text service, including a
 * right-click editing menu.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;

namespace EPControl
{
	/// <summary>
	/// Dialog for choosing the data transfer method.
	/// </summary>
	public class dlgPropDTMethod : System.Windows.Forms.Form , IUIText
	{
		/// <summary>
		/// Reported by SubsetID and added into every TextID.
		/// </summary>
		private const ushort nSubsetID = 5050;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton rdoLan;
		private System.Windows.Forms.RadioButton rdoFtp;
		private System.Windows.Forms.RadioButton rdoEmail;
		private System.Windows.Forms.GroupBox grpFTP;
		private System.Windows.Forms.TextBox txtFTPPass2;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox txtFTPPass;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TextBox txtFTPUser;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox txtFTPHost;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.GroupBox grpEmail;
		private System.Windows.Forms.TextBox txtPOPPass2;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox txtPOPPass;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox txtAccount;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox txtPOP;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox grpLAN;
		private System.Windows.Forms.Button btLanFolder;
		private System.Windows.Forms.TextBox txtLanFolder;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btWKFolder;
		private System.Windows.Forms.TextBox txtWKFolder;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.GroupBox grpSMTP;
		private System.Windows.Forms.TextBox txtFrom;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtTo;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtSMTP;
		private System.Windows.Forms.Label label14;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by LoadData, which must run before OK is pressed, because saveData writes through
		/// this object and its pop, ftp and smtp members.
		/// </summary>
		public TransMethod objMethod;
		/// <summary>
		/// Decides whether email shows the SMTP or the POP group and which title message is used;
		/// POP password errors are raised only when this is false.
		/// </summary>
		public bool IsSender = true;
		/// <summary>
		/// Filled by SetupMultiUI in the constructor; SubsetName, Count and DefaultText all read
		/// it.
		/// </summary>
		private string[] txtUI = null;
		/// <summary>
		/// Message indexes 0 to 4, given defaults in the constructor, are read by LoadData,
		/// saveData and SetUIText.
		/// </summary>
		private clsUIMessages objMsg = new clsUIMessages(5,0,"System",5070,"Data transfer method");	

		public dlgPropDTMethod()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			objMsg.SetDefault(0,"Data sending method");
			objMsg.SetDefault(1,"Data receiving method");
			objMsg.SetDefault(2,"FTP password does not match");
			objMsg.SetDefault(3,"POP password does not match");
			objMsg.SetDefault(4,"Password may only contain a-z, A-Z, and 0-9");
			// Runs after InitializeComponent so the controls exist; txtUI is passed by ref so the
			// call can fill it.
			clsAppGlobals.objUIText.SetupMultiUI(this, ref txtUI);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(dlgPropDTMethod));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.rdoLan = new System.Windows.Forms.RadioButton();
			this.rdoFtp = new System.Windows.Forms.RadioButton();
			this.rdoEmail = new System.Windows.Forms.RadioButton();
			this.grpFTP = new System.Windows.Forms.GroupBox();
			this.txtFTPPass2 = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.txtFTPPass = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.txtFTPUser = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.txtFTPHost = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.grpEmail = new System.Windows.Forms.GroupBox();
			this.txtPOPPass2 = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.txtPOPPass = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.txtAccount = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.txtPOP = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.grpLAN = new System.Windows.Forms.GroupBox();
			this.btLanFolder = new System.Windows.Forms.Button();
			this.txtLanFolder = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.btWKFolder = new System.Windows.Forms.Button();
			this.txtWKFolder = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.grpSMTP = new System.Windows.Forms.GroupBox();
			this.txtFrom = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtTo = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.txtSMTP = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.grpFTP.SuspendLayout();
			this.grpEmail.SuspendLayout();
			this.grpLAN.SuspendLayout();
			this.grpSMTP.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(32, 32);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(67, 29);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
			this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.label1.Location = new System.Drawing.Point(120, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Data transfer method";
			// 
			// rdoLan
			// 
			this.rdoLan.Location = new System.Drawing.Point(32, 80);
			this.rdoLan.Name = "rdoLan";
			this.rdoLan.TabIndex = 2;
			this.rdoLan.Tag = "1";
			this.rdoLan.Text = "By LAN";
			this.rdoLan.CheckedChanged += new System.EventHandler(this.rdoLan_CheckedChanged);
			// 
			// rdoFtp
			// 
			this.rdoFtp.Checked = true;
			this.rdoFtp.Location = new System.Drawing.Point(144, 80);
			this.rdoFtp.Name = "rdoFtp";
			this.rdoFtp.TabIndex = 3;
			this.rdoFtp.TabStop = true;
			this.rdoFtp.Tag = "2";
			this.rdoFtp.Text = "By FTP";
			this.rdoFtp.CheckedChanged += new System.EventHandler(this.rdoFtp_CheckedChanged);
			// 
			// rdoEmail
			// 
			this.rdoEmail.Location = new System.Drawing.Point(280, 80);
			this.rdoEmail.Name = "rdoEmail";
			this.rdoEmail.TabIndex = 4;
			this.rdoEmail.Tag = "3";
			this.rdoEmail.Text = "By email";
			this.rdoEmail.CheckedChanged += new System.EventHandler(this.rdoEmail_CheckedChanged);
			// 
			// grpFTP
			// 
			this.grpFTP.Controls.Add(this.txtFTPPass2);
			this.grpFTP.Controls.Add(this.label13);
			this.grpFTP.Controls.Add(this.txtFTPPass);
			this.grpFTP.Controls.Add(this.label12);
			this.grpFTP.Controls.Add(this.txtFTPUser);
			this.grpFTP.Controls.Add(this.label11);
			this.grpFTP.Controls.Add(this.txtFTPHost);
			this.grpFTP.Controls.Add(this.label10);
			this.grpFTP.Location = new System.Drawing.Point(24, 120);
			this.grpFTP.Name = "grpFTP";
			this.grpFTP.Size = new System.Drawing.Size(456, 96);
			this.grpFTP.TabIndex = 5;
			this.grpFTP.TabStop = false;
			this.grpFTP.Text = "By FTP";
			// 
			// txtFTPPass2
			// 
			this.txtFTPPass2.Location = new System.Drawing.Point(296, 64);
			this.txtFTPPass2.Name = "txtFTPPass2";
			this.txtFTPPass2.PasswordChar = '*';
			this.txtFTPPass2.TabIndex = 39;
			this.txtFTPPass2.Text = "";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(200, 64);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(92, 16);
			this.label13.TabIndex = 38;
			this.label13.Tag = "14";
			this.label13.Text = "Repeat password";
			// 
			// txtFTPPass
			// 
			this.txtFTPPass.Location = new System.Drawing.Point(296, 32);
			this.txtFTPPass.Name = "txtFTPPass";
			this.txtFTPPass.PasswordChar = '*';
			this.txtFTPPass.TabIndex = 37;
			this.txtFTPPass.Text = "";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(208, 32);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(54, 16);
			this.label12.TabIndex = 36;
			this.label12.Tag = "12";
			this.label12.Text = "Password";
			// 
			// txtFTPUser
			// 
			this.txtFTPUser.Location = new System.Drawing.Point(88, 64);
			this.txtFTPUser.Name = "txtFTPUser";
			this.txtFTPUser.TabIndex = 35;
			this.txtFTPUser.Text = "";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(24, 64);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(56, 16);
			this.label11.TabIndex = 34;
			this.label11.Tag = "13";
			this.label11.Text = "FTP User:";
			// 
			// txtFTPHost
			// 
			this.txtFTPHost.Location = new System.Drawing.Point(88, 32);
			this.txtFTPHost.Name = "txtFTPHost";
			this.txtFTPHost.TabIndex = 33;
			this.txtFTPHost.Text = "";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(24, 32);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(55, 16);
			this.label10.TabIndex = 32;
			this.label10.Tag = "11";
			this.label10.Text = "FTP Host:";
			// 
			// grpEmail
			// 
			this.grpEmail.Controls.Add(this.txtPOPPass2);
			this.grpEmail.Controls.Add(this.label9);
			this.grpEmail.Controls.Add(this.txtPOPPass);
			this.grpEmail.Controls.Add(this.label8);
			this.grpEmail.Controls.Add(this.txtAccount);
			this.grpEmail.Controls.Add(this.label7);
			this.grpEmail.Controls.Add(this.txtPOP);
			this.grpEmail.Controls.Add(this.label6);
			this.grpEmail.Location = new System.Drawing.Point(24, 120);
			this.grpEmail.Name = "grpEmail";
			this.grpEmail.Size = new System.Drawing.Size(456, 96);
			this.grpEmail.TabIndex = 16;
			this.grpEmail.TabStop = false;
			this.grpEmail.Tag = "";
			this.grpEmail.Text = "By Email";
			this.grpEmail.Visible = false;
			// 
			// txtPOPPass2
			// 
			this.txtPOPPass2.Location = new System.Drawing.Point(304, 56);
			this.txtPOPPass2.Name = "txtPOPPass2";
			this.txtPOPPass2.PasswordChar = '*';
			this.txtPOPPass2.TabIndex = 22;
			this.txtPOPPass2.Text = "";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(208, 56);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(95, 16);
			this.label9.TabIndex = 21;
			this.label9.Tag = "7";
			this.label9.Text = "Repeat password:";
			// 
			// txtPOPPass
			// 
			this.txtPOPPass.Location = new System.Drawing.Point(304, 24);
			this.txtPOPPass.Name = "txtPOPPass";
			this.txtPOPPass.PasswordChar = '*';
			this.txtPOPPass.TabIndex = 20;
			this.txtPOPPass.Text = "";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(224, 24);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(57, 16);
			this.label8.TabIndex = 19;
			this.label8.Tag = "5";
			this.label8.Text = "Password:";
			// 
			// txtAccount
			// 
			this.txtAccount.Location = new System.Drawing.Point(88, 56);
			this.txtAccount.Name = "txtAccount";
			this.txtAccount.TabIndex = 18;
			this.txtAccount.Text = "";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(24, 56);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(48, 16);
			this.label7.TabIndex = 17;
			this.label7.Tag = "6";
			this.label7.Text = "Account:";
			// 
			// txtPOP
			// 
			this.txtPOP.Location = new System.Drawing.Point(88, 24);
			this.txtPOP.Name = "txtPOP";
			this.txtPOP.TabIndex = 16;
			this.txtPOP.Text = "";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(8, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(68, 16);
			this.label6.TabIndex = 15;
			this.label6.Tag = "4";
			this.label6.Text = "POP Server:";
			// 
			// grpLAN
			// 
			this.grpLAN.Controls.Add(this.btLanFolder);
			this.grpLAN.Controls.Add(this.txtLanFolder);
			this.grpLAN.Controls.Add(this.label5);
			this.grpLAN.Location = new System.Drawing.Point(24, 120);
			this.grpLAN.Name = "grpLAN";
			this.grpLAN.Size = new System.Drawing.Size(456, 96);
			this.grpLAN.TabIndex = 17;
			this.grpLAN.TabStop = false;
			this.grpLAN.Text = "By LAN";
			this.grpLAN.Visible = false;
			// 
			// btLanFolder
			// 
			this.btLanFolder.Location = new System.Drawing.Point(363, 49);
			this.btLanFolder.Name = "btLanFolder";
			this.btLanFolder.TabIndex = 8;
			this.btLanFolder.Tag = "17";
			this.btLanFolder.Text = "Select";
			this.btLanFolder.Click += new System.EventHandler(this.btLanFolder_Click);
			// 
			// txtLanFolder
			// 
			this.txtLanFolder.Location = new System.Drawing.Point(88, 24);
			this.txtLanFolder.Name = "txtLanFolder";
			this.txtLanFolder.Size = new System.Drawing.Size(348, 20);
			this.txtLanFolder.TabIndex = 7;
			this.txtLanFolder.Text = "";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(16, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 6;
			this.label5.Tag = "16";
			this.label5.Text = "LAN folder: ";
			// 
			// btWKFolder
			// 
			this.btWKFolder.Location = new System.Drawing.Point(440, 232);
			this.btWKFolder.Name = "btWKFolder";
			this.btWKFolder.Size = new System.Drawing.Size(32, 23);
			this.btWKFolder.TabIndex = 20;
			this.btWKFolder.Text = "...";
			this.btWKFolder.Click += new System.EventHandler(this.btWKFolder_Click);
			// 
			// txtWKFolder
			// 
			this.txtWKFolder.Location = new System.Drawing.Point(24, 256);
			this.txtWKFolder.Name = "txtWKFolder";
			this.txtWKFolder.Size = new System.Drawing.Size(448, 20);
			this.txtWKFolder.TabIndex = 19;
			this.txtWKFolder.Text = "";
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(24, 240);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(228, 16);
			this.label15.TabIndex = 18;
			this.label15.Tag = "15";
			this.label15.Text = "Folder to save and backup data-transfer files";
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(400, 304);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 22;
			this.btCancel.Text = "Cancel";
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(312, 304);
			this.btOK.Name = "btOK";
			this.btOK.TabIndex = 21;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// grpSMTP
			// 
			this.grpSMTP.Controls.Add(this.txtFrom);
			this.grpSMTP.Controls.Add(this.label3);
			this.grpSMTP.Controls.Add(this.txtTo);
			this.grpSMTP.Controls.Add(this.label4);
			this.grpSMTP.Controls.Add(this.txtSMTP);
			this.grpSMTP.Controls.Add(this.label14);
			this.grpSMTP.Location = new System.Drawing.Point(24, 120);
			this.grpSMTP.Name = "grpSMTP";
			this.grpSMTP.Size = new System.Drawing.Size(456, 96);
			this.grpSMTP.TabIndex = 23;
			this.grpSMTP.TabStop = false;
			this.grpSMTP.Tag = "";
			this.grpSMTP.Text = "By Email";
			this.grpSMTP.Visible = false;
			// 
			// txtFrom
			// 
			this.txtFrom.Location = new System.Drawing.Point(304, 24);
			this.txtFrom.Name = "txtFrom";
			this.txtFrom.TabIndex = 20;
			this.txtFrom.Text = "";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(224, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(44, 16);
			this.label3.TabIndex = 19;
			this.label3.Tag = "9";
			this.label3.Text = "Sender:";
			// 
			// txtTo
			// 
			this.txtTo.Location = new System.Drawing.Point(88, 56);
			this.txtTo.Name = "txtTo";
			this.txtTo.TabIndex = 18;
			this.txtTo.Text = "";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(24, 56);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(52, 16);
			this.label4.TabIndex = 17;
			this.label4.Tag = "10";
			this.label4.Text = "Receiver:";
			// 
			// txtSMTP
			// 
			this.txtSMTP.Location = new System.Drawing.Point(88, 24);
			this.txtSMTP.Name = "txtSMTP";
			this.txtSMTP.TabIndex = 16;
			this.txtSMTP.Text = "";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(8, 24);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(75, 16);
			this.label14.TabIndex = 15;
			this.label14.Tag = "8";
			this.label14.Text = "SMTP Server:";
			// 
			// dlgPropDTMethod
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 352);
			this.Controls.Add(this.grpSMTP);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btWKFolder);
			this.Controls.Add(this.txtWKFolder);
			this.Controls.Add(this.label15);
			this.Controls.Add(this.grpLAN);
			this.Controls.Add(this.grpEmail);
			this.Controls.Add(this.grpFTP);
			this.Controls.Add(this.rdoEmail);
			this.Controls.Add(this.rdoFtp);
			this.Controls.Add(this.rdoLan);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dlgPropDTMethod";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Data transfer method";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dlgPropDTMethod_MouseDown);
			this.grpFTP.ResumeLayout(false);
			this.grpEmail.ResumeLayout(false);
			this.grpLAN.ResumeLayout(false);
			this.grpSMTP.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Edits go to the object returned by Clone, kept in objMethod; the method argument itself
		/// is never written here.
		/// </summary>
		public void LoadData(TransMethod method,bool bSender)
		{
			IsSender = bSender;
			objMethod = (TransMethod)method.Clone();
			// If the stored method is none of the three, every radio button is cleared and showGrp
			// hides all groups.
			if (objMethod.method == enumDTMethod.basLAN) rdoLan.Checked = true;
			else if (objMethod.method == enumDTMethod.basFTP) rdoFtp.Checked = true;
			else if (objMethod.method == enumDTMethod.basEmail) rdoEmail.Checked = true;
			else 
			{
				rdoLan.Checked = false;
				rdoFtp.Checked = false;
				rdoEmail.Checked = false;
			}
			// Missing parameter objects are created here so saveData can assign their fields
			// without null checks.
			if (objMethod.pop == null) objMethod.pop = new clsPOPParams();
			txtPOP.Text = objMethod.pop.POP;
			txtAccount.Text = objMethod.pop.Account;
			txtPOPPass.Text = objMethod.pop.Pass;
			// Both boxes get the stored password so an untouched load passes the match check in
			// saveData.
			txtPOPPass2.Text = objMethod.pop.Pass;
			txtLanFolder.Text = objMethod.lan;
			if (objMethod.ftp == null) objMethod.ftp = new clsFTPParams();
			txtFTPHost.Text = objMethod.ftp.Host;
			txtFTPUser.Text = objMethod.ftp.User;
			txtFTPPass.Text = objMethod.ftp.Pass;
			txtFTPPass2.Text = objMethod.ftp.Pass;
			txtWKFolder.Text = objMethod.workFolder;
			if (objMethod.smtp == null) objMethod.smtp = new clsSMTPParams();
			txtSMTP.Text = objMethod.smtp.SMTP;
			txtFrom.Text = objMethod.smtp.From;
			txtTo.Text = objMethod.smtp.To;
			// Called directly because rdoFtp starts checked: loading an FTP method raises no
			// CheckedChanged, yet IsSender has just changed.
			showGrp();
			if (IsSender) label1.Text = clsAppGlobals.objUIText.GetText(objMsg,0);
			else label1.Text = clsAppGlobals.objUIText.GetText(objMsg,1);
		}

		/// <summary>
		/// Returns false when validation fails, but every other field has still been written to
		/// objMethod. A mismatched or invalid password is never stored, and it only raises an error
		/// when its method is active. Example: FTP selected and POP boxes "ab" and "ac" means no
		/// message, the old POP password is kept, and the result is true.
		/// </summary>
		private bool saveData()
		{
			bool bSave = true;
			// When no radio button is checked, the loaded method value is kept.
			if (rdoLan.Checked) objMethod.method = enumDTMethod.basLAN;
			else if (rdoFtp.Checked) objMethod.method = enumDTMethod.basFTP;
			else if (rdoEmail.Checked) objMethod.method = enumDTMethod.basEmail;
			objMethod.pop.POP = txtPOP.Text;
			objMethod.pop.Account = txtAccount.Text;
			if (txtPOPPass2.Text != txtPOPPass.Text) 
			{
				if ((objMethod.method == enumDTMethod.basEmail) && (!IsSender))
				{
					clsAppGlobals.MsgBox(this,clsAppGlobals.objUIText.GetText(objMsg,3),this.Text,MessageBoxButtons.OK,MessageBoxIcon.Error);
					bSave = false;
				}
			}
			else
			{
				// Removes every character outside a-z, A-Z and 0-9, so a length change means the
				// password has another character: "pa$s" becomes "pas", 3 against 4, and is
				// rejected. An empty password passes and is stored.
				string strAlphaNum = Regex.Replace(txtPOPPass.Text,"[^a-zA-Z0-9]","");
				if (strAlphaNum.Length != txtPOPPass.Text.Length)
				{
					if ((objMethod.method == enumDTMethod.basEmail) && (!IsSender))
					{
						clsAppGlobals.MsgBox(this,clsAppGlobals.objUIText.GetText(objMsg,4),this.Text,MessageBoxButtons.OK,MessageBoxIcon.Error);
						bSave = false;
					}
				}
				else objMethod.pop.Pass = txtPOPPass.Text;
			}
			objMethod.lan = txtLanFolder.Text;
			objMethod.ftp.Host = txtFTPHost.Text;
			objMethod.ftp.User = txtFTPUser.Text;
			if (txtFTPPass2.Text != txtFTPPass.Text) 
			{
				if (objMethod.method == enumDTMethod.basFTP)
				{
					clsAppGlobals.MsgBox(this,clsAppGlobals.objUIText.GetText(objMsg,2),this.Text,MessageBoxButtons.OK,MessageBoxIcon.Error);
					bSave = false;
				}
			}
			else
			{
				string strAlphaNum = Regex.Replace(txtFTPPass.Text,"[^a-zA-Z0-9]","");
				if (strAlphaNum.Length != txtFTPPass.Text.Length)
				{
					if (objMethod.method == enumDTMethod.basFTP)
					{
						clsAppGlobals.MsgBox(this,clsAppGlobals.objUIText.GetText(objMsg,4),this.Text,MessageBoxButtons.OK,MessageBoxIcon.Error);
						bSave = false;
					}
				}
				else objMethod.ftp.Pass = txtFTPPass.Text;
			}
			objMethod.workFolder = txtWKFolder.Text;
			objMethod.smtp.SMTP = txtSMTP.Text;
			objMethod.smtp.From = txtFrom.Text;
			objMethod.smtp.To = txtTo.Text;
			return bSave;
		}

		/// <summary>
		/// All four groups sit at the same location, so each is hidden first and then at most one
		/// is shown.
		/// </summary>
		private void showGrp()
		{
			grpEmail.Visible = false;
			grpFTP.Visible = false;
			grpLAN.Visible = false;
			grpSMTP.Visible = false;
			if (rdoEmail.Checked)
			{
				if (IsSender)
				{
					grpSMTP.Visible = true;
					grpEmail.Visible = false;
				}
				else
				{
					grpSMTP.Visible = false;
					grpEmail.Visible = true;
				}
			}
			else if (rdoFtp.Checked) grpFTP.Visible = true;
			else if (rdoLan.Checked) grpLAN.Visible = true;
		}

		/// <summary>
		/// Reacts only when this button becomes checked, because unchecking the previous button
		/// also raises CheckedChanged.
		/// </summary>
		private void rdoLan_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdoLan.Checked) showGrp();	
		}

		private void rdoFtp_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdoFtp.Checked) showGrp();		
		}

		private void rdoEmail_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdoEmail.Checked) showGrp();	
		}

		private void dlgPropDTMethod_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The text-editing menu appears only on a right click outside run mode and only when
			// the UI texts are not read-only.
			if (!clsAppGlobals.RunMode && e.Button == MouseButtons.Right && !clsAppGlobals.objUIText.ReadOnly)
			{
				IUIText[] objs = {this};
				ContextMenu  cmPopup = clsAppGlobals.objUIText.CreateUIMenu(objs,this);
				cmPopup.Show(this,new Point(e.X,e.Y));
			}
		}

		#region Members of IUIText

		public IUIText[] GetAllUI() 
		{
			// Lists both this form's texts and the objMsg messages for the editing menu.
			return new IUIText[] {this,objMsg};
		}

		public void SetUIText(object sender,System.EventArgs e) 
		{
			// Skips the update when the form is disposed, because a disposed form's controls can
			// no longer be set.
			if (this.IsDisposed) return;
			this.Text = clsAppGlobals.objUIText.GetText(this,0);
			btOK.Text = clsAppGlobals.objUIText.GetText(ep.objUIForms,2);
			btCancel.Text = clsAppGlobals.objUIText.GetText(ep.objUIForms,3);
			if (IsSender) label1.Text = clsAppGlobals.objUIText.GetText(objMsg,0);
			else  label1.Text = clsAppGlobals.objUIText.GetText(objMsg,1);
			clsAppGlobals.objUIText.SetUIText(this);
		}

		#endregion

		#region Members of IUIText

		public string SubsetName
		{
			// Depends on txtUI having been filled in the constructor.
			get{ return txtUI[0];} 
		}

		public string CategoryName
		{
			get{ return "System";} 
		}

		public ushort Count
		{
			get{ return (ushort)txtUI.Length; }
		}

		public ushort CategoryID
		{
			get{ return 0;} 
		}

		public ushort SubsetID
		{
			get{ return nSubsetID;} 
		}

		public string DefaultText(ushort index)
		{
			return txtUI[index];
		}

		public ushort TextID(ushort index)
		{
			// Example: index 3 gives 0 + 3 + 5050 = 5053.
			return (ushort)(this.CategoryID + index + this.SubsetID);
		}
		#endregion

		/// <summary>
		/// On failed validation the dialog stays open for correction; Cancel closes through its
		/// designer-set DialogResult without calling saveData.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
			if (saveData())
			{
				DialogResult = DialogResult.OK;
				Close();
			}

		}

		private void btLanFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog objDlg = new FolderBrowserDialog();
			// An exception from assigning SelectedPath is ignored, so the browser still opens
			// without a starting folder.
			try {objDlg.SelectedPath = txtLanFolder.Text;}
			catch {}
			if (clsAppGlobals.ShowModule(objDlg,this) == DialogResult.OK) 
				txtLanFolder.Text = objDlg.SelectedPath;
			// Disposed here because the browser is created anew on each click.
			objDlg.Dispose();
		
		}

		private void btWKFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog objDlg = new FolderBrowserDialog();
			try {objDlg.SelectedPath = txtWKFolder.Text;}
			catch {}
			if (clsAppGlobals.ShowModule(objDlg,this) == DialogResult.OK) 
				txtWKFolder.Text = objDlg.SelectedPath;
			objDlg.Dispose();

		}
	}
}
