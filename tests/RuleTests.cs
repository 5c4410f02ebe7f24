/*
 * xUnit tests that fix the rules the transfer component keeps, with no network. They cover how a
 * transfer type is read, which runs fire no events or only Start, and how a destination updates or
 * inserts rows. They also cover how a query keeps its parameters and timestamp, when a text file
 * is reloaded, and how the destination and method dialogs accept input. Most tests build small
 * databases with Db, assemble a transfer with C.Make and run it with C.Run, which saves it to an
 * .ept file and returns the events it fired. Dialog tests queue handlers with Modal.Answer for
 * each form shown, then check Modal.Done.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EPControl;
using Xunit;
using C = Component;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
	[Fact]
	public void TypeReadsAsEnumNameOrNumber()
	{
		// The type can be given as the enum itself, as a name in any case ("receiver"), as a
		// numeric string ("1" gives Sender) or as an integer (2 gives Receiver).
		Assert.Equal(enumDTType.Sender, PropDTType.ToDTType(enumDTType.Sender));
		Assert.Equal(enumDTType.Receiver, PropDTType.ToDTType("receiver"));
		Assert.Equal(enumDTType.Sender, PropDTType.ToDTType("1"));
		Assert.Equal(enumDTType.Receiver, PropDTType.ToDTType(2));
	}

	[Fact]
	public void StartSkipsWhatIsNotReady()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER); INSERT INTO src VALUES (1)");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER)");
		// a source with no fields: nothing fires, the timestamp stays
		EPDataTransfer perf = C.Make("a", enumDTType.Both, C.Query(src, "SELEC broken"), C.Dest(dst, "dst", "id"));
		// An empty string means no event fired at all.
		Assert.Equal("", C.Run(perf, Path.Combine(dir, "a.ept")));
		// The saved file is read back, so this checks the timestamp as it was persisted, not just
		// in memory.
		Assert.Equal(DateTime.MinValue, ((ClientDate)Program.Load(Path.Combine(dir, "a.ept")).getProperty(C.Timestamp, null)).dt);
		// Both with a destination that has no mapping: nothing fires
		perf = C.Make("b", enumDTType.Both, C.Query(src, "SELECT id FROM src"), C.Dest(dst, "dst"));
		Assert.Equal("", C.Run(perf, Path.Combine(dir, "b.ept")));
		// a Receiver whose destination is not ready does nothing
		perf = C.Make("c", enumDTType.Receiver, null, C.Dest("", "dst", "id"));
		Assert.Equal("", C.Run(perf, Path.Combine(dir, "c.ept")));
		// a Sender that cannot deliver fires Start only
		TransMethod m = new TransMethod();
		m.method = enumDTMethod.basLAN;
		m.lan = Path.Combine(dir, "nowhere");
		m.workFolder = dir;
		perf = C.Make("d", enumDTType.Sender, C.Query(src, "SELECT id FROM src"), null, m);
		// A missing LAN folder lets Start fire but stops the run before Finish; stripping \r makes
		// the comparison independent of line endings.
		Assert.Equal("fired: Start\n", C.Run(perf, Path.Combine(dir, "d.ept")).Replace("\r", ""));
		// with File, a Receiver has nothing to fetch
		m.method = enumDTMethod.File;
		// The method object is reused, so only its method changes from the previous case.
		perf = C.Make("d", enumDTType.Receiver, null, C.Dest(dst, "dst", "id"), m);
		Assert.Equal("fired: Start\n", C.Run(perf, Path.Combine(dir, "e.ept")).Replace("\r", ""));
	}

	[Fact]
	public void DestinationUpdatesByIndexedFieldsElseInserts()
	{
		string dir = Db.Dir();
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER, code TEXT, name TEXT); INSERT INTO dst VALUES (1, 'x', 'old')");
		DataTable dt = new DataTable();
		dt.Columns.Add("a");
		dt.Columns.Add("b");
		dt.Columns.Add("c");
		// The columns a, b and c map to id, code and name by position, since their names match
		// nothing in dst.
		dt.Rows.Add(1, "x", "new");
		dt.Rows.Add(1, "y", "other");
		// With id and code marked by *, row (1, x) finds the existing row and updates name from
		// old to new, while (1, y) matches nothing and is inserted.
		Assert.True(C.Dest(dst, "dst", "id*", "code*", "name").ReceiveData(dt, true));
		Assert.Equal(new[] {"1|x|new", "1|y|other"}, Db.Rows(dst, "SELECT * FROM dst ORDER BY rowid"));
		// With no field marked, nothing is matched, so both rows are inserted and the table grows
		// from 2 to 4 rows.
		Assert.True(C.Dest(dst, "dst", "id", "code", "name").ReceiveData(dt, true));
		Assert.Equal(4, Db.Rows(dst, "SELECT * FROM dst").Length);
		// An unknown table makes ReceiveData return false instead of throwing.
		Assert.False(C.Dest(dst, "missing", "id").ReceiveData(dt, true));
	}

	[Fact]
	public void QueryKeepsParameterValuesAndBindsTimestamp()
	{
		string dir = Db.Dir();
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, changed TEXT); INSERT INTO src VALUES (1, '2026-06-01 00:00:00'), (2, '2026-08-01 00:00:00')");
		DTSQuery q = C.Query(src, "SELECT id FROM src WHERE id >= @min");
		q.Parameters[0].Value = 2;
		q.SQL = "SELECT id, changed FROM src WHERE id >= @min AND changed > @Timestamp";
		// Setting new SQL keeps the value already given to @min, and the source fields are re-read
		// from the new select list.
		Assert.Equal(2, q.Parameters[0].Value);
		Assert.Equal("id,changed", q.SourceFields[0].Name + "," + q.SourceFields[1].Name);
		q.Timestamp = new DateTime(2026, 7, 1);
		DateTime before = DateTime.Now;
		// The cutoff lies between the two changed values and @min is 2, so only row 2 passes;
		// SQLite returns the integer as a long.
		Assert.Equal(2L, q.DataSource.Rows.Cast<DataRow>().Single()[0]);
		// Reading DataSource moves Timestamp forward to the time of the read.
		Assert.True(q.Timestamp >= before);
	}

	[Fact]
	public void TextFileLoadsOnlyOnceItChanged()
	{
		string dir = Db.Dir();
		string csv = Path.Combine(dir, "in.csv");
		File.WriteAllText(csv, "id,name\n1,a\n");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER UNIQUE, name TEXT)");
		DTSTextFile txt = new DTSTextFile();
		txt.FileName = csv;
		EPDataTransfer perf = C.Make("t", enumDTType.Both, txt, C.Dest(dst, "dst", "id*", "name"));
		string file = Path.Combine(dir, "t.ept");
		C.Run(perf, file);
		Db.Exec(dst, "UPDATE dst SET name = 'kept'");
		// The CSV is unchanged, so this run must not reload it and overwrite 'kept'.
		C.RunFile(file);
		Assert.Equal(new[] {"1|kept"}, Db.Rows(dst, "SELECT id, name FROM dst"));
		File.WriteAllText(csv, "id,name\n1,b\n2,c\n");
		// The write time is pushed ahead so the rewrite counts as a change even on coarse file
		// clocks.
		File.SetLastWriteTime(csv, DateTime.Now.AddSeconds(5));
		C.RunFile(file);
		// Row 1 is updated through the indexed id and row 2 is inserted.
		Assert.Equal(new[] {"1|b", "2|c"}, Db.Rows(dst, "SELECT id, name FROM dst ORDER BY id"));
	}

	/// <summary>
	/// Builds a list of named fields for the dialog to map from.
	/// </summary>
	static FieldList Fields(params string[] names)
	{
		FieldList list = new FieldList();
		foreach (string s in names)
		{
			EPField fld = new EPField();
			fld.Name = s;
			list.AddField(fld);
		}
		return list;
	}

	[Fact]
	public void DestDialogRefusesUntilMappedAndIndexesFirstFullyMappedUniqueIndex()
	{
		string dir = Db.Dir();
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER, code TEXT, nm TEXT, note TEXT);"
			+ "CREATE UNIQUE INDEX i1 ON dst (nm); CREATE UNIQUE INDEX i2 ON dst (id, code); CREATE UNIQUE INDEX i3 ON dst (code)");
		DTDest dest = C.Dest(dst, "dst");
		dlgPropDTDest dlg = new dlgPropDTDest();
		dlg.LoadData(Fields("id", "code", "name"), new DatabaseSchema(dst), dest);
		string warning = null;
		Modal.Answer(f =>
		{
			// The first OK comes before any mapping, so the dialog must refuse it and show the
			// warning caught by the second handler.
			Modal.Click(f, "btOK");
			DataGrid grid = Modal.Ctl<DataGrid>(f, "dataGrid1");
			// Row 2, column 1 is the third source field, name, which has no column of that name in
			// dst.
			grid.CurrentCell = new DataGridCell(2, 1);
			ComboBox cbx = grid.Controls.OfType<ComboBox>().Single();
			cbx.SelectedIndex = cbx.FindStringExact("note");
			Modal.Click(f, "btOK");
		}, f => { warning = f.Text; f.Close(); });
		Assert.Equal(DialogResult.OK, clsAppGlobals.ShowModule(dlg, null));
		Modal.Done();
		Assert.Equal("Data transfer destination", warning);
		Assert.Equal("id,code,note", string.Join(",", Enumerable.Range(0, 3).Select(i => dest.fields[i].Name)));
		string indexed = string.Join(",", Enumerable.Range(0, 3).Where(i => dest.fields[i].Indexed).Select(i => dest.fields[i].Name));
		// i1 never qualifies because nm stays unmapped; either fully mapped unique index, (id,
		// code) or (code), is accepted.
		Assert.True(indexed == "id,code" || indexed == "code", indexed);
	}

	/// <summary>
	/// The checks depend on the method and role. A mismatched or refused pair (a#, a b) blocks
	/// saving, but a mismatch in a box the method doesn't use (LAN, email sender with POP boxes)
	/// does not.
	/// </summary>
	[Theory]
	[InlineData(enumDTMethod.basFTP, true, "ftp", "a", "b", false)]
	[InlineData(enumDTMethod.basFTP, true, "ftp", "a#", "a#", false)]
	[InlineData(enumDTMethod.basLAN, true, "ftp", "a", "b", true)]
	[InlineData(enumDTMethod.basEmail, false, "pop", "a", "b", false)]
	[InlineData(enumDTMethod.basEmail, false, "pop", "a b", "a b", false)]
	[InlineData(enumDTMethod.basEmail, true, "pop", "a", "b", true)]
	[InlineData(enumDTMethod.basEmail, false, "pop", "Ab9", "Ab9", true)]
	public void MethodDialogChecksPasswordsOfTheMethodInUse(enumDTMethod method, bool bSender, string box, string pass, string pass2, bool saved)
	{
		TransMethod m = new TransMethod();
		m.method = method;
		dlgPropDTMethod dlg = new dlgPropDTMethod();
		dlg.LoadData(m, bSender);
		string group = null;
		Modal.Answer(new Action<Form>[] {f =>
		{
			group = f.Controls.OfType<GroupBox>().Single(g => g.Visible).Name;
			Modal.Ctl<TextBox>(f, box == "ftp" ? "txtFTPPass" : "txtPOPPass").Text = pass;
			Modal.Ctl<TextBox>(f, box == "ftp" ? "txtFTPPass2" : "txtPOPPass2").Text = pass2;
			Modal.Click(f, "btOK");
			// A refused OK leaves the form open, so Cancel closes it after the message form has
			// been dismissed by the next handler.
			if (f.Visible)
			{
				Modal.Click(f, "btCancel");
			}
		}}.Concat(saved ? new Action<Form>[0] : new Action<Form>[] {f => f.Close()}).ToArray());
		Assert.Equal(saved ? DialogResult.OK : DialogResult.Cancel, clsAppGlobals.ShowModule(dlg, null));
		Modal.Done();
		// Email shows the SMTP group to a sender and the POP group to a receiver; FTP and LAN each
		// have their own group.
		Assert.Equal(method == enumDTMethod.basEmail ? (bSender ? "grpSMTP" : "grpEmail") : (method == enumDTMethod.basFTP ? "grpFTP" : "grpLAN"), group);
	}
}
