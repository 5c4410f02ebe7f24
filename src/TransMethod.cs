/*
 * Moves a DataTable between a sender and a receiver as an XML file that carries its schema.
 * SendFile writes the file into the work folder, then copies it to a LAN folder, uploads it by FTP
 * or mails it, depending on method. ReceiveFile collects the files of one sender from the same
 * channel into the work folder, then feeds each to a destination in the order they were sent. The
 * two sides agree only through the file name, the sender name plus "_" and ending in ".xml".
 * Failures on either side go through ReportError and return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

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

		/// <summary>
		/// A deep copy made through serialization. All the parameter classes are serializable, so
		/// the copy shares no objects with the original.
		/// </summary>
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
				// The time is written as fixed-width digits down to the millisecond, so ordinal
				// order of the names matches send order. Two sends in the same millisecond write
				// to the same name.
				string sFile = Path.Combine(workFolder, sDest + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml");
				dt.WriteXml(sFile, XmlWriteMode.WriteSchema);
				// Same and File match no case here, so the file stays only in the work folder.
				switch (method)
				{
					case enumDTMethod.basLAN:
						// No overwrite: a name that already exists in the LAN folder throws.
						File.Copy(sFile, Path.Combine(lan, Path.GetFileName(sFile)));
						break;
					case enumDTMethod.basFTP:
						FtpWebRequest req = ftpRequest(Path.GetFileName(sFile), WebRequestMethods.Ftp.UploadFile);
						using (Stream st = req.GetRequestStream())
						{
							byte[] data = File.ReadAllBytes(sFile);
							st.Write(data, 0, data.Length);
						}
						req.GetResponse().Close();
						break;
					case enumDTMethod.basEmail:
						MimeMessage msg = new MimeMessage();
						msg.From.Add(MailboxAddress.Parse(smtp.From));
						msg.To.Add(MailboxAddress.Parse(smtp.To));
						// The subject carries the sender name, but the receiver selects
						// attachments by file name only.
						msg.Subject = sDest;
						BodyBuilder body = new BodyBuilder();
						body.Attachments.Add(sFile);
						msg.Body = body.ToMessageBody();
						using (SmtpClient client = new SmtpClient())
						{
							// Port 25 unless the setting gives host:port.
							connect(client, smtp.SMTP, 25);
							client.Send(msg);
							client.Disconnect(true);
						}
						break;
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
				List<string> files = new List<string>();
				switch (method)
				{
					case enumDTMethod.basLAN:
						// Files are moved, not copied, so each one is received only once. Any
						// older copy in the work folder is deleted first, because File.Move throws
						// when the target exists.
						foreach (string sFile in Directory.GetFiles(lan, sSrc + "_*.xml"))
						{
							string sWork = Path.Combine(workFolder, Path.GetFileName(sFile));
							File.Delete(sWork);
							File.Move(sFile, sWork);
							files.Add(sWork);
						}
						break;
					case enumDTMethod.basFTP:
						string[] names;
						using (StreamReader rd = new StreamReader(ftpRequest("", WebRequestMethods.Ftp.ListDirectory).GetResponse().GetResponseStream()))
						{
							names = rd.ReadToEnd().Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
						}
						foreach (string sName in names)
						{
							if (isFileOf(sName, sSrc))
							{
								string sWork = Path.Combine(workFolder, sName);
								using (Stream st = ftpRequest(sName, WebRequestMethods.Ftp.DownloadFile).GetResponse().GetResponseStream())
								using (FileStream fs = File.Create(sWork))
								{
									st.CopyTo(fs);
								}
								// The file is removed from the server after download, so it is not
								// fetched again.
								ftpRequest(sName, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
								files.Add(sWork);
							}
						}
						break;
					case enumDTMethod.basEmail:
						using (Pop3Client client = new Pop3Client())
						{
							connect(client, pop.POP, 110);
							client.Authenticate(pop.Account, pop.Pass);
							// Messages are only marked by DeleteMessage. The POP3 server removes
							// them at the QUIT that Disconnect(true) sends. Messages without a
							// matching attachment stay on the server.
							for (int i = 0; i < client.Count; i++)
							{
								int nFiles = files.Count;
								foreach (MimePart part in client.GetMessage(i).Attachments.OfType<MimePart>())
								{
									if (isFileOf(part.FileName, sSrc))
									{
										string sWork = Path.Combine(workFolder, part.FileName);
										using (FileStream fs = File.Create(sWork))
										{
											part.Content.DecodeTo(fs);
										}
										files.Add(sWork);
									}
								}
								if (files.Count > nFiles)
								{
									client.DeleteMessage(i);
								}
							}
							client.Disconnect(true);
						}
						break;
				}
				// the names carry the time they were sent
				files.Sort(StringComparer.Ordinal);
				foreach (string sWork in files)
				{
					DataSet ds = new DataSet();
					ds.ReadXml(sWork, XmlReadMode.ReadSchema);
					dest.ReceiveData(ds.Tables[0], bSilent);
				}
				// True when at least one file was fetched, whatever ReceiveData returned for each.
				// No files gives false even though nothing failed.
				return files.Count > 0;
			}
			catch (Exception ex)
			{
				ReportError(ex, bSilent);
				return false;
			}
		}

		private static bool isFileOf(string sName, string sSrc)
		{
			// The null check is needed because a MIME part without a file name gives null.
			return sName != null && sName.StartsWith(sSrc + "_") && sName.EndsWith(".xml");
		}

		private FtpWebRequest ftpRequest(string sName, string sMethod)
		{
			// An empty name gives the server's root, which is what the directory listing uses.
			FtpWebRequest req = (FtpWebRequest)WebRequest.Create("ftp://" + ftp.Host + "/" + sName);
			req.Method = sMethod;
			req.Credentials = new NetworkCredential(ftp.User, ftp.Pass);
			return req;
		}

		/// <summary>
		/// A server setting may carry its port: host:port.
		/// </summary>
		private static void connect(MailKit.MailService client, string sServer, int nPort)
		{
			// "mail.host:587" connects to port 587, and a setting with no colon uses nPort. A port
			// part that is not a number throws. SecureSocketOptions.Auto leaves MailKit to pick
			// SSL or STARTTLS.
			string[] parts = sServer.Split(':');
			client.Connect(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : nPort, SecureSocketOptions.Auto);
		}

		/// <summary>
		/// Logs the error through the host's report, which writes easyplay.log, and shows it
		/// unless bSilent.
		/// </summary>
		internal static void ReportError(Exception ex, bool bSilent)
		{
			// The error is always passed to the host; bSilent controls only the message box.
			clsAppGlobals.NotifyException("EPDataTransfer", ex);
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
