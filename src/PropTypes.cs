/*
 * Property descriptors for the transfer component's settings. Each one supplies a default value
 * when none is given, and most override EditValue to open the settings dialogs. setProperty is
 * called only after every dialog in the chain returns OK. However, when the chosen type stays the
 * same, the settings grid edits the stored object itself, so those edits apply even if a later
 * dialog is cancelled. The Prop* helpers convert a stored value with as, giving null for any other
 * type.
 */
using System;
using System.Windows.Forms;

namespace EPControl
{
	/// <summary>
	/// The DataSource property: its "..." picks the source type, then edits its settings.
	/// </summary>
	public class PropDataSourceDesc : clsPropertyDesc
	{
		/// <summary>
		/// A null value starts the property out as an empty DTSQuery.
		/// </summary>
		public PropDataSourceDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value != null ? value : new DTSQuery())
		{
		}

		public override bool EditValue(Form frmOwner)
		{
			IEPDataSource dts = PropDataSource.ToEPDTS(objProperty.getCoreValue());
			dlgSelectDataSource dlg = new dlgSelectDataSource();
			dlg.LoadData(EPDataTransfer.dsList, dts);
			if (clsAppGlobals.ShowModule(dlg, frmOwner) != DialogResult.OK)
			{
				return false;
			}
			// Picking another type creates a fresh instance with default settings, and the old
			// settings are dropped.
			if (!dlg.objRet.type.Equals(dts.GetType()))
			{
				dts = (IEPDataSource)Activator.CreateInstance(dlg.objRet.type);
			}
			// The new source is stored only if the settings grid returns OK.
			return dlgSettings.Edit(dts, frmOwner) && objProperty.setProperty(dts);
		}
	}

	public class PropDataSource
	{
		public static IEPDataSource ToEPDTS(object value)
		{
			return value as IEPDataSource;
		}
	}

	/// <summary>
	/// The Destination property: its "..." picks the type and the database, then maps sourceFields
	/// to the columns of a table.
	/// </summary>
	public class PropDTDestDesc : clsPropertyDesc
	{
		/// <summary>
		/// The source's fields, set by whoever shows this descriptor. If it is null, the mapping
		/// dialog gets an empty list.
		/// </summary>
		public FieldList sourceFields = null;

		public PropDTDestDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value != null ? value : new DTDest())
		{
		}

		public override bool EditValue(Form frmOwner)
		{
			DTDest dest = PropDTDest.ToDTDest(objProperty.getCoreValue());
			dlgSelectDataSource dlg = new dlgSelectDataSource();
			dlg.LoadData(EPDataTransfer.ddList, dest);
			if (clsAppGlobals.ShowModule(dlg, frmOwner) != DialogResult.OK)
			{
				return false;
			}
			if (!dlg.objRet.type.Equals(dest.GetType()))
			{
				dest = (DTDest)Activator.CreateInstance(dlg.objRet.type);
			}
			if (!dlgSettings.Edit(dest, frmOwner))
			{
				return false;
			}
			dlgPropDTDest dlgDest = new dlgPropDTDest();
			// The mapping dialog reads the tables from the database file chosen in the settings
			// step, so that file must be set by this point.
			dlgDest.LoadData(sourceFields != null ? sourceFields : new FieldList(), new DatabaseSchema(dest.DatabaseFile), dest);
			return clsAppGlobals.ShowModule(dlgDest, frmOwner) == DialogResult.OK && objProperty.setProperty(dest);
		}
	}

	public class PropDTDest
	{
		public static DTDest ToDTDest(object value)
		{
			return value as DTDest;
		}
	}

	public class PropDTTypeDesc : clsPropertyDesc
	{
		public PropDTTypeDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value)
		{
		}
	}

	public class PropDTType
	{
		/// <summary>
		/// An enumDTType, its name or its number.
		/// </summary>
		public static enumDTType ToDTType(object value)
		{
			// Accepts a name in any case ("sender" gives Sender), a number (2 gives Receiver) or
			// null (Both). A number outside the enum is cast unchecked and keeps its value.
			if (value is string)
			{
				return (enumDTType)Enum.Parse(typeof(enumDTType), (string)value, true);
			}
			return value == null ? enumDTType.Both : (enumDTType)Convert.ToInt32(value);
		}
	}

	/// <summary>
	/// The Method property: its "..." opens dlgPropDTMethod for a sender or a receiver.
	/// </summary>
	public class PropDTMethodDesc : clsPropertyDesc
	{
		public enumDTType dtType = enumDTType.Both;

		public PropDTMethodDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value != null ? value : new TransMethod())
		{
		}

		public override bool EditValue(Form frmOwner)
		{
			dlgPropDTMethod dlg = new dlgPropDTMethod();
			// Only Sender opens the dialog in its sender form; Both and Receiver open it as a
			// receiver.
			dlg.LoadData(PropDTMethod.ToDTMethod(objProperty.getCoreValue()), dtType == enumDTType.Sender);
			return clsAppGlobals.ShowModule(dlg, frmOwner) == DialogResult.OK && objProperty.setProperty(dlg.objMethod);
		}
	}

	public class PropDTMethod
	{
		public static TransMethod ToDTMethod(object value)
		{
			return value as TransMethod;
		}
	}

	public class PropClientDateDesc : clsPropertyDesc
	{
		/// <summary>
		/// Any value that is not a ClientDate is replaced by a new one with a fresh key.
		/// </summary>
		public PropClientDateDesc(int id, bool bMultiple, object value) : base(id, bMultiple, value is ClientDate ? value : new ClientDate())
		{
		}
	}
}
