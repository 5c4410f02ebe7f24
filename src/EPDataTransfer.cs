/*
 * Defines a performer that moves rows from a chosen data source (a query or a text file) to a
 * destination table or through a transfer method. It exposes its settings as nine indexed
 * properties, four callable methods and two events, Start and Finish. The static constructor
 * builds the shared name tables, the localizable text tables and the source and destination type
 * lists once. Each instance then builds its own property descriptors and event objects. Hosts read
 * and write settings through the indexer, getProperty and setProperty, fetch method descriptors
 * with getMethod, and run actions through DO, whose Start case calls startDT to perform the
 * transfer.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using EPArrayList;

namespace EPControl
{
	/// <summary>
	/// Performer EPDataTransfer
	/// </summary>
	[Serializable]
	public class EPDataTransfer : IPerformer, Iepid, IProperties, ISerializable, IUIResource
	{
		private const short VERSION           = 1;

		/// <summary>
		/// Event IDs; EventIDtoIndex maps them to slot 0 and slot 1 of EPevents and of the event
		/// text tables.
		/// </summary>
		private const int IDE_Start           = 100;
		private const int IDE_Finish          = 101;

		/// <summary>
		/// Method IDs double as indexes into objMethods and the method text tables, and DO switches
		/// on them; MethodCount must stay one above the highest ID.
		/// </summary>
		private const int IDM_SetProp         = 0;
		private const int IDM_Start           = 1;
		private const int IDM_SetParm         = 2;
		private const int IDM_AssignActs      = 3;
		private const int MethodCount         = 4;

		/// <summary>
		/// Property IDs index propDescs, PROPNames, PROPDescs and the property text tables;
		/// PropertyCount sizes all of them, so a new property needs a new ID below a raised count.
		/// </summary>
		private const short ID_Name           = 0;
		private const short ID_Enabled        = 1;
		private const short ID_DataSource     = 2;
		private const short ID_DataDest       = 3;
		private const short ID_Parameters     = 4;
		private const short ID_Type           = 5;
		private const short ID_Method         = 6;
		private const short ID_Silent         = 7;
		private const short ID_Timestamp      = 8;
		private const short PropertyCount     = 9;

		/// <summary>
		/// Category number passed to every clsUIMessages table built in InitUIRes.
		/// </summary>
		private const ushort CatID            = 39;

		// Types
		public static DataSourceTypeList dsList= null;
		/// <summary>
		/// Type lists offered when choosing a data source or destination; filled once in the static
		/// constructor and shared by all instances.
		/// </summary>
		public static DataDestinationTypeList ddList= null;

		private static string TYPENAME       = null;
		private static string sDesc          = null;
		private static Image  DefImg         = null;
		/// <summary>
		/// Sizes EPevents and the event name tables; it must match the number of IDs EventIDtoIndex
		/// maps.
		/// </summary>
		private static short  eventCount     = 2;

		private static string[]    EventNames    = null;
		private static string[]    EventDescs    = null;
		private static clsMethod[] objMethods    = null;

		// Property Names/Desc
		private static string[]        PROPNames     = null;
		private static string[]        PROPDescs     = null;

		/// <summary>
		/// Localizable text tables built in InitUIRes; getters such as GetPropertyName read from
		/// these, while PROPNames, EventNames and objMethods only supply their defaults.
		/// </summary>
		private static clsUIMessages objUIType;
		private static clsUIMessages objUIProperty;
		private static clsUIMessages objUIPropertyDesc;
		private static clsUIMessages objUIEvent;
		private static clsUIMessages objUIEventDesc;
		private static clsUIMessages objUIMethod;
		private static clsUIMessages objUIMethodDesc;
		/// <summary>
		/// Holds the display names of the two data source types, used to name the dsList entries.
		/// </summary>
		public  static clsUIMessages objMsg;

		private int            nParentID       = 0;
		private Image          instImg         = null;

		private int            nID             = 0;

		/// <summary>
		/// Slots returned by getEventByIndex and getEventByID; SetEventObject can replace them, but
		/// startDT raises eStart and eFinish directly.
		/// </summary>
		private IEvent[]       EPevents        = new IEvent[eventCount];

		private clsEPEvent     eStart          = new clsEPEvent(IDE_Start);
		private clsEPEvent     eFinish         = new clsEPEvent(IDE_Finish);

		private IEPUIDesigner  grpOwner        = null;

		private bool           bDirty          = false;

		/// <summary>
		/// One descriptor per property ID, created per instance in initPropertyTypes; each keeps
		/// the live value in objProperty.
		/// </summary>
		private clsPropertyDesc[] propDescs    = new clsPropertyDesc[PropertyCount];

		/// <summary>
		/// Static setup, once before the first instance: the tables, the UI texts and the type lists.
		/// </summary>
		static EPDataTransfer()
		{
			TYPENAME    = "DataTransfer";
			sDesc       = "Moves data from a database query or a text file into a data table, directly or by LAN, FTP or email.";
			DefImg      = new Bitmap(16, 16);
			EventNames  = new string[eventCount];
			EventDescs  = new string[eventCount];
			objMethods  = new clsMethod[MethodCount];
			PROPNames   = new string[PropertyCount];
			PROPDescs   = new string[PropertyCount];
			// The name tables must be filled before InitUIRes copies them as default texts, and
			// InitUIRes must run before the type lists are built, because their entry names are
			// read from objMsg.
			initMethodEventNames();
			initPropertyNames();
			InitUIRes();
			dsList = new DataSourceTypeList();
			dsList.AddType(clsAppGlobals.objUIText.GetText(objMsg, 0), typeof(DTSQuery));
			dsList.AddType(clsAppGlobals.objUIText.GetText(objMsg, 1), typeof(DTSTextFile));
			ddList = new DataDestinationTypeList();
			ddList.AddType("DataTable", typeof(DTDest));
		}

		/**
		 * default constructor
		 */
		public EPDataTransfer()
		{
			Init();
		}

		/// <summary>
		/// Shared by both constructors; the deserialization constructor needs the descriptors and
		/// events in place before the serializer loads values into them.
		/// </summary>
		private void Init()
		{
			initPropertyTypes();
			initEvents();
		}

		/// <summary>
		/// Fills the shared event names and the four method descriptors, including the parameter
		/// types the designer uses to edit each argument.
		/// </summary>
		private static void initMethodEventNames()
		{
			EventNames[0] = "Start";
			EventDescs[0] = "Data transfer started";
			EventNames[1] = "Finish";
			EventDescs[1] = "Data transfer finished";

			// SetProperty takes two arguments: a property picker limited to this performer's own
			// properties, and a plain value descriptor.
			objMethods[IDM_SetProp]              = new clsMethodSetProp("Set property", "Change the property of this object", IDM_SetProp, 2);
			objMethods[IDM_SetProp].setParamDesc(0, "Property", "The property to change");
			clsPropPerformerPropDesc propDesc = new clsPropPerformerPropDesc();
			propDesc.bRestrictToOwner         = true;
			propDesc.nAttributes              = 2;
			propDesc.bAllowInPlaceEdit        = false;
			objMethods[IDM_SetProp].setParameterType(0, propDesc);
			objMethods[IDM_SetProp].setParamDesc(1, "Value", "The value to set the property to");
			objMethods[IDM_SetProp].setParameterType(1, new clsPropertyDesc() );

			objMethods[IDM_Start]             = new clsMethod("Start", "Start data transfer.", IDM_Start, 0);

			objMethods[IDM_SetParm]              = new clsMethod("SetParameter", "Set value for the query parameter.", IDM_SetParm, 2);
			objMethods[IDM_SetParm].setParamDesc(0, "Parameter", "The parameter to set");
			objMethods[IDM_SetParm].setParameterType(0, new PropFieldDesc());
			objMethods[IDM_SetParm].setParamDesc(1, "Value", "The value to be set to the parameter");
			objMethods[IDM_SetParm].setParameterType(1, new clsPropertyDesc() );

			// AssignActions takes an event picker, seeded with the Start event ID and a performer
			// whose control and page IDs are 0, and a list of actions.
			objMethods[IDM_AssignActs]           = new clsMethod("AssignActions", "Assign actions to an event.", IDM_AssignActs, 2);
			objMethods[IDM_AssignActs].setParamDesc(0, "Event", "The event to assign the actions to.");
			clsEventID evID                   = new clsEventID();
			clsPerformer EPperf               = new clsPerformer();
			EPperf.ControlID                  = 0;
			EPperf.PageID                     = 0;
			evID.EventID                      = IDE_Start;
			evID.EventOwner                   = EPperf;
			clsPropEventDesc propEDesc        = new clsPropEventDesc(0, false, evID);
			propEDesc.bWritableEvent          = false;
			objMethods[IDM_AssignActs].setParameterType(0, propEDesc );
			objMethods[IDM_AssignActs].setParamDesc(1, "Actions", "The action(s) to be assigned to the event.");
			objMethods[IDM_AssignActs].setParameterType(1, new clsPropActionsDesc(1, false, null) );
		}

		/// <summary>
		/// Maps 100 to 0 and 101 to 1; any other ID gives -1, which each caller treats as not
		/// found.
		/// </summary>
		public static int EventIDtoIndex(int ID)
		{
			int nIndex = -1;
			switch (ID)
			{
				case IDE_Start:
					nIndex = 0; break;
				case IDE_Finish:
					nIndex = 1; break;
			}
			return nIndex;
		}

		private void initEvents()
		{
			EPevents[0] = eStart;
			EPevents[1] = eFinish;
		}

		public void SetEventObject(int index, IEvent ev)
		{ 
			this.EPevents[index] = ev; 
		}

		public short Version
		{
			get{ return VERSION; }
		}

		#region IPerformer members
		IEPUIDesigner IPerformer.GroupOwner
		{
			get { return grpOwner; }
			set { grpOwner = value; }
		}

		public int ParentID
		{
			get { return nParentID; }
			set { nParentID = value; }
		}

		public void OnRebindData()
		{
		}

		public void OnLanguageChange()
		{
		}

		/// <summary>
		/// InstanceName reads this same Name property, so this writes its text back, turning a null
		/// value into an empty string.
		/// </summary>
		public void setDefault()
		{
			string sName = this.InstanceName;
			propDescs[ID_Name].objProperty.setProperty(sName);
		}

		/// <summary>
		/// Calls OnPropertyChange for every property except Name, since the loop starts at 1; as
		/// OnPropertyChange only sets Changed, the effect is to mark the object dirty in design
		/// mode. Any exception is swallowed.
		/// </summary>
		public void  OnDeserialize()
		{
			try
			{
				bool bReload = false;
				for (int i=1; i<PropertyCount; i++)
				{
					this.OnPropertyChange(i, null, ref bReload);
				}
			}
			catch {}
		}
    
		public void setRunData(string dataName, object data)
		{
		}

		public object getRunData(string dataName)
		{
			return null;
		}

		public void OnModeChange(bool bRun)
		{
		}

		public void OnClosing()
		{
		}

		#endregion IPerformer members

		#region IMethod members
		public int getMethodCount()
		{
			return MethodCount;
		}

		/// <summary>
		/// Picker for SetParameter's first argument: the dialog opens only when the current data
		/// source has at least one parameter, preselecting retValue if it is an EPField. It returns
		/// true and replaces retValue only on OK; otherwise retValue is left as it was.
		/// </summary>
		public bool showSelParamDialog(System.Windows.Forms.Form frmOwner, ref object retValue)
		{
			IEPDataSource epDataSource = propDescs[ID_DataSource].objProperty.getCoreValue() as IEPDataSource;
			if (epDataSource != null && epDataSource.Parameters != null && epDataSource.Parameters.Count > 0)
			{
				dlgSelParam dlg = new dlgSelParam();
				dlg.LoadData(epDataSource.Parameters);
				EPField fld = retValue as EPField;
				if (fld != null)
				{
					dlg.SetSelection(fld);
				}
				if (clsAppGlobals.ShowModule(dlg, frmOwner) == DialogResult.OK)
				{
					retValue = dlg.objRet;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns one of the static clsMethod objects shared by all instances, after pointing it
		/// and its parameter types at this instance and refreshing its localized name and
		/// description, so the object reflects the last caller. Out-of-range indexes give null.
		/// </summary>
		public clsMethod getMethod(int index)
		{
			if (index >=0 && index < MethodCount)
			{
				objMethods[index].owner = this;
				for (int i=0;i<objMethods[index].ParamCount;i++)
				{
					objMethods[index].getParameterType(i).SetOwner(this);
				}
				objMethods[index].SetDescription(clsAppGlobals.objUIText.GetText(objUIMethod, (ushort)index), clsAppGlobals.objUIText.GetText(objUIMethodDesc, (ushort)index));
				// SetParameter gets a fresh field descriptor on each call, so its dialog callback
				// is bound to this instance's showSelParamDialog and its current data source.
				if (index == IDM_SetParm)
				{
					PropFieldDesc propFldDesc         = new PropFieldDesc();
					propFldDesc.SetOwner(this);
					propFldDesc.AllowInPlaceEditing = true;
					propFldDesc.ShowFieldsDialog    = new fnShowSelectionDialog(showSelParamDialog);
					objMethods[index].setParameterType(0, propFldDesc);
				}
				return objMethods[index];
			}
			return null;
		}

		public DialogResult SetActionParameters(clsMethod Method, clsAction objAct)
		{
			return DialogResult.Retry;
		}

		public void OnSetMethodParameter(clsMethod Method)
		{
		}

		/// <summary>
		/// Runs an action by its method ID; unknown IDs do nothing, and any exception is passed to
		/// clsAppGlobals.NotifyException rather than thrown.
		/// </summary>
		public void DO(clsAction objAction, object sender, EPSTDEventArgs e)
		{
			try
			{
				switch (objAction.nMethodID)
				{
					case IDM_SetProp:
					{
						// Both casts must succeed; the property's AdditionalID serves as the key
						// when setting a multi-valued property and when reading the new value from
						// parameter 1.
						clsPropPerformerProp propObj = objAction.methodParams[0] as clsPropPerformerProp;
						clsPerformerProp prop = objAction.methodParams[0].getValue() as clsPerformerProp;
						if (prop != null && propObj != null )
						{
							this.setProperty(prop.PropertyID, prop.AdditionalID, objAction.methodParams[1].getCoreValue(prop.AdditionalID));
						}
						break;
					}
					case IDM_Start:
						startDT();
						break;
					case IDM_SetParm:
					{
						EPField fld = objAction.methodParams[0].getValue() as EPField;
						if (fld != null)
						{
							object val = objAction.methodParams[1].getCoreValue();
							if (val != null)
							{
								IEPDataSource epDataSource = propDescs[ID_DataSource].objProperty.getCoreValue() as IEPDataSource;
								if (epDataSource != null && epDataSource.Parameters != null)
								{
									// Every parameter whose name matches gets the value, not only
									// the first; a null value leaves all parameters unchanged.
									for (int i=0; i<epDataSource.Parameters.Count; i++)
									{
										if (epDataSource.Parameters[i].Name == fld.Name)
										{
											epDataSource.Parameters[i].Value = val;
										}
									}
								}
							}
						}
						break;
					}
					case IDM_AssignActs:
					{
						// The host's load handler turns the actions into a task, receiving the
						// negation of bIsTask, and the task is attached to the chosen event; with
						// no handler or an unknown event ID nothing changes.
						clsEventID evID = objAction.methodParams[0].getCoreValue() as clsEventID;
						if (evID != null)
						{
							clsPerformerActions actions = objAction.methodParams[1].getCoreValue() as clsPerformerActions;
							if (actions != null)
							{
								IEvent ev = this.getEventByID(evID.EventID);
								if (ev != null && clsAppGlobals.OnLoadEventHandler != null)
								{
									clsTask tsk = clsAppGlobals.OnLoadEventHandler(!actions.bIsTask, actions.ActionID);
									ev.getBaseEvent().setTask(tsk);
								}
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				clsAppGlobals.NotifyException(this, ex);
			}
		}

		#endregion IMethod members

		#region IEvent Members

		public int getEventCount()
		{
			return eventCount;
		}

		public IEvent getEventByIndex(int Index)
		{
			if (Index >= 0 && Index < EPevents.Length)
			{
				return EPevents[Index];
			}
			return null;
		}

		/// <summary>
		/// An unknown ID yields index -1 from EventIDtoIndex and so returns null.
		/// </summary>
		public IEvent getEventByID(int eventID)
		{
			int nIndex = EventIDtoIndex(eventID);
			if (nIndex >= 0 && nIndex < EPevents.Length)
			{
				return EPevents[nIndex];
			}
			return null;
		}

		/// <summary>
		/// The text comes from the localized table; EventNames only bounds the index.
		/// </summary>
		public string getEventNameByID(int eventID)
		{
			int nIndex = EventIDtoIndex(eventID);
			if (nIndex >= 0 && nIndex < EventNames.Length)
			{
				return clsAppGlobals.objUIText.GetText(objUIEvent, (ushort)nIndex);
			}
			return null;
		}
		
		public string getEventDescByID(int eventID)
		{
			int nIndex = EventIDtoIndex(eventID);
			if (nIndex >= 0 && nIndex < EventDescs.Length)
			{
				return clsAppGlobals.objUIText.GetText(objUIEventDesc, (ushort)nIndex);
			}
			return null;
		}
		#endregion IEvent Members

		#region Iepid Members

		public string StaticTypeName 
		{
			// Entry 0 of objUIType, whose default was taken from TYPENAME when InitUIRes ran.
			get{ return clsAppGlobals.objUIText.GetText(objUIType, 0); }
			set{ TYPENAME = value; }
		}
		
		public string StaticCategory
		{
			get{ return clsAppGlobals.objUIText.GetText(ep.objCtrlTypes, 5);}
		}

		public string StaticParentCategory
		{
			get{ return "";}
		}

		public string StaticDescription
		{
			get{ return clsAppGlobals.objUIText.GetText(objUIType, 1); }
			set{ sDesc = value;}
		}

		/// <summary>
		/// Falls back to the shared blank 16×16 bitmap when no instance image has been set.
		/// </summary>
		public Image ImageIcon	
		{
			get
			{
				if (instImg != null)
				{
					return instImg;
				}
				return DefImg;
			}
			set{ instImg = value; }
		}

		/// <summary>
		/// A null Name reads as an empty string; setting it marks the object changed, which takes
		/// effect in design mode only.
		/// </summary>
		public string InstanceName 
		{
			get{	
				object val = propDescs[ID_Name].objProperty.getCoreValue();
				if (val == null)
				{
					return "";
				}
				return val.ToString();
			}
			set
			{
				propDescs[ID_Name].objProperty.setProperty(value);
				Changed = true;
			}
		}

		public int ID
		{
			get{ return nID; }
			set{ nID = value; }
		}
		#endregion Iepid Members

		#region IProperties Members
		private static void initPropertyNames()
		{
			PROPNames[ID_Name]         = "Name";
			PROPDescs[ID_Name]         = "The name";
			PROPNames[ID_Enabled]      = "Enabled";
			PROPDescs[ID_Enabled]      = "Indicates whether it is enabled.";
			PROPNames[ID_DataSource]   = "DataSource";
			PROPDescs[ID_DataSource]   = "Data source. It can be a database query or a text file.";
			PROPNames[ID_DataDest]     = "Destination";
			PROPDescs[ID_DataDest]     = "The data table to receive data from the data source.";
			PROPNames[ID_Parameters]   = "Parameters";
			PROPDescs[ID_Parameters]   = "The parameters to help defining the data source.";
			PROPNames[ID_Type]         = "Type";
			PROPDescs[ID_Type]         = "Indicate it is a data sender, a data receiver, or both a sender and a receiver.";
			PROPNames[ID_Method]       = "Method";
			PROPDescs[ID_Method]       = "Indicate the data transfer method.";
			PROPNames[ID_Silent]       = "Silent";
			PROPDescs[ID_Silent]       = "Set it to False to display error message on the screen; set it to True not to show error message. In both cases, the error message will be logged in <Windows>\\easyplay.log file.";
			PROPNames[ID_Timestamp]    = "Timestamp";
			PROPDescs[ID_Timestamp]    = "Timestamp value for the last data transfer.";
		}

		/// <summary>
		/// Builds this instance's descriptors with their defaults: Enabled true, Type Both, Silent
		/// false. Name cannot be edited at run time and Timestamp is read-only in both modes.
		/// AssignOwner runs after every descriptor exists.
		/// </summary>
		private void initPropertyTypes()
		{
			propDescs[ID_Name]          = new clsPropertyDesc(ID_Name, false, "");
			propDescs[ID_Name].bRuntimeReadOnly = true;
			propDescs[ID_Name].nAttributes = 1;
			propDescs[ID_Enabled]       = new clsPropBoolDesc(ID_Enabled, false, true);
			propDescs[ID_DataSource]    = new PropDataSourceDesc(ID_DataSource, false, null);
			propDescs[ID_DataDest]      = new PropDTDestDesc(ID_DataDest, false, null);
			propDescs[ID_Parameters]    = new PropFieldsDesc(ID_Parameters, false, null);
			propDescs[ID_Type]          = new PropDTTypeDesc(ID_Type, false, enumDTType.Both);
			propDescs[ID_Method]        = new PropDTMethodDesc(ID_Method, false, null);
			propDescs[ID_Silent]        = new clsPropBoolDesc(ID_Silent, false, false);
			propDescs[ID_Timestamp]     = new PropClientDateDesc(ID_Timestamp, false, false);
			propDescs[ID_Timestamp].bRuntimeReadOnly = true;
			propDescs[ID_Timestamp].bReadOnly        = true;
			clsProperty.AssignOwner(this);
		}

		public int Count
		{
			get {return PropertyCount;}
		}

		public string GetPropertyName(int index)
		{
			// The index is checked against PROPNames, but the text comes from objUIProperty; out
			// of range gives an empty string.
			if (index >= 0 && index < PROPNames.Length)
			{
				return clsAppGlobals.objUIText.GetText(objUIProperty, (ushort)index);
			}
			return "";
		}

		public string GetPropertyDesc(int index)
		{
			if (index >= 0 && index < PROPDescs.Length)
			{
				return clsAppGlobals.objUIText.GetText(objUIPropertyDesc, (ushort)index);
			}
			return "";
		}

		/// <summary>
		/// Returns the live descriptor after updating three dependent properties, so reads here
		/// have side effects: Parameters is refreshed from the current data source, Method is
		/// adjusted to Type, and Destination receives the source's fields. GetDescObject returns
		/// the descriptor without these updates.
		/// </summary>
		public clsPropertyDesc this[int index]
		{
			get
			{
				clsPropertyDesc ret = null;
				if (index >= 0 && index < propDescs.Length)
				{
					ret= propDescs[index];
					if (index == ID_Parameters)
					{
						IEPDataSource epDataSource = propDescs[ID_DataSource].objProperty.getCoreValue() as IEPDataSource;
						if (epDataSource != null)
						{
							ret.objProperty.setProperty(epDataSource.Parameters);
						}
					}
					else if (index == ID_Method)
					{
						// Method type should reside in [Type: Both|Sender|Receiver]
						// if Both, Method must be set to Same, otherwise it defaults to File
						enumDTType dtType = PropDTType.ToDTType(propDescs[ID_Type].objProperty.getCoreValue());
						TransMethod dtMethod = ret.objProperty.getCoreValue() as TransMethod;
						// Example: with Type Both, a stored method of File becomes Same and is
						// locked. If Type later becomes Sender, the next read turns Same into File
						// and unlocks it. Any other method is kept as it is and only told the new
						// type.
						if (dtType == enumDTType.Both)
						{
							dtMethod.method = enumDTMethod.Same;
							ret.objProperty.setProperty(dtMethod);
							ret.bReadOnly = true;
						}
						else
						{
							if (dtMethod.method == enumDTMethod.Same)
							{
								dtMethod.method = enumDTMethod.File;
								ret.objProperty.setProperty(dtMethod);
								ret.bReadOnly = false;
							}
							PropDTMethodDesc methodDesc = ret as PropDTMethodDesc;
							methodDesc.dtType = dtType;
						}
					}
					else if (index == ID_DataDest)
					{
						IEPDataSource epDataSource = propDescs[ID_DataSource].objProperty.getCoreValue() as IEPDataSource;
						if (epDataSource != null)
						{
							// assign the source fields to the destination field for reference
							PropDTDestDesc dest = ret as PropDTDestDesc;
							dest.sourceFields = epDataSource.SourceFields;
						}
					}
				}
				return ret;
			}
		}

		public clsPropertyDesc GetDescObject(int index)
		{
			if (propDescs != null && index >= 0 && index < propDescs.Length)
			{
				return propDescs[index];
			}
			return null;
		}

		/// <summary>
		/// Ignores index and rawData; any change just marks the object dirty, and bReload stays
		/// false.
		/// </summary>
		public void OnPropertyChange(int index, object rawData, ref bool bReload)
		{
			this.Changed = true;
		}

		/// <summary>
		/// Writes are ignored in run mode, so run-time changes never set or clear the dirty flag.
		/// </summary>
		public bool Changed
		{
			get { return bDirty; }
			set 
			{ 
				if (!clsAppGlobals.RunMode)
				{
					bDirty = value;
				}
			}
		}

		/// <summary>
		/// Multi-valued properties take the key; others ignore it. OnPropertyChange runs only when
		/// the property's setter returns true, so a rejected value leaves Changed as it was.
		/// Out-of-range indexes are ignored.
		/// </summary>
		public void setProperty(int index, object key, object oValue)
		{
			if (index >= 0 && index < propDescs.Length)
			{
				bool bContinue;
				if (propDescs[index].objProperty.IsMultipleValued())
				{
					bContinue = propDescs[index].objProperty.setProperty(key, oValue);
				}
				else
				{
					bContinue = propDescs[index].objProperty.setProperty(oValue);
				}

				if (bContinue )
				{
					// for those news get set through the objProperty, it calls clsPropertyBase behavior.
					// need call OnPropertyChange to notify the changing
					bool bReload = false;
					this.OnPropertyChange(index, oValue, ref bReload);
				}
			}
		}

		/// <summary>
		/// Reads through the indexer, so Parameters, Method and Destination are refreshed first;
		/// the key is used only for multi-valued properties, and an out-of-range index gives null.
		/// </summary>
		public object getProperty(int index, object key)
		{
			clsPropertyDesc objDesc = this[index];
			if (objDesc != null)
			{
				if (objDesc.objProperty.IsMultipleValued())
				{
					return objDesc.objProperty.getCoreValue(key);
				}
				return objDesc.objProperty.getCoreValue();
			}
			return null;
		}
		#endregion

		#region ISerializable Members
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// make sure it can be overwritten
			propDescs[ID_Method].bReadOnly = false;
			// Saving is handed to clsPerformerSerializer, which is given this instance.
			clsPerformerSerializer pickle = new clsPerformerSerializer(this);
			pickle.Save(info, context);
		}

		/// <summary>
		/// Init must run before Load so the serializer has descriptors and events to fill; the
		/// loaded timestamp object then reloads its settings.
		/// </summary>
		protected EPDataTransfer(SerializationInfo info, StreamingContext context)
		{	
			Init();
			clsPerformerSerializer pickle = new clsPerformerSerializer(this);
			pickle.Load(info, context);
			ClientDate cd = propDescs[ID_Timestamp].objProperty.getCoreValue() as ClientDate;
			if (cd != null)
			{
				cd.LoadSettings();
			}
		}
		#endregion ISerializable Members

		#region UI Message Management

		/// <summary>
		/// Builds the text tables from the default strings filled earlier. Each table is sized by
		/// its count and created with its own base number (0, 100, 300, 600, 800, 1000, 1200, 1400)
		/// under CatID.
		/// </summary>
		private static void InitUIRes()
		{
			objUIType         = new clsUIMessages(2, CatID, TYPENAME, 0, TYPENAME);
			objUIType.SetDefault(0, TYPENAME);
			objUIType.SetDefault(1, sDesc);
			
			objUIProperty     = new clsUIMessages(PropertyCount, CatID, TYPENAME, 100, "Properties");
			objUIPropertyDesc = new clsUIMessages(PropertyCount, CatID, TYPENAME, 300, "Property descriptions");
			for (ushort i=0; i< PropertyCount; i++)
			{
				objUIProperty.SetDefault(i, PROPNames[i]);
				objUIPropertyDesc.SetDefault(i, PROPDescs[i]);
			}

			objUIEvent        = new clsUIMessages((ushort)eventCount, CatID, TYPENAME, 600, "Events");
			objUIEventDesc    = new clsUIMessages((ushort)eventCount, CatID, TYPENAME, 800, "Event descriptions");
			for (ushort i=0; i< eventCount; i++)
			{
				objUIEvent.SetDefault(i, EventNames[i]);
				objUIEventDesc.SetDefault(i, EventDescs[i]);
			}

			objUIMethod       = new clsUIMessages(MethodCount, CatID, TYPENAME, 1000, "Method");
			objUIMethodDesc   = new clsUIMessages(MethodCount, CatID, TYPENAME, 1200, "Method descriptions");
			for (ushort i=0; i< MethodCount; i++)
			{
				objUIMethod.SetDefault(i, objMethods[i].MethodName);
				objUIMethodDesc.SetDefault(i, objMethods[i].MethodDesc);
			}

			objMsg            = new clsUIMessages(2, CatID, TYPENAME, 1400, "Data source types");
			objMsg.SetDefault(0, "DataQuery");
			objMsg.SetDefault(1, "TextFile");
		}

		public IUIText[] GetUITexts()
		{
			// Returns all eight tables built in InitUIRes.
			return new IUIText[] {objUIType, objUIProperty, objUIPropertyDesc, objUIEvent, 
											objUIEventDesc, objUIMethod, objUIMethodDesc, objMsg};
		}

		#endregion UI Message Management

		#region DataTransfer
		// Start data transfer
		private void startDT()
		{
			// Silent and Type are read once. Sender and Both read from the source; any other type
			// takes the receiver branch.
			bool bSilent = clsProperty.ToBool(propDescs[ID_Silent].objProperty.getCoreValue());
			enumDTType dtType = PropDTType.ToDTType(propDescs[ID_Type].objProperty.getCoreValue());
			if (dtType == enumDTType.Both || dtType == enumDTType.Sender)
			{
				IEPDataSource dts = PropDataSource.ToEPDTS(propDescs[ID_DataSource].objProperty.getCoreValue());
				// A source without fields does nothing: no event fires and the timestamp is
				// neither loaded nor saved.
				if (dts.SourceFields != null && dts.SourceFields.Count > 0)
				{
					// The stored timestamp is loaded and handed to the source before its data is
					// read.
					ClientDate cd = propDescs[ID_Timestamp].objProperty.getCoreValue() as ClientDate;
					cd.LoadSettings();
					dts.Timestamp = cd.dt;
					if (dtType == enumDTType.Both)
					{
						IEPDataDest dds = PropDTDest.ToDTDest(propDescs[ID_DataDest].objProperty.getCoreValue());
						// In Both mode Start and Finish fire only when the destination is ready,
						// and Finish fires even when no table was produced or ReceiveData returned
						// false.
						if (dds.IsReady)
						{
							eStart.epHandler(this, new EventArgs());
							DataTable dt = dts.DataSource;
							if (dt != null)
							{
								if (!dds.ReceiveData(dt, bSilent))
								{
									// rows not written: keep the stored timestamp
									dts.Timestamp = cd.dt;
								}
							}
							eFinish.epHandler(this, new EventArgs());
						}
					}
					else
					{
						// In Sender mode Start always fires, but Finish fires only after SendFile
						// succeeds; the Name property's text is passed as the destination name.
						eStart.epHandler(this, new EventArgs());
						DataTable dt = dts.DataSource;
						if (dt != null)
						{
							TransMethod dtMethod = PropDTMethod.ToDTMethod(propDescs[ID_Method].objProperty.getCoreValue());
							string sDest = clsProperty.ToString(propDescs[ID_Name].objProperty.getCoreValue());
							if (dtMethod.SendFile(dt, sDest, bSilent))
							{
								eFinish.epHandler(this, new EventArgs());
							}
							else
							{
								// rows not sent: keep the stored timestamp
								dts.Timestamp = cd.dt;
							}
						}
					}
					// Runs after both branches. Where the destination was not ready or the rows
					// were not delivered, the stored timestamp is saved unchanged.
					cd.dt = dts.Timestamp;
					cd.SaveSettings();
					// Source data is cleared after every sender or Both run that gets this far.
					dts.ClearData();
				}
			}
			else
			{
				// In receiver mode the transfer method pulls data, named by the Name property,
				// into the destination, and Finish fires only on success; no timestamp is
				// involved.
				IEPDataDest dds = PropDTDest.ToDTDest(propDescs[ID_DataDest].objProperty.getCoreValue());
				if (dds.IsReady)
				{
					eStart.epHandler(this, new EventArgs());
					TransMethod dtMethod = PropDTMethod.ToDTMethod(propDescs[ID_Method].objProperty.getCoreValue());
					string sSrc = clsProperty.ToString(propDescs[ID_Name].objProperty.getCoreValue());
					if (dtMethod.ReceiveFile(sSrc, dds, bSilent))
					{
						eFinish.epHandler(this, new EventArgs());
					}
				}
			}
		}
		#endregion DataTransfer

		/// <summary>
		/// Returns the text of the embedded manifest resource named DistributionFiles, trimmed.
		/// </summary>
		public string DistributionFiles()
		{
			// Comma-separated file names with no spaces, as the build lists them.
			using (StreamReader sr = new StreamReader(GetType().Assembly.GetManifestResourceStream("DistributionFiles")))
			{
				return sr.ReadToEnd().Trim();
			}
		}
	}
}
