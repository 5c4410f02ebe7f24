using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace EPControl
{
	public enum enumDTType
	{
		Both,
		Sender,
		Receiver
	}

	public enum enumDTMethod
	{
		Same,
		File,
		basLAN,
		basFTP,
		basEmail
	}

	[Serializable]
	public class clsFTPParams
	{
		public string Host = "";
		public string User = "";
		public string Pass = "";
	}

	[Serializable]
	public class clsPOPParams
	{
		public string POP = "";
		public string Account = "";
		public string Pass = "";
	}

	[Serializable]
	public class clsSMTPParams
	{
		public string SMTP = "";
		public string From = "";
		public string To = "";
	}

	/// <summary>
	/// How a sender delivers the data file and a receiver fetches it. The file, named after the
	/// sender's Name and the time, is kept in the work folder.
	/// </summary>
	[Serializable]
	public class TransMethod
	{
		public enumDTMethod method = enumDTMethod.Same;
		public string lan = "";
		public string workFolder = "";
		public clsFTPParams ftp = new clsFTPParams();
		public clsPOPParams pop = new clsPOPParams();
		public clsSMTPParams smtp = new clsSMTPParams();

		public object Clone()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ms.Position = 0;
				return bf.Deserialize(ms);
			}
		}

		/// <summary>
		/// Writes the table, with its schema, into the work folder and delivers it.
		/// </summary>
		public bool SendFile(DataTable dt, string sDest, bool bSilent)
		{
			try
			{
				string sFile = Path.Combine(workFolder, sDest + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml");
				dt.WriteXml(sFile, XmlWriteMode.WriteSchema);
				if (method == enumDTMethod.basLAN)
				{
					File.Copy(sFile, Path.Combine(lan, Path.GetFileName(sFile)));
				}
				else if (method != enumDTMethod.File)
				{
					throw new NotSupportedException("Sending by " + method + " is not supported.");
				}
				return true;
			}
			catch (Exception ex)
			{
				ReportError(ex, bSilent);
				return false;
			}
		}

		/// <summary>
		/// Fetches the files that sSrc sent into the work folder and loads them, in the order sent.
		/// </summary>
		public bool ReceiveFile(string sSrc, IEPDataDest dest, bool bSilent)
		{
			try
			{
				if (method == enumDTMethod.File)
				{
					return false;
				}
				if (method != enumDTMethod.basLAN)
				{
					throw new NotSupportedException("Receiving by " + method + " is not supported.");
				}
				string[] files = Directory.GetFiles(lan, sSrc + "_*.xml");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string sFile in files)
				{
					string sWork = Path.Combine(workFolder, Path.GetFileName(sFile));
					File.Delete(sWork);
					File.Move(sFile, sWork);
					DataSet ds = new DataSet();
					ds.ReadXml(sWork, XmlReadMode.ReadSchema);
					dest.ReceiveData(ds.Tables[0], bSilent);
				}
				return files.Length > 0;
			}
			catch (Exception ex)
			{
				ReportError(ex, bSilent);
				return false;
			}
		}

		/// <summary>
		/// Logs the error in easyplay.log, in the Windows folder or, where there is none, the
		/// user's application data folder, and shows it unless bSilent.
		/// </summary>
		internal static void ReportError(Exception ex, bool bSilent)
		{
			string sFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
			if (sFolder.Length == 0)
			{
				sFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			}
			File.AppendAllText(Path.Combine(sFolder, "easyplay.log"), DateTime.Now + " EPDataTransfer: " + ex.Message + Environment.NewLine);
			if (!bSilent)
			{
				clsAppGlobals.MsgBox(null, ex.Message, "EPDataTransfer", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public override string ToString()
		{
			return method.ToString();
		}
	}
}
