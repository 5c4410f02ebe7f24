/*
 * Defines both ends of a transfer and a saved per-user time. The sources produce a DataTable from
 * an SQLite query or from a comma-separated file. The destination writes rows into an SQLite
 * table, and ClientDate keeps a time in a settings file. Each source caches its table until
 * ClearData and moves its Timestamp forward. The query can bind that time as @Timestamp, while the
 * text file uses it to skip a file that has not been rewritten. DTSQuery opens its connections
 * through DTDest.Open. Cached tables are NonSerialized, so a source that was loaded from a file
 * fetches its data again on first use.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms.Design;
using Mono.Data.Sqlite;

namespace EPControl
{
	/// <summary>
	/// Where the rows come from. DataSourceTypeList finds it by this name.
	/// </summary>
	public interface IEPDataSource
	{
		FieldList Parameters { get; }
		FieldList SourceFields { get; }
		DateTime Timestamp { get; set; }
		DataTable DataSource { get; }
		/// <summary>
		/// Drops the cached table, so the next read of DataSource fetches again.
		/// </summary>
		void ClearData();
	}

	/// <summary>
	/// Where the rows go. DataDestinationTypeList finds it by this name.
	/// </summary>
	public interface IEPDataDest
	{
		bool IsReady { get; }
		bool ReceiveData(DataTable dt, bool bSilent);
	}

	/// <summary>
	/// A query on a database file. Its parameters are the SQL's @names; one named @Timestamp
	/// gets the timestamp.
	/// </summary>
	[Serializable]
	public class DTSQuery : IEPDataSource
	{
		private string sDatabase = "";
		private string sSQL = "";
		private FieldList parameters = new FieldList();
		private FieldList fields = new FieldList();
		private DateTime timestamp;
		/// <summary>
		/// Not saved with the component, so the table is null after deserializing and the next read
		/// runs the query.
		/// </summary>
		[NonSerialized]
		private DataTable table = null;

		[Description("The database file to query.")]
		[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
		public string DatabaseFile
		{
			get { return sDatabase; }
			set
			{
				sDatabase = value;
				// Refreshes the list of result columns. The SQL setter does the same, so the two
				// can be set in either order.
				readFields();
			}
		}

		[Description("The query. @name marks a parameter; @Timestamp gets the time of the last transfer.")]
		public string SQL
		{
			get { return sSQL; }
			set
			{
				sSQL = value;
				// parameters that stay keep their values
				FieldList newParams = new FieldList();
				// Repeated names collapse into one parameter: "a=@x OR b=@x" gives a single @x. An
				// existing parameter is kept, along with its value, only when its name matches
				// exactly, including case.
				foreach (Match m in Regex.Matches(sSQL, @"@\w+"))
				{
					if (newParams[m.Value] == null)
					{
						EPField fld = parameters[m.Value];
						newParams.AddField(fld != null ? fld : new EPField { Name = m.Value });
					}
				}
				parameters = newParams;
				readFields();
			}
		}

		[Browsable(false)]
		public FieldList Parameters
		{
			get { return parameters; }
		}

		[Browsable(false)]
		public FieldList SourceFields
		{
			get { return fields; }
		}

		[Browsable(false)]
		public DateTime Timestamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}

		/// <summary>
		/// Runs the SQL once until ClearData; Timestamp becomes the time it ran.
		/// </summary>
		[Browsable(false)]
		public DataTable DataSource
		{
			get
			{
				if (table == null)
				{
					// The time is taken before the query runs and stored only after Fill succeeds.
					// A failed query therefore leaves the old Timestamp. Rows written while a
					// query runs fall after the new Timestamp.
					DateTime ran = DateTime.Now;
					using (SqliteConnection cn = DTDest.Open(sDatabase))
					using (SqliteDataAdapter da = new SqliteDataAdapter(command(cn)))
					{
						DataTable dt = new DataTable("DataSource");
						da.Fill(dt);
						table = dt;
					}
					timestamp = ran;
				}
				return table;
			}
		}

		public void ClearData()
		{
			table = null;
		}

		private SqliteCommand command(SqliteConnection cn)
		{
			SqliteCommand cmd = new SqliteCommand(sSQL, cn);
			for (int i = 0; i < parameters.Count; i++)
			{
				object val = parameters[i].Value;
				if (string.Equals(parameters[i].Name, "@Timestamp", StringComparison.OrdinalIgnoreCase))
				{
					// The @Timestamp name is matched here ignoring case, and its value always
					// comes from Timestamp rather than from the parameter's Value. A null value is
					// bound as DBNull.
					val = timestamp;
				}
				cmd.Parameters.AddWithValue(parameters[i].Name, val != null ? val : DBNull.Value);
			}
			return cmd;
		}

		// the query's result columns; none while the database or the SQL is not usable
		private void readFields()
		{
			fields = new FieldList();
			try
			{
				using (SqliteConnection cn = DTDest.Open(sDatabase))
				using (SqliteDataReader rd = command(cn).ExecuteReader(CommandBehavior.SchemaOnly))
				{
					for (int i = 0; i < rd.FieldCount; i++)
					{
						fields.AddField(new EPField { Name = rd.GetName(i) });
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public override string ToString()
		{
			return sSQL;
		}
	}

	/// <summary>
	/// A comma-separated text file whose first line holds the field names.
	/// </summary>
	[Serializable]
	public class DTSTextFile : IEPDataSource
	{
		private string sFile = "";
		private FieldList fields = new FieldList();
		private DateTime timestamp;
		[NonSerialized]
		private DataTable table = null;

		[Description("The comma-separated file; its first line holds the field names.")]
		[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
		public string FileName
		{
			get { return sFile; }
			set
			{
				// The field names are the first line split on commas, without any handling of
				// quotes. A missing file gives an empty list.
				sFile = value;
				fields = new FieldList();
				if (File.Exists(sFile))
				{
					foreach (string s in readLine(File.ReadAllLines(sFile), 0))
					{
						fields.AddField(new EPField { Name = s });
					}
				}
			}
		}

		[Browsable(false)]
		public FieldList Parameters
		{
			// Text files take no parameters, so callers get null rather than an empty list.
			get { return null; }
		}

		[Browsable(false)]
		public FieldList SourceFields
		{
			get { return fields; }
		}

		[Browsable(false)]
		public DateTime Timestamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}

		/// <summary>
		/// The rows, only when the file was written after Timestamp, which becomes that write time.
		/// </summary>
		[Browsable(false)]
		public DataTable DataSource
		{
			get
			{
				// A cached table is returned whatever the file's write time. Otherwise the file is
				// read only when its write time is strictly later than Timestamp, and null is
				// returned when it is not. Timestamp starts at DateTime.MinValue, so the first
				// read of an existing file always loads it.
				DateTime written = File.GetLastWriteTime(sFile);
				if (table == null && written > timestamp)
				{
					string[] lines = File.ReadAllLines(sFile);
					DataTable dt = new DataTable("DataSource");
					foreach (string s in readLine(lines, 0))
					{
						dt.Columns.Add(s);
					}
					for (int i = 1; i < lines.Length; i++)
					{
						if (lines[i].Length > 0)
						{
							// Empty lines are skipped. A line with fewer values than there are
							// columns leaves the remaining columns null. A line with more values
							// makes Rows.Add throw.
							dt.Rows.Add(readLine(lines, i));
						}
					}
					table = dt;
					timestamp = written;
				}
				return table;
			}
		}

		public void ClearData()
		{
			table = null;
		}

		private static string[] readLine(string[] lines, int i)
		{
			// An index past the end gives an empty array, so an empty file yields no columns.
			return i < lines.Length ? lines[i].Split(',') : new string[0];
		}

		public override string ToString()
		{
			return sFile;
		}
	}

	/// <summary>
	/// A table of a database file; entry i of fields receives source column i.
	/// </summary>
	[Serializable]
	public class DTDest : IEPDataDest
	{
		private string sDatabase = "";
		public string TableName = "";
		/// <summary>
		/// Mapped by position, not by name: entry i is the destination column that receives column
		/// i of each source row.
		/// </summary>
		public FieldList fields = null;

		[Description("The database file that holds the destination table.")]
		[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
		public string DatabaseFile
		{
			get { return sDatabase; }
			set { sDatabase = value; }
		}

		[Browsable(false)]
		public bool IsReady
		{
			get { return sDatabase.Length > 0 && !string.IsNullOrEmpty(TableName) && fields != null && fields.Count > 0; }
		}

		internal static SqliteConnection Open(string sFile)
		{
			// FailIfMissing makes a missing file throw instead of creating an empty database.
			SqliteConnection cn = new SqliteConnection("Data Source=" + sFile + ";FailIfMissing=True");
			cn.Open();
			return cn;
		}

		private static string quote(string sName)
		{
			// Doubles any quotes inside the name: my"tab becomes "my""tab".
			return "\"" + sName.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Inserts each row; where fields are Indexed, a row with the same indexed values is
		/// updated instead.
		/// </summary>
		public bool ReceiveData(DataTable dt, bool bSilent)
		{
			try
			{
				// For fields A, which is Indexed, and B, this builds the following. sCols is
				// "A","B". sVals is @p0,@p1. sSet is "A"=@p0,"B"=@p1. sWhere is "A"=@p0.
				string sCols = "", sVals = "", sSet = "", sWhere = "";
				for (int i = 0; i < fields.Count; i++)
				{
					string sCol = quote(fields[i].Name), sPar = "@p" + i;
					sCols += (i > 0 ? "," : "") + sCol;
					sVals += (i > 0 ? "," : "") + sPar;
					sSet += (i > 0 ? "," : "") + sCol + "=" + sPar;
					if (fields[i].Indexed)
					{
						sWhere += (sWhere.Length > 0 ? " AND " : "") + sCol + "=" + sPar;
					}
				}
				using (SqliteConnection cn = Open(sDatabase))
				using (SqliteTransaction tr = cn.BeginTransaction())
				{
					SqliteCommand insert = new SqliteCommand("INSERT INTO " + quote(TableName) + " (" + sCols + ") VALUES (" + sVals + ")", cn, tr);
					// When no field is Indexed, sWhere is empty. The check below then skips this
					// command entirely.
					SqliteCommand update = new SqliteCommand("UPDATE " + quote(TableName) + " SET " + sSet + " WHERE " + sWhere, cn, tr);
					foreach (DataRow row in dt.Rows)
					{
						insert.Parameters.Clear();
						update.Parameters.Clear();
						for (int i = 0; i < fields.Count; i++)
						{
							// Source values are taken by position. A source row with fewer columns
							// than there are fields throws. Because Commit is never reached, none
							// of the rows from this call are kept.
							insert.Parameters.AddWithValue("@p" + i, row[i]);
							update.Parameters.AddWithValue("@p" + i, row[i]);
						}
						// An upsert. The update runs first, and an insert follows only when the
						// update changed no row, or when there are no indexed fields.
						if (sWhere.Length == 0 || update.ExecuteNonQuery() == 0)
						{
							insert.ExecuteNonQuery();
						}
					}
					tr.Commit();
				}
				return true;
			}
			catch (Exception ex)
			{
				TransMethod.ReportError(ex, bSilent);
				return false;
			}
		}

		public override string ToString()
		{
			return TableName;
		}
	}

	/// <summary>
	/// The time of this machine's last transfer, kept in this user's settings under a key of its own.
	/// </summary>
	[Serializable]
	public class ClientDate
	{
		/// <summary>
		/// DateTime.MinValue until LoadSettings finds a saved value.
		/// </summary>
		public DateTime dt = DateTime.MinValue;
		/// <summary>
		/// A new key for each new instance. The key is serialized with the object, so a saved
		/// component finds its own line again after it is reloaded.
		/// </summary>
		private string sKey = Guid.NewGuid().ToString("N");

		private static string settingsFile
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EPDataTransfer.settings"); }
		}

		/// <summary>
		/// If the key appears on several lines, the last one wins. With no matching line, the value
		/// stays MinValue. A line that is not a number throws FormatException.
		/// </summary>
		public void LoadSettings()
		{
			dt = DateTime.MinValue;
			if (File.Exists(settingsFile))
			{
				foreach (string s in File.ReadAllLines(settingsFile))
				{
					if (s.StartsWith(sKey + "="))
					{
						dt = new DateTime(long.Parse(s.Substring(sKey.Length + 1)));
					}
				}
			}
		}

		/// <summary>
		/// Every line with this key is replaced by a single new one holding the tick count. Lines
		/// belonging to other keys are kept.
		/// </summary>
		public void SaveSettings()
		{
			string[] lines = File.Exists(settingsFile) ? File.ReadAllLines(settingsFile) : new string[0];
			lines = Array.FindAll(lines, s => !s.StartsWith(sKey + "="));
			Array.Resize(ref lines, lines.Length + 1);
			lines[lines.Length - 1] = sKey + "=" + dt.Ticks;
			Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
			File.WriteAllLines(settingsFile, lines);
		}

		public override string ToString()
		{
			return dt.ToString();
		}
	}
}
