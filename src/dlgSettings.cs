/*
 * A modal dialog that shows any object in a property grid. The grid writes changes straight into
 * that object, so Edit returning false on Cancel does not undo edits already made in the grid.
 */
using System;
using System.Windows.Forms;

namespace EPControl
{
	/// <summary>
	/// The settings of a data source or destination, in a property grid.
	/// </summary>
	public class dlgSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;

		public dlgSettings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Location = new System.Drawing.Point(12, 12);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(400, 240);
			this.propertyGrid1.TabIndex = 0;
			this.propertyGrid1.ToolbarVisible = false;
			// 
			// btOK
			// 
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(256, 264);
			this.btOK.Name = "btOK";
			this.btOK.TabIndex = 1;
			this.btOK.Text = "OK";
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(337, 264);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 2;
			this.btCancel.Text = "Cancel";
			// 
			// dlgSettings
			// 
			this.AcceptButton = this.btOK;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(424, 300);
			this.Controls.Add(this.propertyGrid1);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dlgSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows the object's settings; true on OK.
		/// </summary>
		public static bool Edit(object settings, Form frmOwner)
		{
			dlgSettings dlg = new dlgSettings();
			dlg.propertyGrid1.SelectedObject = settings;
			return clsAppGlobals.ShowModule(dlg, frmOwner) == DialogResult.OK;
		}
	}
}
