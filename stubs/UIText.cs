// Stand-in for the designer host's UI-text manager: text sets, their edited texts,
// and a plain editor that the text menu opens.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EPControl
{
	public interface IUIText
	{
		string SubsetName { get; }
		string CategoryName { get; }
		ushort Count { get; }
		ushort CategoryID { get; }
		ushort SubsetID { get; }
		string DefaultText(ushort index);
		ushort TextID(ushort index);
	}

	public class clsUIMessages : IUIText
	{
		private string[] texts;
		private ushort categoryID;
		private string categoryName;
		private ushort subsetID;
		private string subsetName;

		public clsUIMessages(int count, ushort categoryID, string categoryName, ushort subsetID, string subsetName)
		{
			texts = new string[count];
			this.categoryID = categoryID;
			this.categoryName = categoryName;
			this.subsetID = subsetID;
			this.subsetName = subsetName;
		}
		public void SetDefault(ushort index, string text)
		{
			texts[index] = text;
		}
		public string SubsetName
		{
			get { return subsetName; }
		}
		public string CategoryName
		{
			get { return categoryName; }
		}
		public ushort Count
		{
			get { return (ushort)texts.Length; }
		}
		public ushort CategoryID
		{
			get { return categoryID; }
		}
		public ushort SubsetID
		{
			get { return subsetID; }
		}
		public string DefaultText(ushort index)
		{
			return texts[index];
		}
		public ushort TextID(ushort index)
		{
			return (ushort)(categoryID + index + subsetID);
		}
	}

	public class clsUITextManager
	{
		private Dictionary<int, string> edited = new Dictionary<int, string>();
		public bool ReadOnly;
		/// <summary>
		/// Raised when edited texts are saved; SetupMultiUI hooks each dialog's SetUIText to it.
		/// </summary>
		public event EventHandler TextsChanged;

		private static int Key(IUIText txt, ushort index)
		{
			return (txt.CategoryID << 16) | txt.TextID(index);
		}

		public string GetText(IUIText txt, ushort index)
		{
			string s;
			if (edited.TryGetValue(Key(txt, index), out s))
			{
				return s;
			}
			return txt.DefaultText(index);
		}

		/// <summary>
		/// Fills txtUI with the form's defaults: [0] its Text, [n] the Text of each control whose
		/// Tag is n, then hooks the form's SetUIText to the notice of changed texts.
		/// </summary>
		public void SetupMultiUI(Form frm, ref string[] txtUI)
		{
			List<string> texts = new List<string>();
			texts.Add(frm.Text);
			foreach (KeyValuePair<int, Control> item in TaggedControls(frm))
			{
				while (texts.Count <= item.Key)
				{
					texts.Add("");
				}
				texts[item.Key] = item.Value.Text;
			}
			txtUI = texts.ToArray();
			EventHandler handler = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), frm, "SetUIText");
			TextsChanged += handler;
			handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sets the tagged controls' Text from GetText.
		/// </summary>
		public void SetUIText(Form frm)
		{
			IUIText txt = frm as IUIText;
			foreach (KeyValuePair<int, Control> item in TaggedControls(frm))
			{
				item.Value.Text = GetText(txt, (ushort)item.Key);
			}
		}

		private static IEnumerable<KeyValuePair<int, Control>> TaggedControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				int n;
				if (c.Tag != null && int.TryParse(c.Tag.ToString(), out n) && n > 0)
				{
					yield return new KeyValuePair<int, Control>(n, c);
				}
				foreach (KeyValuePair<int, Control> item in TaggedControls(c))
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// A menu item a text set, each opening a plain editor of its texts.
		/// </summary>
		public ContextMenu CreateUIMenu(IUIText[] items, Form owner)
		{
			ContextMenu menu = new ContextMenu();
			foreach (IUIText txt in items)
			{
				IUIText set = txt;
				menu.MenuItems.Add(set.SubsetName, delegate { EditTexts(set, owner); });
			}
			return menu;
		}

		/// <summary>
		/// A grid of index, default and current text; OK stores the edits and raises the notice.
		/// </summary>
		public void EditTexts(IUIText txt, Form owner)
		{
			Form dlg = new Form();
			dlg.Text = txt.SubsetName;
			dlg.Width = 500;
			DataGridView grid = new DataGridView();
			grid.Dock = DockStyle.Fill;
			grid.AllowUserToAddRows = false;
			grid.Columns.Add("Index", "Index");
			grid.Columns.Add("Default", "Default");
			grid.Columns.Add("Text", "Text");
			grid.Columns[0].ReadOnly = true;
			grid.Columns[1].ReadOnly = true;
			for (ushort i = 0; i < txt.Count; i++)
			{
				grid.Rows.Add(i, txt.DefaultText(i), GetText(txt, i));
			}
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.Dock = DockStyle.Bottom;
			btOK.DialogResult = DialogResult.OK;
			dlg.Controls.Add(grid);
			dlg.Controls.Add(btOK);
			dlg.AcceptButton = btOK;
			if (clsAppGlobals.ShowModule(dlg, owner) == DialogResult.OK)
			{
				grid.EndEdit();
				for (ushort i = 0; i < txt.Count; i++)
				{
					edited[Key(txt, i)] = Convert.ToString(grid.Rows[i].Cells[2].Value);
				}
				if (TextsChanged != null)
				{
					TextsChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
