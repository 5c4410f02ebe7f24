/*
 * Dialog that maps each source field to a field of a destination table and stores the result in a
 * DTDest. LoadData must run before the dialog is shown. It builds a two-column FieldMaps table
 * bound to the grid and seeds the parallel fields array from the saved mapping. loadTable then
 * fills a hidden combo box with the table's fields and matches rows by equal name. The combo is
 * laid over the grid's second column when that cell becomes current, and picking an item updates
 * both fields and the row. OK demands a full mapping, rebuilds dest.fields and flags fields of a
 * fully mapped unique index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

namespace EPControl
{
	/// <summary>
	/// Summary description for dlgPropDTDest.
	/// </summary>
	public class dlgPropDTDest : System.Windows.Forms.Form, IUIText
	{
		//+++ user code
		const ushort nSubsetID = 5020;
		// gui
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btTable;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Label lblTable;
		private System.Windows.Forms.ComboBox cbxDestField;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Schema given to LoadData, used to look up the destination table and by the table
		/// chooser.
		/// </summary>
		private DatabaseSchema schema = null;
		public DTDest dest = null;
		// 
		private DataSet ds = new DataSet("Dest");
		/// <summary>
		/// Null when dest.TableName is not in the schema; btOK_Click then skips unique-index
		/// flagging.
		/// </summary>
		private DatabaseTable table = null;
		private bool bLoading = false;
		/// <summary>
		/// Filled by SetupMultiUI; SubsetName, Count and DefaultText read it.
		/// </summary>
		private string[] txtUI = null;
		private clsUIMessages objMsg = new clsUIMessages(3, 0, "System", nSubsetID+10, "Set field mappings");
		public EPField[] fields = null;
		//--- user code

		public dlgPropDTDest()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//+++ user code
			// setup multiple language
			objMsg.SetDefault(0, "Source field");
			objMsg.SetDefault(1, "Destination field");
			objMsg.SetDefault(2, "Not all fields are mapped");

			// txtUI is filled by reference here, so the IUIText members below depend on this call.
			clsAppGlobals.objUIText.SetupMultiUI(this, ref txtUI);

			// data set with grid
			cbxDestField = new ComboBox();
			// Parenting to the grid puts the combo in grid client coordinates, matching
			// GetCurrentCellBounds.
			cbxDestField.Parent = dataGrid1;
			cbxDestField.Visible = false;
			cbxDestField.Left = 0;
			cbxDestField.SelectedIndexChanged += new EventHandler(cbxDestField_SelectedIndexChanged);
			//--- user code
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.label1 = new System.Windows.Forms.Label();
			this.lblTable = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.btTable = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.CaptionVisible = false;
			this.dataGrid1.DataMember = "";
			this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid1.Location = new System.Drawing.Point(32, 72);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.Size = new System.Drawing.Size(304, 176);
			this.dataGrid1.TabIndex = 0;
			this.dataGrid1.CurrentCellChanged += new System.EventHandler(this.dataGrid1_CurrentCellChanged);
			this.dataGrid1.Scroll += new System.EventHandler(this.dataGrid1_Scroll);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 24);
			this.label1.Name = "label1";
			this.label1.TabIndex = 1;
			this.label1.Tag = "1";
			this.label1.Text = "Destination table:";
			// 
			// lblTable
			// 
			this.lblTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblTable.Location = new System.Drawing.Point(136, 16);
			this.lblTable.Name = "lblTable";
			this.lblTable.Size = new System.Drawing.Size(160, 23);
			this.lblTable.TabIndex = 2;
			this.lblTable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(32, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(256, 23);
			this.label3.TabIndex = 3;
			this.label3.Tag = "2";
			this.label3.Text = "Source and destination fields mapping";
			// 
			// btTable
			// 
			this.btTable.Location = new System.Drawing.Point(304, 16);
			this.btTable.Name = "btTable";
			this.btTable.Size = new System.Drawing.Size(32, 23);
			this.btTable.TabIndex = 4;
			this.btTable.Text = "...";
			this.btTable.Click += new System.EventHandler(this.btTable_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(256, 264);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 8;
			this.btCancel.Text = "Cancel";
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(168, 264);
			this.btOK.Name = "btOK";
			this.btOK.TabIndex = 7;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// dlgPropDTDest
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(378, 304);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btTable);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lblTable);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dataGrid1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dlgPropDTDest";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Data transfer destination";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dlgPropDTDest_MouseDown);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Fields parallels the FieldMaps rows: entry i is the destination for source field i and
		/// is null while unmapped. bLoading keeps cbxDestField changes from writing into fields
		/// during the load.
		/// </summary>
		public void LoadData(FieldList srcFields, DatabaseSchema schema0, DTDest dest0)
		{
			this.bLoading = true;
			this.schema = schema0;
			this.dest = dest0;
			// create data
			ds.Tables.Clear();
			// The name "FieldMaps" must match the table style MappingName and the SetDataBinding
			// member, or the grid ignores the style.
			ds.Tables.Add("FieldMaps");
			ds.Tables[0].Columns.Add();
			ds.Tables[0].Columns.Add();
			ds.Tables[0].Columns[0].Caption = clsAppGlobals.objUIText.GetText(objMsg, 0);
			ds.Tables[0].Columns[0].ColumnName = "SourceFields";
			ds.Tables[0].Columns[0].DataType = typeof(string);
			ds.Tables[0].Columns[0].MaxLength = 100;
			ds.Tables[0].Columns[1].Caption = clsAppGlobals.objUIText.GetText(objMsg, 1);
			ds.Tables[0].Columns[1].ColumnName = "DestinationFields";
			ds.Tables[0].Columns[1].DataType = typeof(string);
			ds.Tables[0].Columns[1].MaxLength = 100;
			// add table bolder
			DataGridTableStyle myGridTable = new DataGridTableStyle();
			myGridTable.MappingName = "FieldMaps";
				// Add a DataGridColumnStyle and set its MappingName
				DataGridColumnStyle TextCol = new DataGridTextBoxColumn();
				TextCol.MappingName = ds.Tables[0].Columns[0].ColumnName;
				TextCol.HeaderText = ds.Tables[0].Columns[0].Caption;
				// Set the width of the column
				TextCol.Width = 100;
			myGridTable.GridColumnStyles.Add(TextCol);
				// Add a DataGridColumnStyle and set its MappingName
				TextCol = new DataGridTextBoxColumn();
				TextCol.MappingName = ds.Tables[0].Columns[1].ColumnName;
				TextCol.HeaderText = ds.Tables[0].Columns[1].Caption;
				// Set the width of the column
				TextCol.Width = 100;
			myGridTable.GridColumnStyles.Add(TextCol);
			// set data set
			dataGrid1.TableStyles.Clear();
			dataGrid1.TableStyles.Add(myGridTable);
			// Bind the DataGrid control to the data set.
			dataGrid1.SetDataBinding(ds, "FieldMaps");

			// load fields data
			this.fields = new EPField[srcFields.Count];
			object[] objVals;
			for(int i=0; i<srcFields.Count; i++)
			{
				objVals = new object[2];
				objVals[0] = srcFields[i].Name;
				objVals[1] = "";
				// check destination mapping
				fields[i] = null;
				// Guards a saved mapping shorter than the source list. With 5 source fields and 3
				// saved fields, rows 3 and 4 start blank and fields[3] and fields[4] stay null.
				if (dest.fields!=null && i<dest.fields.Count && dest.fields[i]!=null)
				{
					objVals[1] = dest.fields[i].Name;
					fields[i] = dest.fields[i];
				}
				// add values
				ds.Tables[0].Rows.Add(objVals);
			}
			// update fields with exist mapping
			if (dest.fields!=null)
			{
				// update exist fields
				for(int i=0; i<srcFields.Count; i++)
				{
					if (i>=dest.fields.Count) 
					{
						break;
					}
					fields[i] = dest.fields[i];
				}
			}
			// load table
			loadTable();
			// update fields with table mapping
			// update exist fields
			if (dest.fields!=null)
			{
				for(int i=0; i<dest.fields.Count; i++) 
				{
					if (i>=ds.Tables[0].Rows.Count) 
					{
						break;
					}
					if (dest.fields[i]!=null)
					{
						// A saved mapping wins over a name match in the displayed text.
						ds.Tables[0].Rows[i][1] = dest.fields[i].Name;
					}
				}
			}
			//
			this.bLoading = false;
		}
		/// <summary>
		/// For each row, shows a destination field whose name equals the source name. It sets
		/// fields[i] only when it is still null. Rows without a match get blank text but keep any
		/// fields entry. If the table is not found, every destination cell is cleared.
		/// </summary>
		private void loadTable()
		{
			this.bLoading = true;
			// update table
			lblTable.Text = dest.TableName;
			cbxDestField.Items.Clear();
			cbxDestField.Visible = false;
			table = schema.FindTable(dest.TableName);
			if (table!=null)
			{
				// load combo items
				for(int i=0; i<table.FieldCount; i++)
				{
					// Items are the table's field objects; the selection handler casts them back
					// to EPField and shows their ToString text.
					cbxDestField.Items.Add(table.fields[i]);
				}
				// keep field mapping same as before
				for(int i=0; i<ds.Tables[0].Rows.Count; i++)
				{
					string s = ds.Tables[0].Rows[i][0].ToString();
					bool checkUnmap=false;
					int j;
					for(j=0; j<table.FieldCount; j++)
					{
						if (s==table.fields[j].Name)
						{
							ds.Tables[0].Rows[i][1] = s;
							// Keeps an existing mapping instead of replacing it with the
							// same-named field.
							if (fields[i]==null)
							{
								fields[i] = table.fields[j];
							}
							checkUnmap = true;
							break;
						}
					}
					if (!checkUnmap) {
						ds.Tables[0].Rows[i][1] = "";
					}
				}
			}
			else 
			{
				for(int i=0; i<ds.Tables[0].Rows.Count; i++)
				{
					ds.Tables[0].Rows[i][1] = "";
				}
			}

			this.bLoading = false;
		}
		private void btTable_Click(object sender, System.EventArgs e)
		{
			dlgSelTable dlg = new dlgSelTable();
			// load data
			dlg.LoadData(this.schema, dest.TableName);
			// dest.TableName is written as soon as the chooser returns OK, even if this dialog is
			// later cancelled.
			if (clsAppGlobals.ShowModule(dlg, this) == DialogResult.OK) 
			{
				// update table name
				dest.TableName = dlg.sTable;
				// mappings to the old table's fields no longer hold
				this.fields = new EPField[fields.Length];
				// update table
				loadTable();
			}
		}

		/// <summary>
		/// Applies a combo pick to the current row. It returns early when nothing is selected, such
		/// as after the reset in dataGrid1_CurrentCellChanged, and while loading.
		/// </summary>
		private void cbxDestField_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int nIndex = cbxDestField.SelectedIndex;
			if (nIndex < 0)
			{
				return;
			}
			if (this.bLoading)
			{
				return;
			}
			int nRow = dataGrid1.CurrentCell.RowNumber;
			// A current row beyond the data rows, such as the grid's empty new row, is ignored.
			if (nRow < ds.Tables[0].Rows.Count)
			{
				fields[nRow] = cbxDestField.Items[nIndex] as EPField;
					// update data set
					ds.Tables[0].Rows[dataGrid1.CurrentRowIndex].BeginEdit();
					ds.Tables[0].Rows[dataGrid1.CurrentRowIndex][1] = cbxDestField.Items[nIndex].ToString();
					ds.Tables[0].Rows[dataGrid1.CurrentRowIndex].EndEdit();
			}
		}

		/// <summary>
		/// Hides the combo on every cell move. It shows it again only over column 1, sized to that
		/// cell and showing the cell's current text.
		/// </summary>
		private void dataGrid1_CurrentCellChanged(object sender, System.EventArgs e)
		{
			cbxDestField.Visible = false;
			// check for changed field
			if (dataGrid1.CurrentCell.RowNumber < 0)
			{
				return;
			}
			if (dataGrid1.CurrentCell.ColumnNumber == 1)
			{
				Rectangle aRect = dataGrid1.GetCurrentCellBounds();
				cbxDestField.SetBounds(aRect.Left, aRect.Top, aRect.Width, aRect.Height);
				// Clearing the selection first makes the SelectedIndexChanged handler return
				// early, so opening a cell does not rewrite its mapping.
				cbxDestField.SelectedIndex = -1;
				if (dataGrid1.CurrentCell.RowNumber < ds.Tables[0].Rows.Count)
				{
					cbxDestField.Text = ds.Tables[0].Rows[dataGrid1.CurrentCell.RowNumber][dataGrid1.CurrentCell.ColumnNumber].ToString();
				}
				cbxDestField.Visible = true;
				cbxDestField.BringToFront();
			}
		}
		#region Implementation of IUIText
		private void dlgPropDTDest_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only a right click outside run mode, with editable UI text, opens the menu for
			// editing this form's texts.
			if (!clsAppGlobals.RunMode && (e.Button==MouseButtons.Right)  && !clsAppGlobals.objUIText.ReadOnly)
			{
				IUIText[] items = new IUIText[1];
				items[0] = this;

				ContextMenu aMenu = clsAppGlobals.objUIText.CreateUIMenu(items, this);

				aMenu.Show(this, new Point(e.X, e.Y));
			}        
		}
		public IUIText[] GetAllUI()
		{
			// Both the form's texts and the objMsg messages are offered for editing.
			IUIText[] items = new IUIText[2];
			items[0] = this;
			items[1] = this.objMsg;
			return items;
		}
		public void SetUIText(object sender, EventArgs e)
		{
			// The text-change notification can arrive after the form is closed.
			if (this.IsDisposed)
			{
				return;
			}
			this.Text = clsAppGlobals.objUIText.GetText(this, 0);
			// The OK and Cancel captions come from entries 2 and 3 of ep.objUIForms.
			btOK.Text = clsAppGlobals.objUIText.GetText(ep.objUIForms,2);
			btCancel.Text = clsAppGlobals.objUIText.GetText(ep.objUIForms,3);
			clsAppGlobals.objUIText.SetUIText(this);
		}

		public string SubsetName
		{
			get {
				return txtUI[0];
			}
		}

		public string CategoryName
		{
			get {
				return "System";
			}
		}

		public ushort Count
		{
			get {
				return (ushort) txtUI.Length;
			}
		}

		public ushort CategoryID
		{
			get {
				return 0;
			}
		}

		public ushort SubsetID
		{
			get {
				return nSubsetID;
			}
		}

		public string DefaultText(ushort index)
		{
			return txtUI[index];
		}

		public ushort TextID(ushort index)
		{
			// The ID is CategoryID plus index plus SubsetID, so index 1 gives 0 + 1 + 5020 = 5021.
			return (ushort)(this.CategoryID+index+this.SubsetID);
		}
		#endregion
		private void btOK_Click(object sender, System.EventArgs e)
		{
			// check for fields mapped
			bool mapped = true;
			// An empty source list counts as fully mapped.
			for(int i=0; i<fields.Length; i++)
			{
				if (fields[i]==null)
				{
					mapped = false;
					break;
				}
			}
			if (!mapped)
			{
				//  not all fields mapped 
				clsAppGlobals.MsgBox(this, clsAppGlobals.objUIText.GetText(objMsg,2), this.Text, 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Replaces the saved mapping with a new list in source field order.
			dest.fields = new FieldList();
			// update destination fields
			for(int i=0; i<fields.Length; i++)
			{
				dest.fields.AddField(fields[i]);
			}
			// check for update unique flag
			if (this.table!=null)
			{
				int n;
				// find unique index
				TableIndex[] uniqueIndexes = null;
				if (this.table.Indexes!=null)
				{
					// Keeps the first unique index whose fields can all be found by name among the
					// mapped fields, then stops. uniqueIndexes therefore holds at most one entry.
					for (int i=0; i<table.Indexes.Length; i++)
					{
						if (table.Indexes[i].IsUnique)
						{
							// add
							bool ok=true;
							for (int j=0; j<table.Indexes[i].fields.Count; j++)
							{
								// A null result from the name lookup means this index field is not
								// one of the mapped destination fields.
								EPField a = dest.fields[table.Indexes[i].fields[j].Name];
								if (a == null) 
								{
									// mapping unique field fail
									ok = false;
									break;
								}
							}
							if (ok)
							{
								if (uniqueIndexes==null) 
								{
									n = 0;
									uniqueIndexes = new TableIndex[1];
								}
								else
								{
									n = uniqueIndexes.Length;
									TableIndex[] newIndexes = new TableIndex[n+1];
									for (int j=0; j<n; j++)
									{
										newIndexes[j] = uniqueIndexes[j];
									}
									uniqueIndexes = newIndexes;
								}
								uniqueIndexes[n] = table.Indexes[i];
								break;
							}
						}
					}
					// update indexed flag in dest field
					if (uniqueIndexes!=null && uniqueIndexes.Length>0) 
					{
						for (int i=0; i<dest.fields.Count; i++) 
						{
							// Sets Indexed on mapped fields that belong to the chosen index and
							// leaves the other fields unchanged.
							if (uniqueIndexes[0].fields[dest.fields[i].Name]!=null)
							{
								dest.fields[i].Indexed = true;
							}
						}
					}
				}
			}
			// btOK has no designer DialogResult, so a failed check above leaves the dialog open.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void dataGrid1_Scroll(object sender, System.EventArgs e)
		{
			// Hidden on scroll because the combo would no longer line up with its cell.
			cbxDestField.Visible = false;
		}
	}
}
