// Stand-in for the designer host's database support, working on SQLite files: fields,
// a database's schema read from the file, and the host's table and parameter pickers.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace EPControl
{
	[Serializable]
	public class EPField
	{
		public string Name;
		public object Value;
		public bool Indexed;
		public override string ToString()
		{
			return Name;
		}
	}

	[Serializable]
	public class FieldList
	{
		private List<EPField> fields = new List<EPField>();
		public int Count
		{
			get { return fields.Count; }
		}
		public EPField this[int index]
		{
			get { return fields[index]; }
		}
		public EPField this[string name]
		{
			get { return fields.Find(f => f.Name == name); }
		}
		public void AddField(EPField fld)
		{
			fields.Add(fld);
		}
		public override string ToString()
		{
			return string.Join(", ", fields.ConvertAll(f => f.Value == null ? f.Name : f.Name + "=" + f.Value));
		}
	}

	public class TableIndex
	{
		public bool IsUnique;
		public FieldList fields = new FieldList();
	}

	public class DatabaseTable
	{
		public string Name;
		public FieldList fields = new FieldList();
		public TableIndex[] Indexes;
		public int FieldCount
		{
			get { return fields.Count; }
		}
	}

	/// <summary>
	/// The tables of a database file, with their columns and indexes.
	/// </summary>
	public class DatabaseSchema
	{
		public List<DatabaseTable> Tables = new List<DatabaseTable>();

		public DatabaseSchema(string databaseFile)
		{
			using (SqliteConnection cn = new SqliteConnection("Data Source=" + databaseFile + ";FailIfMissing=True"))
			{
				cn.Open();
				foreach (string[] t in Query(cn, "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name", 0))
				{
					DatabaseTable table = new DatabaseTable();
					table.Name = t[0];
					foreach (string[] col in Query(cn, "PRAGMA table_info(\"" + t[0] + "\")", 1))
					{
						table.fields.AddField(new EPField { Name = col[0] });
					}
					List<TableIndex> indexes = new List<TableIndex>();
					foreach (string[] idx in Query(cn, "PRAGMA index_list(\"" + t[0] + "\")", 1, 2))
					{
						TableIndex index = new TableIndex();
						index.IsUnique = idx[1] == "1";
						foreach (string[] col in Query(cn, "PRAGMA index_info(\"" + idx[0] + "\")", 2))
						{
							index.fields.AddField(table.fields[col[0]]);
						}
						indexes.Add(index);
					}
					table.Indexes = indexes.Count > 0 ? indexes.ToArray() : null;
					Tables.Add(table);
				}
			}
		}

		private static List<string[]> Query(SqliteConnection cn, string sql, params int[] columns)
		{
			List<string[]> rows = new List<string[]>();
			using (SqliteCommand cmd = new SqliteCommand(sql, cn))
			using (SqliteDataReader rd = cmd.ExecuteReader())
			{
				while (rd.Read())
				{
					rows.Add(Array.ConvertAll(columns, i => Convert.ToString(rd.GetValue(i))));
				}
			}
			return rows;
		}

		public DatabaseTable FindTable(string name)
		{
			return Tables.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// A plain list dialog with OK and Cancel.
	/// </summary>
	public class dlgList : Form
	{
		protected ListBox listBox1 = new ListBox();

		public dlgList(string title)
		{
			Text = title;
			ClientSize = new System.Drawing.Size(260, 240);
			listBox1.SetBounds(10, 10, 240, 180);
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.SetBounds(90, 200, 75, 25);
			btOK.DialogResult = DialogResult.OK;
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.SetBounds(175, 200, 75, 25);
			btCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] {listBox1, btOK, btCancel});
			AcceptButton = btOK;
			CancelButton = btCancel;
			StartPosition = FormStartPosition.CenterParent;
		}
	}

	public class dlgSelTable : dlgList
	{
		public dlgSelTable() : base("Select table")
		{
		}
		public void LoadData(DatabaseSchema schema, string current)
		{
			foreach (DatabaseTable t in schema.Tables)
			{
				listBox1.Items.Add(t.Name);
			}
			listBox1.SelectedItem = current;
		}
		public string sTable
		{
			get { return listBox1.SelectedItem as string; }
		}
	}

	public class dlgSelParam : dlgList
	{
		public dlgSelParam() : base("Select parameter")
		{
		}
		public void LoadData(FieldList fields)
		{
			for (int i = 0; i < fields.Count; i++)
			{
				listBox1.Items.Add(fields[i]);
			}
		}
		public void SetSelection(EPField fld)
		{
			for (int i = 0; i < listBox1.Items.Count; i++)
			{
				if (((EPField)listBox1.Items[i]).Name == fld.Name)
				{
					listBox1.SelectedIndex = i;
				}
			}
		}
		public EPField objRet
		{
			get { return listBox1.SelectedItem as EPField; }
		}
	}
}
