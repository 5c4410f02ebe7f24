using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EPControl;
using Xunit;

/// <summary>
/// Job 14: the host's text menu on the component's dialogs, and the component's own text sets.
/// </summary>
public class UITextTests
{
	/// <summary>
	/// A right-click on the form; while a menu is open, a real click on its first item.
	/// </summary>
	static void RightClick(Form f)
	{
		Timer t = new Timer();
		t.Interval = 300;
		t.Tick += delegate
		{
			t.Stop();
			Point p = f.PointToScreen(new Point(30, 18));
			Process.Start("xdotool", "mousemove " + p.X + " " + p.Y + " click 1").WaitForExit();
		};
		t.Start();
		typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(f, new object[] {new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0)});
		t.Stop();
	}

	static Action<Form> EditRows(params object[] rowsAndTexts)
	{
		return f =>
		{
			DataGridView grid = f.Controls.OfType<DataGridView>().Single();
			for (int i = 0; i < rowsAndTexts.Length; i += 2)
			{
				grid.Rows[(int)rowsAndTexts[i]].Cells[2].Value = rowsAndTexts[i + 1];
			}
			f.AcceptButton.PerformClick();
		};
	}

	[Fact]
	public void Job14_EditedTextsReachOpenDialogAndComponentNames()
	{
		dlgPropDTMethod dlg = new dlgPropDTMethod();
		dlg.LoadData(new TransMethod(), true);
		string title = null, label = null;
		Modal.Answer(f =>
		{
			RightClick(f);
			title = f.Text;
			label = Modal.Ctl<Label>(f, "label5").Text;
			f.Close();
		}, EditRows(0, "Method", 16, "Share:"));
		clsAppGlobals.ShowModule(dlg, null);
		Modal.Done();
		Assert.Equal("Method", title);
		Assert.Equal("Share:", label);
		dlgPropDTMethod again = new dlgPropDTMethod();
		Assert.Equal("Method", again.Text);
		Assert.Equal("LAN folder: ", again.DefaultText(16));

		EPDataTransfer perf = new EPDataTransfer();
		ContextMenu menu = clsAppGlobals.objUIText.CreateUIMenu(perf.GetUITexts(), null);
		// the descriptions: the names are what the example's run finds properties by
		Modal.Answer(EditRows(5, "Kind of transfer"));
		menu.MenuItems[2].PerformClick();
		Modal.Done();
		Assert.Equal("Kind of transfer", perf.GetPropertyDesc(5));
	}

	[Fact]
	public void ReadOnlyTextsOpenNoMenu()
	{
		dlgSelectDataSource dlg = new dlgSelectDataSource();
		clsAppGlobals.objUIText.ReadOnly = true;
		Modal.Answer(f =>
		{
			RightClick(f);
			f.Close();
		});
		try
		{
			clsAppGlobals.ShowModule(dlg, null);
		}
		finally
		{
			clsAppGlobals.objUIText.ReadOnly = false;
		}
		Modal.Done();
	}
}
