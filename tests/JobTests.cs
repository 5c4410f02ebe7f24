/*
 * Each test drives one feature of the data-transfer component. It either answers its property
 * editors through Modal or saves the component and runs the file through Program.Main, then checks
 * the property values, the printed event lines, the SQLite rows or the files left in folders.
 * Component builds most setups, and Db creates a fresh folder with its own databases for each
 * test.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EPArrayList;
using EPControl;
using Xunit;
using C = Component;

/// <summary>
/// One test a job of shared/jobs.md, through the component as the example joins it.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Destination rows compared as "id|name", ordered by id.
	/// </summary>
	const string Rows = "SELECT id, name FROM dst ORDER BY id";

	/// <summary>
	/// The counts and names checked here are the ones the other tests index by: nine properties,
	/// method 2 named SetParameter, data source 0 named DataQuery.
	/// </summary>
	[Fact]
	public void Job01_LoadListsPropertiesEventsAndMethodsFromUITexts()
	{
		EPDataTransfer perf = new EPDataTransfer();
		Assert.Equal("DataTransfer", perf.StaticTypeName);
		Assert.Equal("Data", perf.StaticCategory);
		Assert.NotNull(perf.ImageIcon);
		Assert.Equal(9, perf.Count);
		Assert.Equal("Destination", perf.GetPropertyName(C.Destination));
		Assert.Equal(2, perf.getEventCount());
		Assert.Equal("Finish", perf.getEventNameByID(perf.getEventByIndex(1).getBaseEvent().EventID));
		Assert.Equal(4, perf.getMethodCount());
		Assert.Equal("SetParameter", perf.getMethod(2).MethodName);
		Assert.Equal("DataQuery", EPDataTransfer.dsList[0].Name);
		Assert.Equal(typeof(DTSTextFile), EPDataTransfer.dsList[1].type);
	}

	/// <summary>
	/// Setting Method to basLAN under type Both is expected to be replaced by Same and locked. A
	/// Type given as the string "Receiver" is expected to unlock Method, set it to File and tell
	/// the method descriptor its type.
	/// </summary>
	[Fact]
	public void Job02_TypeLocksMethod()
	{
		EPDataTransfer perf = C.Make("t", enumDTType.Both, null, null);
		TransMethod m = new TransMethod();
		m.method = enumDTMethod.basLAN;
		perf.setProperty(C.Method, null, m);
		Assert.Equal(enumDTMethod.Same, PropDTMethod.ToDTMethod(perf[C.Method].objProperty.getCoreValue()).method);
		Assert.True(perf[C.Method].bReadOnly);
		perf.setProperty(C.Type, null, "Receiver");
		Assert.Equal(enumDTMethod.File, PropDTMethod.ToDTMethod(perf[C.Method].objProperty.getCoreValue()).method);
		Assert.False(perf[C.Method].bReadOnly);
		Assert.Equal(enumDTType.Receiver, ((PropDTMethodDesc)perf[C.Method]).dtType);
	}

	[Fact]
	public void Job03_DataSourceEditorPicksTypeAndSettings()
	{
		string dir = Db.Dir();
		string db = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT)");
		EPDataTransfer perf = new EPDataTransfer();
		string selected = null;
		// The first window only reads the default list selection and cancels, so the first
		// EditValue must return false. The next two windows pick DataQuery and fill in its
		// settings.
		Modal.Answer(f => { selected = Modal.Ctl<ListBox>(f, "listBox1").SelectedItem.ToString(); Modal.Click(f, "btCancel"); },
			Modal.Pick("DataQuery"),
			Modal.Settings<DTSQuery>(q => { q.DatabaseFile = db; q.SQL = "SELECT id, name FROM src WHERE id > @min"; }));
		Assert.False(perf[C.DataSource].EditValue(null));
		Assert.True(perf[C.DataSource].EditValue(null));
		Modal.Done();
		Assert.Equal("DataQuery", selected);
		// Parameters are expected to come from the @min name in the query text, and the
		// destination's source fields from its selected columns.
		FieldList pars = (FieldList)perf[C.Parameters].objProperty.getCoreValue();
		Assert.Equal("@min", pars[0].Name);
		Assert.Equal("name", ((PropDTDestDesc)perf[C.Destination]).sourceFields[1].Name);

		File.WriteAllText(Path.Combine(dir, "a.csv"), "id,name\n1,x\n");
		Modal.Answer(Modal.Pick("TextFile"), Modal.Settings<DTSTextFile>(t => t.FileName = Path.Combine(dir, "a.csv")));
		Assert.True(perf[C.DataSource].EditValue(null));
		Modal.Done();
		Assert.IsType<DTSTextFile>(perf[C.DataSource].objProperty.getCoreValue());
		// Switching the source to a text file is expected to clear the query parameters.
		Assert.Null(perf[C.Parameters].objProperty.getCoreValue());
	}

	[Fact]
	public void Job04_DestinationEditorMapsFieldsOfPickedTable()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT)");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE other (x); CREATE TABLE dst (id INTEGER UNIQUE, name TEXT)");
		EPDataTransfer perf = C.Make("t", enumDTType.Both, C.Query(src, "SELECT id, name FROM src"), null);
		// The third answer clicks btTable, which blocks in a table picker until the fourth answer
		// picks dst. Only after that does btOK confirm the mapping.
		Modal.Answer(Modal.Pick("DataTable"),
			Modal.Settings<DTDest>(d => d.DatabaseFile = dst),
			f => { Modal.Click(f, "btTable"); Modal.Click(f, "btOK"); },
			Modal.Pick("dst"));
		Assert.True(perf[C.Destination].EditValue(null));
		Modal.Done();
		DTDest dest = PropDTDest.ToDTDest(perf[C.Destination].objProperty.getCoreValue());
		Assert.Equal("dst", dest.TableName);
		Assert.Equal("id,name", dest.fields[0].Name + "," + dest.fields[1].Name);
		// id is expected to be indexed because dst declares it UNIQUE; name is not.
		Assert.True(dest.fields[0].Indexed);
		Assert.False(dest.fields[1].Indexed);
		Assert.True(dest.IsReady);

		// The unchanged settings keep dst.db. The mapping window and the window that follows
		// picking "other" are closed rather than confirmed, so the edit is expected to report no
		// change.
		Modal.Answer(Modal.Pick("DataTable"), Modal.Settings<DTDest>(d => { }),
			f => { Modal.Click(f, "btTable"); Modal.Click(f, "btOK"); f.Close(); },
			Modal.Pick("other"), f => f.Close());
		Assert.False(perf[C.Destination].EditValue(null));
		Modal.Done();
	}

	[Fact]
	public void Job05_MethodEditorSetsLanFolder()
	{
		EPDataTransfer perf = C.Make("t", enumDTType.Sender, null, null);
		Modal.Answer(f =>
		{
			Assert.Equal("Data sending method", Modal.Ctl<Label>(f, "label1").Text);
			Modal.Ctl<RadioButton>(f, "rdoLan").Checked = true;
			Modal.Ctl<TextBox>(f, "txtLanFolder").Text = "/tmp/lan";
			Modal.Click(f, "btOK");
		});
		Assert.True(perf[C.Method].EditValue(null));
		Modal.Done();
		TransMethod m = PropDTMethod.ToDTMethod(perf[C.Method].objProperty.getCoreValue());
		Assert.Equal(enumDTMethod.basLAN, m.method);
		Assert.Equal("/tmp/lan", m.lan);
	}

	[Fact]
	public void Job06_SaveAndReloadKeepsPropertiesAndThisMachinesTimestamp()
	{
		string dir = Db.Dir();
		TransMethod m = new TransMethod();
		m.method = enumDTMethod.basLAN;
		m.lan = dir;
		EPDataTransfer perf = C.Make("saved", enumDTType.Sender, C.Query("a.db", "SELECT @x"), C.Dest("b.db", "t", "id*"), m);
		ClientDate cd = (ClientDate)perf[C.Timestamp].objProperty.getCoreValue();
		cd.dt = new DateTime(2026, 1, 2);
		cd.SaveSettings();
		cd.dt = new DateTime(2000, 1, 1);
		string file = Path.Combine(dir, "saved.ept");
		C.Run(perf, file, "Enabled=false");
		EPDataTransfer back = Program.Load(file);
		Assert.Equal("saved", back.InstanceName);
		Assert.Equal("Sender", back.getProperty(C.Type, null).ToString());
		Assert.Equal("SELECT @x", back.getProperty(C.DataSource, null).ToString());
		Assert.Equal("@x", ((FieldList)back.getProperty(C.Parameters, null))[0].Name);
		Assert.True(((DTDest)back.getProperty(C.Destination, null)).fields[0].Indexed);
		Assert.Equal(dir, ((TransMethod)back.getProperty(C.Method, null)).lan);
		Assert.True((bool)back.getProperty(C.Silent, null));
		Assert.Equal(new DateTime(2026, 1, 2), ((ClientDate)back.getProperty(C.Timestamp, null)).dt);
	}

	[Fact]
	public void Job07_BothCopiesRowsThenOnlyWhatChanged()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT, changed TEXT);"
			+ "INSERT INTO src VALUES (1, 'a', '2000-01-01'), (2, 'b', '2000-01-01')");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER UNIQUE, name TEXT)");
		EPDataTransfer perf = C.Make("both", enumDTType.Both,
			C.Query(src, "SELECT id, name FROM src WHERE changed > @Timestamp"), C.Dest(dst, "dst", "id*", "name"));
		string file = Path.Combine(dir, "both.ept");
		// Carriage returns are removed so the expected lines match on any platform.
		Assert.Equal("fired: Start\nfired: Finish\n", C.Run(perf, file).Replace("\r", ""));
		Assert.Equal(new[] {"1|a", "2|b"}, Db.Rows(dst, Rows));
		// Every destination name is reset, and only source rows whose changed value is later than
		// the last run are edited or added. The second run should then touch rows 2 and 3 and
		// leave row 1 as 'old'.
		Db.Exec(dst, "UPDATE dst SET name = 'old'");
		Db.Exec(src, "UPDATE src SET name = 'B', changed = '9999-01-01' WHERE id = 2; INSERT INTO src VALUES (3, 'c', '9999-01-01')");
		C.RunFile(file);
		Assert.Equal(new[] {"1|old", "2|B", "3|c"}, Db.Rows(dst, Rows));
	}

	/// <summary>
	/// A transfer method with a LAN folder and a work folder; basLAN unless a test passes another
	/// method.
	/// </summary>
	static TransMethod Lan(string lan, string work, enumDTMethod method = enumDTMethod.basLAN)
	{
		TransMethod m = new TransMethod();
		m.method = method;
		m.lan = lan;
		m.workFolder = work;
		return m;
	}

	[Fact]
	public void Job08_SenderWritesWorkFileAndDeliversByLan()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT); INSERT INTO src VALUES (1, 'a')");
		string lan = Directory.CreateDirectory(Path.Combine(dir, "lan")).FullName;
		string work = Directory.CreateDirectory(Path.Combine(dir, "work")).FullName;
		EPDataTransfer perf = C.Make("feed", enumDTType.Sender, C.Query(src, "SELECT id, name FROM src"), null, Lan(lan, work));
		// The sent file is expected in the work folder, named after the instance, with a copy of
		// the same name in the LAN folder.
		Assert.Contains("fired: Finish", C.Run(perf, Path.Combine(dir, "s.ept")));
		string sent = Path.GetFileName(Assert.Single(Directory.GetFiles(work, "feed_*.xml")));
		Assert.Equal(sent, Path.GetFileName(Assert.Single(Directory.GetFiles(lan))));

		// With the File method the work folder gains a second file, but nothing more reaches the
		// LAN folder.
		perf.setProperty(C.Method, null, Lan(lan, work, enumDTMethod.File));
		Assert.Contains("fired: Finish", C.Run(perf, Path.Combine(dir, "s.ept")));
		Assert.Equal(2, Directory.GetFiles(work).Length);
		Assert.Single(Directory.GetFiles(lan));

		ClientDate cd = (ClientDate)perf[C.Timestamp].objProperty.getCoreValue();
		cd.LoadSettings();
		DateTime last = cd.dt;
		// A LAN folder that does not exist should stop the run before Finish and leave the stored
		// timestamp where it was.
		perf.setProperty(C.Method, null, Lan(Path.Combine(dir, "gone"), work));
		Assert.DoesNotContain("fired: Finish", C.Run(perf, Path.Combine(dir, "s.ept")));
		cd.LoadSettings();
		Assert.Equal(last, cd.dt);
	}

	[Fact]
	public void Job09_ReceiverLoadsWhatItsSenderSent()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT); INSERT INTO src VALUES (1, 'a')");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER, name TEXT)");
		string lan = Directory.CreateDirectory(Path.Combine(dir, "lan")).FullName;
		string work = Directory.CreateDirectory(Path.Combine(dir, "work")).FullName;
		// The sender keeps its work files in the test folder and runs twice, the second time after
		// the name changes to 'b', so two files wait in the LAN folder.
		EPDataTransfer sender = C.Make("feed", enumDTType.Sender, C.Query(src, "SELECT id, name FROM src"), null, Lan(lan, dir));
		C.Run(sender, Path.Combine(dir, "s.ept"));
		Db.Exec(src, "UPDATE src SET name = 'b'");
		C.RunFile(Path.Combine(dir, "s.ept"));
		// The receiver shares the instance name "feed" with the sender. It is expected to load
		// both files in order, empty the LAN folder and move them into its own work folder.
		EPDataTransfer receiver = C.Make("feed", enumDTType.Receiver, null, C.Dest(dst, "dst", "id", "name"), Lan(lan, work));
		Assert.Equal("fired: Start\nfired: Finish\n", C.Run(receiver, Path.Combine(dir, "r.ept")).Replace("\r", ""));
		Assert.Equal(new[] {"1|a", "1|b"}, Db.Rows(dst, "SELECT id, name FROM dst ORDER BY rowid"));
		Assert.Empty(Directory.GetFiles(lan));
		Assert.Equal(2, Directory.GetFiles(work).Length);
		// A second receiver run finds nothing to load and prints only Start.
		Assert.Equal("fired: Start\n", C.RunFile(Path.Combine(dir, "r.ept")).Replace("\r", ""));
	}

	[Fact]
	public void Job10_SetParameterByNameAndInDesignWithDlgSelParam()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT); INSERT INTO src VALUES (1, 'a'), (2, 'b')");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER UNIQUE, name TEXT)");
		EPDataTransfer perf = C.Make("p", enumDTType.Both, C.Query(src, "SELECT id, name FROM src WHERE id >= @min"), C.Dest(dst, "dst", "id*", "name"));
		// The "@min=2" argument sets the query parameter for this run, so only row 2 is copied.
		C.Run(perf, Path.Combine(dir, "p.ept"), "@min=2");
		Assert.Equal(new[] {"2|b"}, Db.Rows(dst, Rows));

		// The first parameter of SetParameter has an editor that lists the query's parameters;
		// picking @min stores an EPField with that name.
		clsMethod setParm = perf.getMethod(2);
		Modal.Answer(Modal.Pick("@min"));
		Assert.True(setParm.getParameterType(0).EditValue(null));
		Modal.Done();
		Assert.Equal("@min", ((EPField)setParm.getParameterType(0).objProperty.getValue()).Name);
	}

	[Fact]
	public void Job11_SetPropChangesWhatIsMoved()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT); INSERT INTO src VALUES (1, 'a')");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER UNIQUE, name TEXT)");
		EPDataTransfer perf = C.Make("p", enumDTType.Sender, C.Query(src, "SELECT id, name FROM src"), C.Dest(dst, "dst", "id*", "name"));
		// The component is saved as a Sender. Type=Both on the command line makes the later run
		// copy into dst, while Enabled=false prints nothing.
		Assert.Equal("", C.Run(perf, Path.Combine(dir, "p.ept"), "Type=Both", "Enabled=false"));
		C.RunFile(Path.Combine(dir, "p.ept"), "Type=Both");
		Assert.Equal(new[] {"1|a"}, Db.Rows(dst, Rows));
	}

	[Fact]
	public void Job12_AssignActionsAttachesTaskToEvent()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT)");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER, name TEXT)");
		EPDataTransfer perf = C.Make("p", enumDTType.Both, C.Query(src, "SELECT id, name FROM src"), C.Dest(dst, "dst", "id", "name"));
		string fired = "";
		// The task loader records the action ID it is given, so firing the event shows which
		// action was attached.
		clsAppGlobals.OnLoadEventHandler = (bIsAction, id) => new clsTask(() => fired += id);
		clsEventID ev = new clsEventID();
		ev.EventID = 101;
		clsPerformerActions acts = new clsPerformerActions();
		acts.ActionID = 7;
		// Attaches action 7 to event 101; the Start method is then expected to run it.
		Program.Do(perf, "AssignActions", Program.Value(ev), Program.Value(acts));
		Program.Do(perf, "Start");
		Assert.Equal("7", fired);
	}

	[Fact]
	public void Job13_ErrorsAreLoggedAndShownUnlessSilent()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT); INSERT INTO src VALUES (1, 'a')");
		string missing = Path.Combine(dir, "missing.db");
		EPDataTransfer perf = C.Make("p", enumDTType.Both, C.Query(src, "SELECT id, name FROM src"), C.Dest(missing, "dst", "id", "name"));
		// The stub host's NotifyException writes to this folder only when the Windows special
		// folder path is empty, so the size check relies on that case.
		string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "easyplay.log");
		long size = File.Exists(log) ? new FileInfo(log).Length : 0;
		// A destination database that is missing should still end with Finish, log the failure,
		// not create the file and not store a timestamp.
		Assert.Contains("fired: Finish", C.Run(perf, Path.Combine(dir, "p.ept")));
		Assert.True(new FileInfo(log).Length > size);
		Assert.False(File.Exists(missing));
		ClientDate cd = (ClientDate)perf[C.Timestamp].objProperty.getCoreValue();
		cd.LoadSettings();
		Assert.Equal(DateTime.MinValue, cd.dt);

		string caption = null;
		// With Silent=false the error should open a single modal window captioned EPDataTransfer,
		// which this answer closes.
		Modal.Answer(f => { caption = f.Text; f.Close(); });
		C.RunFile(Path.Combine(dir, "p.ept"), "Silent=false");
		Modal.Done();
		Assert.Equal("EPDataTransfer", caption);
	}

	/// <summary>
	/// Each name in the comma-separated list must exist in the test's base directory; MailKit.dll
	/// must be listed and EPHost.dll must not.
	/// </summary>
	[Fact]
	public void Job15_DistributionFilesLieBesideTheComponent()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		string[] files = new EPDataTransfer().DistributionFiles().Split(',');
		Assert.Contains("MailKit.dll", files);
		Assert.DoesNotContain("EPHost.dll", files);
		Assert.All(files, f => Assert.True(File.Exists(Path.Combine(dir, f)), f));
	}
}
