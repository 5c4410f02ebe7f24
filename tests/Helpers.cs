/*
 * Test helpers for the component's xUnit tests. Modal answers the modal windows an editor opens: a
 * Windows Forms timer polls the open forms while a dialog's message loop runs, and hands each new
 * modal window the next queued action. Db makes SQLite files in fresh temp folders and reads rows
 * back as text. Component builds a component with chosen property values, saves it with
 * BinaryFormatter and runs Program.Main on the file, capturing what it prints. Modal's queue,
 * Console.Out and clsAppGlobals.RunMode are static and shared, which is why the assembly attribute
 * runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EPControl;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Answers the modal windows that open, in order; a window left over is closed and fails the test.
/// </summary>
static class Modal
{
	/// <summary>
	/// Answers still to give, in the order the windows are expected to open; Answer replaces the
	/// whole queue rather than adding to it.
	/// </summary>
	static Queue<Action<Form>> answers = new Queue<Action<Form>>();
	/// <summary>
	/// Never cleared, so each window object is handled by at most one tick; without it the same
	/// window would take a second answer on the next 50 ms tick.
	/// </summary>
	static HashSet<Form> seen = new HashSet<Form>();
	static List<string> stray = new List<string>();
	/// <summary>
	/// Created on first use and reused across tests. It ticks only while a message loop runs, such
	/// as inside the ShowDialog of the editor under test.
	/// </summary>
	static Timer timer;
	static DateTime deadline;

	/// <summary>
	/// Call before the code that opens the windows, since that code blocks until its dialogs close.
	/// </summary>
	public static void Answer(params Action<Form>[] actions)
	{
		answers = new Queue<Action<Form>>(actions);
		stray.Clear();
		deadline = DateTime.Now.AddSeconds(20);
		if (timer == null)
		{
			timer = new Timer();
			timer.Interval = 50;
			timer.Tick += Tick;
		}
		timer.Start();
	}

	static void Tick(object sender, EventArgs e)
	{
		// Past the 20-second deadline, every modal window still open is recorded as left open and
		// closed, so a stuck dialog fails the test instead of hanging it.
		if (DateTime.Now > deadline)
		{
			foreach (Form open in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToArray())
			{
				stray.Add(open.Text + ": left open");
				open.Close();
			}
		}
		// OpenForms lists forms in the order they opened, so LastOrDefault takes the most recent
		// unanswered modal window, such as a picker opened from a button on another dialog.
		Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !seen.Contains(x));
		if (f == null)
		{
			return;
		}
		seen.Add(f);
		if (answers.Count > 0 && DateTime.Now < deadline)
		{
			Action<Form> act = answers.Dequeue();
			// The action runs later from the form's message queue, not inside Tick. An action that
			// clicks a button opening a further dialog blocks in that dialog, and the timer keeps
			// answering the new window.
			f.BeginInvoke(new MethodInvoker(() =>
			{
				try
				{
					act(f);
				}
				catch (Exception ex)
				{
					// A failing action is recorded and its window closed, so Done reports the
					// window's title and the message.
					stray.Add(f.Text + ": " + ex.Message);
					f.Close();
				}
			}));
		}
		else
		{
			// A window with no answer left, or found after the deadline, is recorded by title and
			// closed.
			stray.Add(f.Text);
			f.BeginInvoke(new MethodInvoker(f.Close));
		}
	}

	/// <summary>
	/// Every answer was used and no other window opened.
	/// </summary>
	public static void Done()
	{
		// Example: Answer(a, b) followed by only one window leaves b in the queue, and the second
		// assertion fails.
		timer.Stop();
		Assert.Empty(stray);
		Assert.Empty(answers);
	}

	public static T Ctl<T>(Form f, string name) where T : Control
	{
		// Searches all nested controls and takes the first match. A missing name throws, which
		// inside an answer becomes a recorded failure.
		return (T)f.Controls.Find(name, true)[0];
	}

	public static void Click(Form f, string name)
	{
		Ctl<Button>(f, name).PerformClick();
	}

	/// <summary>
	/// Sets the object of a settings dialog, then OK.
	/// </summary>
	public static Action<Form> Settings<T>(Action<T> set)
	{
		// The cast assumes the grid shows an object of type T; the dialog is confirmed with its
		// btOK button.
		return f =>
		{
			set((T)Ctl<PropertyGrid>(f, "propertyGrid1").SelectedObject);
			Click(f, "btOK");
		};
	}

	/// <summary>
	/// Picks the entry of the window's list box that reads text, then OK.
	/// </summary>
	public static Action<Form> Pick(string text)
	{
		return f =>
		{
			// Only the form's direct controls are searched, and the first ListBox is used.
			ListBox lb = f.Controls.OfType<ListBox>().First();
			// FindStringExact gives -1 when no entry matches, and that index leaves nothing
			// selected.
			lb.SelectedIndex = lb.FindStringExact(text);
			// The accept button is used where the form sets one; otherwise a button named btOK is
			// clicked.
			if (f.AcceptButton != null)
			{
				f.AcceptButton.PerformClick();
			}
			else
			{
				Click(f, "btOK");
			}
		};
	}
}

static class Db
{
	public static string Dir()
	{
		// A new folder on each call, so databases and sent files from one test never meet
		// another's. The folders are not removed.
		string dir = Path.Combine(Path.GetTempPath(), "eptest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Create(string dir, string name, string sql)
	{
		string file = Path.Combine(dir, name);
		// Makes an empty database file; the SQL then runs against it.
		SqliteConnection.CreateFile(file);
		Exec(file, sql);
		return file;
	}

	public static void Exec(string file, string sql)
	{
		using (SqliteConnection cn = new SqliteConnection("Data Source=" + file))
		{
			cn.Open();
			// The tests pass several statements separated by semicolons in one call, for example
			// two CREATE TABLE statements.
			new SqliteCommand(sql, cn).ExecuteNonQuery();
		}
	}

	/// <summary>
	/// The rows as "a|b|c" lines, in the order of the SQL.
	/// </summary>
	public static string[] Rows(string file, string sql)
	{
		List<string> rows = new List<string>();
		using (SqliteConnection cn = new SqliteConnection("Data Source=" + file))
		{
			cn.Open();
			using (SqliteDataReader rd = new SqliteCommand(sql, cn).ExecuteReader())
			{
				while (rd.Read())
				{
					object[] vals = new object[rd.FieldCount];
					// Join calls ToString on each value, so the row (1, 'a') becomes "1|a" and a
					// NULL becomes an empty part.
					rd.GetValues(vals);
					rows.Add(string.Join("|", vals));
				}
			}
		}
		return rows.ToArray();
	}
}

static class Component
{
	/// <summary>
	/// Property indexes of the component, as passed to setProperty and its indexer; Job01 expects
	/// nine properties, with Destination at 3.
	/// </summary>
	public const int Name = 0, Enabled = 1, DataSource = 2, Destination = 3, Parameters = 4, Type = 5, Method = 6, Silent = 7, Timestamp = 8;

	public static EPDataTransfer Make(string name, object type, IEPDataSource src, DTDest dest, TransMethod method = null)
	{
		// Builds in design mode; RunFile puts this back after each run.
		clsAppGlobals.RunMode = false;
		EPDataTransfer perf = new EPDataTransfer();
		perf.InstanceName = name;
		perf.setDefault();
		// Properties are set in this order, Type first: Job02 shows that setting Type changes the
		// Method property. Silent is always true, so a failing run opens no message box unless a
		// test passes Silent=false.
		object[] vals = {type, src, dest, method, true};
		int[] ids = {Type, DataSource, Destination, Method, Silent};
		for (int i = 0; i < ids.Length; i++)
		{
			// A null argument leaves that property at the value setDefault gave it.
			if (vals[i] != null)
			{
				perf.setProperty(ids[i], null, vals[i]);
			}
		}
		return perf;
	}

	public static DTDest Dest(string db, string table, params string[] fields)
	{
		DTDest dest = new DTDest();
		dest.DatabaseFile = db;
		dest.TableName = table;
		dest.fields = new FieldList();
		foreach (string f in fields)
		{
			EPField fld = new EPField();
			// A trailing star marks an indexed field: "id*" becomes the field id with Indexed
			// true.
			fld.Name = f.TrimEnd('*');
			fld.Indexed = f.EndsWith("*");
			dest.fields.AddField(fld);
		}
		return dest;
	}

	public static DTSQuery Query(string db, string sql)
	{
		DTSQuery q = new DTSQuery();
		q.DatabaseFile = db;
		q.SQL = sql;
		return q;
	}

	/// <summary>
	/// Saves the component as the design window does, then runs the example on it; what it printed.
	/// </summary>
	public static string Run(EPDataTransfer perf, string file, params string[] args)
	{
		using (FileStream fs = File.Create(file))
		{
			// Writes the same serialized form that Program.Load reads back in Job06.
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(fs, perf);
		}
		return RunFile(file, args);
	}

	public static string RunFile(string file, params string[] args)
	{
		// Console output is captured so a test can compare the "fired: ..." lines that a run
		// prints.
		TextWriter old = Console.Out;
		StringWriter sw = new StringWriter();
		Console.SetOut(sw);
		try
		{
			// Extra arguments such as "Enabled=false" or "@min=2" follow the file name.
			Program.Main(new[] {"run", file}.Concat(args).ToArray());
		}
		finally
		{
			// Restored in finally, so a run that throws still leaves the console and design mode
			// as they were for the next test.
			Console.SetOut(old);
			clsAppGlobals.RunMode = false;
		}
		return sw.ToString();
	}
}
