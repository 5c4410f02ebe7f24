// Stand-in for the designer host's property classes: values, their descriptors and
// the serializer that stores a performer's properties.
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace EPControl
{
	/// <summary>
	/// Holds one value, or one value a key where it is multiple-valued.
	/// </summary>
	public class clsProperty
	{
		private object value;
		private Hashtable values;

		public clsProperty(bool bMultiple)
		{
			if (bMultiple)
			{
				values = new Hashtable();
			}
		}
		public bool IsMultipleValued()
		{
			return values != null;
		}
		public object getValue()
		{
			return value;
		}
		public object getCoreValue()
		{
			return value;
		}
		public object getCoreValue(object key)
		{
			if (values != null && key != null)
			{
				return values[key];
			}
			return value;
		}
		public bool setProperty(object val)
		{
			value = val;
			return true;
		}
		public bool setProperty(object key, object val)
		{
			values[key] = val;
			return true;
		}
		/// <summary>
		/// The host links properties made after this call to their performer; nothing here reads it.
		/// </summary>
		public static void AssignOwner(object owner)
		{
		}
		public static bool ToBool(object val)
		{
			if (val is bool)
			{
				return (bool)val;
			}
			bool b;
			return val != null && bool.TryParse(val.ToString(), out b) && b;
		}
		public static string ToString(object val)
		{
			return val == null ? "" : val.ToString();
		}
	}

	public class clsPropPerformerProp : clsProperty
	{
		public clsPropPerformerProp() : base(false)
		{
		}
	}

	public class clsPropertyDesc
	{
		public clsProperty objProperty;
		public bool bReadOnly;
		public bool bRuntimeReadOnly;
		public int nAttributes;
		public bool bAllowInPlaceEdit = true;
		protected object owner;

		public clsPropertyDesc() : this(0, false, null)
		{
		}
		public clsPropertyDesc(int id, bool bMultiple, object value)
		{
			objProperty = new clsProperty(bMultiple);
			objProperty.setProperty(value);
		}
		public void SetOwner(object obj)
		{
			owner = obj;
		}
		/// <summary>
		/// The host's "..." button; false where the host edits the value itself.
		/// </summary>
		public virtual bool EditValue(Form frmOwner)
		{
			return false;
		}
	}

	public class clsPropBoolDesc : clsPropertyDesc
	{
		public clsPropBoolDesc(int id, bool bMultiple, bool value) : base(id, bMultiple, value)
		{
		}
	}

	public class clsPropPerformerPropDesc : clsPropertyDesc
	{
		public bool bRestrictToOwner;
		public clsPropPerformerPropDesc()
		{
			objProperty = new clsPropPerformerProp();
		}
	}

	public class clsPropEventDesc : clsPropertyDesc
	{
		public bool bWritableEvent = true;
		public clsPropEventDesc(int id, bool bMultiple, clsEventID value) : base(id, bMultiple, value)
		{
		}
	}

	public class clsPropActionsDesc : clsPropertyDesc
	{
		public clsPropActionsDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value)
		{
		}
	}

	public delegate bool fnShowSelectionDialog(Form frmOwner, ref object retValue);

	public class PropFieldDesc : clsPropertyDesc
	{
		public bool AllowInPlaceEditing;
		public fnShowSelectionDialog ShowFieldsDialog;

		public override bool EditValue(Form frmOwner)
		{
			object val = objProperty.getValue();
			if (ShowFieldsDialog != null && ShowFieldsDialog(frmOwner, ref val))
			{
				return objProperty.setProperty(val);
			}
			return false;
		}
	}

	public class PropFieldsDesc : clsPropertyDesc
	{
		public PropFieldsDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value ?? new FieldList())
		{
		}
	}

	/// <summary>
	/// Stores each property's value by index, and puts each back.
	/// </summary>
	public class clsPerformerSerializer
	{
		private IProperties props;
		public clsPerformerSerializer(IProperties props)
		{
			this.props = props;
		}
		public void Save(SerializationInfo info, StreamingContext context)
		{
			for (int i = 0; i < props.Count; i++)
			{
				info.AddValue("P" + i, props.GetDescObject(i).objProperty.getValue());
			}
		}
		public void Load(SerializationInfo info, StreamingContext context)
		{
			for (int i = 0; i < props.Count; i++)
			{
				props.GetDescObject(i).objProperty.setProperty(info.GetValue("P" + i, typeof(object)));
			}
		}
	}
}
