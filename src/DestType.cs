/*
 * Keeps a growable list of named data source types, admitting a type only if it implements the
 * interface named by InterfaceType. DataDestinationTypeList reuses the same logic and changes only
 * that interface name. AddType grows the array by one per accepted type and skips a type already
 * present.
 */
using System;
using System.Windows.Forms;

namespace EPControl
{
	public class DataSourceType
	{
		// data source type name
		public string Name = "DataSouce";
		// type of the source
		public Type  type = typeof(DTSQuery);
		// constructor
		public DataSourceType()
		{}
		public override string ToString() 
		{
			// Returning Name lets list and combo box controls display the entry by its name.
			return Name;
		}
	}

	public class DataSourceTypeList
	{
		private DataSourceType[] types = null;
		// constructor
		public DataSourceTypeList()
		{}
		// number of types
		public int Count 
		{
			get 
			{
				if (types==null) 
				{
					return 0;
				}
				return types.Length;
			}
		}
		/// <summary>
		/// AddType passes this name to Type.GetInterface; a subclass overrides it to accept a
		/// different interface.
		/// </summary>
		protected virtual string InterfaceType 
		{	
			get
			{
				return "IEPDataSource";
			}
		}
		// indexer
		public DataSourceType this[int Index]
		{
			get 
			{
				// An empty list or an out-of-range index yields null rather than an exception.
				if (types!=null && Index>=0 && Index<types.Length) 
				{
					return types[Index];
				}
				else 
				{
					return null;
				}
			}
		}
		// add a type to the list
		public void AddType(string sTypeName, Type type)
		{
			// GetInterface gives null when the type lacks the interface, and the type is then
			// silently not added.
			Type  i = type.GetInterface(InterfaceType);
			if (i!=null) 
			{
				int n;
				// add new data source
				if (types==null) 
				{
					n = 0;
					types = new DataSourceType[1];
				}
				else 
				{
					n = types.Length;
					DataSourceType[] newTypes = new DataSourceType[n+1];
					// Copies while checking for a repeat. With 2 entries, newTypes has length 3
					// and the new entry goes at index 2; on a repeat n becomes -1 and the old
					// array stays.
					for(int j=0; j<n; j++)
					{
						// check for repeat
						if (types[j].type.Equals(type))
						{
							// has repeat, not to add
							n=-1;
							break;
						}
						newTypes[j] = types[j];
					}
					if (n>=0)
					{
						types = newTypes;
					}
				}
				if (n>=0) 
				{
					types[n] = new DataSourceType();
					types[n].Name = sTypeName;
					types[n].type = type;
				}
			}
		}
	}

	public class DataDestinationTypeList : DataSourceTypeList
	{
		// constructor
		public DataDestinationTypeList()
		{}
		protected override string InterfaceType 
		{	
			get
			{
				return "IEPDataDest";
			}
		}

	}
}
