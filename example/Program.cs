// The host's part: creates the component and sets it going, as the designer host would.
//   example design FILE                              edit the component's properties, save to FILE
//   example run FILE [Prop=value ...] [@param=value ...]  load FILE and run Start
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using EPArrayList;
using EPControl;

/// <summary>
/// STAThread puts the main thread in a single-threaded apartment, which Windows Forms needs for its
/// dialogs. A "design" command line blocks in the form's message loop until the window closes. A
/// "run" command line runs without a window. Any other command line prints the usage and returns 1.
/// </summary>
public static class Program
{
	[STAThread]
	public static int Main(string[] args)
	{
		if (args.Length >= 2 && args[0] == "design")
		{
			Application.Run(new DesignWindow(args[1]));
			return 0;
		}
		if (args.Length >= 2 && args[0] == "run")
		{
			Run(args);
			return 0;
		}
		Console.Error.WriteLine("usage: example design FILE | example run FILE [Prop=value ...] [@param=value ...]");
		return 1;
	}

	/// <summary>
	/// Reads the component that DesignWindow.Save wrote with the same BinaryFormatter.
	/// OnDeserialize is called before the component is returned, so every caller gets a component
	/// whose post-load step has already run.
	/// </summary>
	public static EPDataTransfer Load(string sFile)
	{
		using (FileStream fs = File.OpenRead(sFile))
		{
			EPDataTransfer perf = (EPDataTransfer)new BinaryFormatter().Deserialize(fs);
			perf.OnDeserialize();
			return perf;
		}
	}

	/// <summary>
	/// Wraps a plain value in a clsProperty. Do passes method arguments in this form.
	/// </summary>
	public static clsProperty Value(object val)
	{
		clsProperty p = new clsProperty(false);
		p.setProperty(val);
		return p;
	}

	/// <summary>
	/// A linear search by exact, case-sensitive name. The index it finds becomes the nMethodID of
	/// an action. A name that matches no method throws, which ends the whole run.
	/// </summary>
	public static int FindMethod(IPerformer perf, string sName)
	{
		for (int i = 0; i < perf.getMethodCount(); i++)
		{
			if (perf.getMethod(i).MethodName == sName)
			{
				return i;
			}
		}
		throw new ArgumentException("no method " + sName);
	}

	/// <summary>
	/// Unlike FindMethod, this match ignores case, so "enabled" finds "Enabled". An unknown name
	/// throws ArgumentException.
	/// </summary>
	public static int FindProperty(IProperties props, string sName)
	{
		for (int i = 0; i < props.Count; i++)
		{
			if (string.Equals(props.GetPropertyName(i), sName, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		throw new ArgumentException("no property " + sName);
	}

	/// <summary>
	/// The method index is looked up by name on every call. The component itself is passed as the
	/// sender of the action.
	/// </summary>
	public static void Do(IPerformer perf, string sMethod, params clsProperty[] methodParams)
	{
		clsAction act = new clsAction();
		act.nMethodID = FindMethod(perf, sMethod);
		act.methodParams = methodParams;
		perf.DO(act, perf, new EPSTDEventArgs());
	}

	/// <summary>
	/// The order matters. Run mode is set before Load, so it is already in effect while the file is
	/// deserialized. Actions are assigned before the command-line values are set, and Start comes
	/// last, only after every override has been applied.
	/// </summary>
	static void Run(string[] args)
	{
		clsAppGlobals.RunMode = true;
		EPDataTransfer perf = Load(args[1]);
		// The task prints the fired event's name. ActionID is the event's own ID, as assigned in
		// the loop below, so getEventNameByID can map it back to a name.
		clsAppGlobals.OnLoadEventHandler = delegate(bool bIsAction, int ActionID)
		{
			return new clsTask(delegate { Console.WriteLine("fired: " + perf.getEventNameByID(ActionID)); });
		};
		// Each event gets an action list whose ActionID equals its EventID. This is what lets the
		// load handler above report which event fired.
		for (int i = 0; i < perf.getEventCount(); i++)
		{
			clsEventID evID = new clsEventID();
			evID.EventID = perf.getEventByIndex(i).getBaseEvent().EventID;
			clsPerformerActions acts = new clsPerformerActions();
			acts.ActionID = evID.EventID;
			Do(perf, "AssignActions", Value(evID), Value(acts));
		}
		for (int i = 2; i < args.Length; i++)
		{
			// The split is limited to two parts, so later '=' signs stay in the value: "SQL=a=b"
			// gives the name "SQL" and the value "a=b".
			string[] pair = args[i].Split(new char[] {'='}, 2);
			// The parameter name keeps its '@', as in the @names that DTSQuery collects from its
			// SQL. For example, "@id=7" passes a field named "@id" with the text "7".
			if (pair[0].StartsWith("@"))
			{
				EPField fld = new EPField();
				fld.Name = pair[0];
				Do(perf, "SetParameter", Value(fld), Value(pair[1]));
			}
			else
			{
				// Any other argument names a property, case-insensitively, by its index. The value
				// is always passed as text.
				clsPropPerformerProp prop = new clsPropPerformerProp();
				clsPerformerProp p = new clsPerformerProp();
				p.PropertyID = FindProperty(perf, pair[0]);
				prop.setProperty(p);
				Do(perf, "Set property", prop, Value(pair[1]));
			}
		}
		// Start runs only when Enabled reads true after the overrides, so passing "Enabled=false"
		// on the command line loads and configures the component but does not start it.
		if (clsProperty.ToBool(perf.getProperty(FindProperty(perf, "Enabled"), null)))
		{
			Do(perf, "Start");
		}
	}
}

/// <summary>
/// The design window: the component's properties, events and methods; Edit… calls EditValue,
/// Set stores the typed text, Run runs a method, Save writes the file.
/// </summary>
class DesignWindow : Form
{
	private string sFile;
	private EPDataTransfer perf;
	/// <summary>
	/// A snapshot of the component's methods in getMethod order. RunMethod takes a method's
	/// position in this array as its method ID.
	/// </summary>
	private clsMethod[] methods;
	private ListBox list = new ListBox();
	private TextBox txtValue = new TextBox();
	/// <summary>
	/// Runs parallel to list.Items, one entry per row. An int is a property index, null is an event
	/// row, a clsMethod is a method header, and a clsPropertyDesc is one of that method's
	/// parameters. Selected and RunMethod depend on both lists having the same indexes.
	/// </summary>
	private List<object> items = new List<object>();

	/// <summary>
	/// Run mode is cleared before anything is loaded. A missing file gives a new component named
	/// after the file, with its defaults set. That component is first written to disk when Save is
	/// pressed.
	/// </summary>
	public DesignWindow(string sFile)
	{
		clsAppGlobals.RunMode = false;
		this.sFile = sFile;
		if (File.Exists(sFile))
		{
			perf = Program.Load(sFile);
		}
		else
		{
			perf = new EPDataTransfer();
			perf.InstanceName = Path.GetFileNameWithoutExtension(sFile);
			perf.setDefault();
		}
		methods = new clsMethod[perf.getMethodCount()];
		for (int i = 0; i < methods.Length; i++)
		{
			methods[i] = perf.getMethod(i);
		}
		Text = perf.StaticTypeName + " (" + perf.StaticCategory + ") - " + sFile;
		ClientSize = new Size(640, 420);
		PictureBox icon = new PictureBox();
		icon.Image = perf.ImageIcon;
		icon.SetBounds(8, 8, 16, 16);
		Label desc = new Label();
		desc.Text = perf.StaticDescription;
		desc.SetBounds(32, 8, 600, 20);
		list.SetBounds(8, 32, 624, 340);
		txtValue.SetBounds(8, 384, 240, 24);
		Controls.AddRange(new Control[] {icon, desc, list, txtValue,
			Button("Edit…", 256, delegate { Edit(); }), Button("Set", 336, delegate { SetValue(); }),
			Button("Run", 416, delegate { RunMethod(); }), Button("Save", 496, delegate { Save(); }),
			Button("Texts…", 576, delegate { EditTexts(); })});
		Fill();
		// Rebuilds the rows whenever the host's texts change, so the names shown follow the
		// current texts.
		clsAppGlobals.objUIText.TextsChanged += delegate { Fill(); };
	}

	private Button Button(string sText, int x, EventHandler click)
	{
		Button bt = new Button();
		bt.Text = sText;
		bt.SetBounds(x, 384, 56, 24);
		bt.Click += click;
		return bt;
	}

	/// <summary>
	/// Clears and refills the rows and items together. The previous selection index is clamped to
	/// the new row count: with selection 7 and only 5 rows, row 4 is selected. No selection (-1)
	/// stays -1.
	/// </summary>
	public void Fill()
	{
		int nSel = list.SelectedIndex;
		items.Clear();
		list.Items.Clear();
		for (int i = 0; i < perf.Count; i++)
		{
			items.Add(i);
			list.Items.Add(perf.GetPropertyName(i) + " = " + perf[i].objProperty.getCoreValue() + (perf[i].bReadOnly ? " (read-only)" : ""));
		}
		for (int i = 0; i < perf.getEventCount(); i++)
		{
			items.Add(null);
			list.Items.Add("event " + perf.getEventNameByID(perf.getEventByIndex(i).getBaseEvent().EventID));
		}
		foreach (clsMethod m in methods)
		{
			items.Add(m);
			list.Items.Add("method " + m.MethodName + ": " + m.MethodDesc);
			for (int j = 0; j < m.ParamCount; j++)
			{
				items.Add(m.getParameterType(j));
				list.Items.Add("    " + m.getParamName(j) + " = " + m.getParameterType(j).objProperty.getCoreValue());
			}
		}
		list.SelectedIndex = Math.Min(nSel, list.Items.Count - 1);
	}

	/// <summary>
	/// Property rows resolve through the component's descriptor at that index. Parameter rows are
	/// descriptors themselves. Event rows and the no-selection case give null.
	/// </summary>
	private clsPropertyDesc Selected()
	{
		object item = list.SelectedIndex >= 0 ? items[list.SelectedIndex] : null;
		return item is int ? perf[(int)item] : item as clsPropertyDesc;
	}

	/// <summary>
	/// Works only on an editable row whose editor reports a change. For property rows, the
	/// component is then told about the new value, and the bReload result is discarded. Errors from
	/// an editor appear in a message box. After a cancel or an error, focus moves to the text box
	/// so the value can be typed instead.
	/// </summary>
	private void Edit()
	{
		clsPropertyDesc desc = Selected();
		try
		{
			if (desc != null && !desc.bReadOnly && desc.EditValue(this))
			{
				object item = items[list.SelectedIndex];
				if (item is int)
				{
					bool bReload = false;
					perf.OnPropertyChange((int)item, desc.objProperty.getCoreValue(), ref bReload);
				}
				Fill();
				return;
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, ex.Message, Text);
		}
		txtValue.Focus();
	}

	/// <summary>
	/// The typed text, converted to the type of the current value.
	/// </summary>
	private void SetValue()
	{
		clsPropertyDesc desc = Selected();
		if (desc == null || desc.bReadOnly)
		{
			return;
		}
		object cur = desc.objProperty.getCoreValue();
		object val = txtValue.Text;
		if (cur is Enum)
		{
			val = Enum.Parse(cur.GetType(), txtValue.Text, true);
		}
		else if (desc is clsPropPerformerPropDesc)
		{
			clsPerformerProp p = new clsPerformerProp();
			p.PropertyID = Program.FindProperty(perf, txtValue.Text);
			val = p;
		}
		else if (desc is PropFieldDesc)
		{
			EPField fld = new EPField();
			fld.Name = txtValue.Text;
			val = fld;
		}
		else if (cur is IConvertible && !(cur is string))
		{
			val = Convert.ChangeType(txtValue.Text, cur.GetType());
		}
		object item = items[list.SelectedIndex];
		// Property rows go through the component's setProperty. A parameter row writes into its
		// own clsProperty, which RunMethod later passes as that argument.
		if (item is int)
		{
			perf.setProperty((int)item, null, val);
		}
		else
		{
			desc.objProperty.setProperty(val);
		}
		Fill();
	}

	/// <summary>
	/// Walks up from the selected row to the nearest method header, so selecting one of a method's
	/// parameter rows runs that method. The arguments are the current values of its parameter rows,
	/// and the window is the sender.
	/// </summary>
	private void RunMethod()
	{
		int n = list.SelectedIndex;
		while (n >= 0 && !(items[n] is clsMethod))
		{
			n--;
		}
		if (n >= 0)
		{
			clsMethod m = (clsMethod)items[n];
			clsAction act = new clsAction();
			act.nMethodID = Array.IndexOf(methods, m);
			act.methodParams = new clsProperty[m.ParamCount];
			for (int j = 0; j < m.ParamCount; j++)
			{
				act.methodParams[j] = m.getParameterType(j).objProperty;
			}
			perf.DO(act, this, new EPSTDEventArgs());
			Fill();
		}
	}

	/// <summary>
	/// Overwrites the file with the whole serialized component, in the format Program.Load reads.
	/// </summary>
	private void Save()
	{
		using (FileStream fs = File.Create(sFile))
		{
			new BinaryFormatter().Serialize(fs, perf);
		}
	}

	/// <summary>
	/// The component's own text sets, then its dialogs' sets (GetAllUI), in the host's text editor.
	/// </summary>
	private void EditTexts()
	{
		List<IUIText> sets = new List<IUIText>(perf.GetUITexts());
		using (dlgSelectDataSource dlgSource = new dlgSelectDataSource())
		using (dlgPropDTDest dlgDest = new dlgPropDTDest())
		using (dlgPropDTMethod dlgMethod = new dlgPropDTMethod())
		{
			sets.AddRange(dlgSource.GetAllUI());
			sets.AddRange(dlgDest.GetAllUI());
			sets.AddRange(dlgMethod.GetAllUI());
		}
		clsAppGlobals.objUIText.CreateUIMenu(sets.ToArray(), this).Show(this, new Point(576, 384));
	}
}
