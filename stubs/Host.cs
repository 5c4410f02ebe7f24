// Stand-in for the designer host that loads the component: its interfaces, events,
// methods, actions and application globals, plain enough to let the component run.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EPArrayList
{
	/// <summary>
	/// What the host runs when an event fires; the host makes it with the work to run.
	/// </summary>
	public class clsTask
	{
		private Action work;
		public clsTask(Action work)
		{
			this.work = work;
		}
		public void Run()
		{
			work();
		}
	}

	public class clsPerformerActions
	{
		public bool bIsTask;
		public int ActionID;
	}
}

namespace EPControl
{
	using EPArrayList;

	public interface IEPUIDesigner
	{
	}

	public interface IEvent
	{
		clsEPEvent getBaseEvent();
	}

	public interface IPerformer
	{
		IEPUIDesigner GroupOwner { get; set; }
		IEvent getEventByID(int eventID);
		void setDefault();
		void OnDeserialize();
		int getEventCount();
		IEvent getEventByIndex(int Index);
		string getEventNameByID(int eventID);
		string getEventDescByID(int eventID);
		int getMethodCount();
		clsMethod getMethod(int index);
		void DO(clsAction objAction, object sender, EPSTDEventArgs e);
	}

	public interface Iepid
	{
		string InstanceName { get; set; }
		string StaticTypeName { get; set; }
		string StaticDescription { get; set; }
		string StaticCategory { get; }
		Image ImageIcon { get; set; }
	}

	public interface IProperties
	{
		int Count { get; }
		clsPropertyDesc this[int index] { get; }
		clsPropertyDesc GetDescObject(int index);
		string GetPropertyName(int index);
		string GetPropertyDesc(int index);
		void OnPropertyChange(int index, object rawData, ref bool bReload);
		void setProperty(int index, object key, object oValue);
	}

	public interface IUIResource
	{
		IUIText[] GetUITexts();
	}

	public class EPSTDEventArgs : EventArgs
	{
	}

	public class clsEPEvent : IEvent
	{
		public readonly int EventID;
		private clsTask task;
		public clsEPEvent(int id)
		{
			EventID = id;
		}
		public clsEPEvent getBaseEvent()
		{
			return this;
		}
		public void setTask(clsTask tsk)
		{
			task = tsk;
		}
		public void epHandler(object sender, EventArgs e)
		{
			if (task != null)
			{
				task.Run();
			}
		}
	}

	public class clsPerformer
	{
		public int ControlID;
		public int PageID;
	}

	public class clsEventID
	{
		public int EventID;
		public clsPerformer EventOwner;
	}

	public class clsPerformerProp
	{
		public int PropertyID;
		public object AdditionalID;
	}

	public class clsAction
	{
		public int nMethodID;
		public clsProperty[] methodParams;
	}

	public class clsMethod
	{
		private string[] paramNames;
		private string[] paramDescs;
		private clsPropertyDesc[] paramTypes;
		public object owner;
		public clsMethod(string name, string desc, int id, int paramCount)
		{
			MethodName = name;
			MethodDesc = desc;
			paramNames = new string[paramCount];
			paramDescs = new string[paramCount];
			paramTypes = new clsPropertyDesc[paramCount];
		}
		public string MethodName { get; private set; }
		public string MethodDesc { get; private set; }
		public int ParamCount
		{
			get { return paramTypes.Length; }
		}
		public void SetDescription(string name, string desc)
		{
			MethodName = name;
			MethodDesc = desc;
		}
		public void setParamDesc(int i, string name, string desc)
		{
			paramNames[i] = name;
			paramDescs[i] = desc;
		}
		public string getParamName(int i)
		{
			return paramNames[i];
		}
		public void setParameterType(int i, clsPropertyDesc type)
		{
			paramTypes[i] = type;
		}
		public clsPropertyDesc getParameterType(int i)
		{
			return paramTypes[i];
		}
	}

	public class clsMethodSetProp : clsMethod
	{
		public clsMethodSetProp(string name, string desc, int id, int paramCount) : base(name, desc, id, paramCount)
		{
		}
	}

	public delegate clsTask fnLoadEventHandler(bool bIsAction, int ActionID);

	public static class clsAppGlobals
	{
		public static bool RunMode;
		public static clsUITextManager objUIText = new clsUITextManager();
		public static fnLoadEventHandler OnLoadEventHandler;

		public static DialogResult ShowModule(Form frm, Form owner)
		{
			return frm.ShowDialog(owner);
		}

		public static DialogResult ShowModule(CommonDialog dlg, Form owner)
		{
			return dlg.ShowDialog(owner);
		}

		public static DialogResult MsgBox(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}

		/// <summary>
		/// The host's report of a failed action: standard error and easyplay.log.
		/// </summary>
		public static void NotifyException(object sender, Exception ex)
		{
			string sMsg = DateTime.Now + " " + sender + ": " + ex.Message;
			Console.Error.WriteLine(sMsg);
			string sFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
			if (sFolder.Length == 0)
			{
				sFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			}
			File.AppendAllText(Path.Combine(sFolder, "easyplay.log"), sMsg + Environment.NewLine);
		}
	}

	public static class ep
	{
		public static clsUIMessages objCtrlTypes = new clsUIMessages(6, 0, "System", 100, "Control types");
		public static clsUIMessages objUIForms = new clsUIMessages(4, 0, "System", 200, "Forms");

		static ep()
		{
			string[] types = {"Basic", "Input", "Display", "Media", "Network", "Data"};
			for (ushort i = 0; i < types.Length; i++)
			{
				objCtrlTypes.SetDefault(i, types[i]);
			}
			string[] forms = {"Yes", "No", "OK", "Cancel"};
			for (ushort i = 0; i < forms.Length; i++)
			{
				objUIForms.SetDefault(i, forms[i]);
			}
		}
	}
}
