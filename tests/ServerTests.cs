/*
 * A class fixture starts FTP, SMTP and POP3 servers in a shared folder on free loopback ports,
 * waits until each accepts connections, and kills them on dispose. ServerTests gets the one
 * fixture through IClassFixture. It points every protocol of a TransMethod at those ports, so the
 * same test can send and receive over FTP or email. The SMTP server writes into the Maildir that
 * dovecot then serves over POP3, which joins a Sender's delivery to a Receiver's fetch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EPControl;
using Xunit;
using C = Component;

/// <summary>
/// Real servers on loopback, from Debian's packages: pyftpdlib for FTP, aiosmtpd writing a Maildir
/// for SMTP, and dovecot serving that Maildir over POP3. Started for the tests and stopped again.
/// </summary>
public class Servers : IDisposable
{
	public string Dir = Db.Dir();
	/// <summary>
	/// Ports are picked once so the server command lines, the dovecot config and Method all use the
	/// same numbers.
	/// </summary>
	public int Ftp = FreePort(), Smtp = FreePort(), Pop = FreePort();
	List<Process> procs = new List<Process>();

	public Servers()
	{
		// The Maildir needs its cur, new and tmp folders before either mail server touches it.
		foreach (string sub in new[] {"ftp", "run", "state", "home", "Maildir/cur", "Maildir/new", "Maildir/tmp"})
		{
			Directory.CreateDirectory(Path.Combine(Dir, sub));
		}
		// The SMTP server and dovecot's user run as nobody and must be able to write here.
		Process.Start("chmod", "-R 777 " + Dir).WaitForExit();
		// Account rx with password secret1 is what Method uses for POP.
		File.WriteAllText(Path.Combine(Dir, "passwd"), "rx:{PLAIN}secret1::::::\n");
		File.WriteAllText(Path.Combine(Dir, "dovecot.conf"), string.Join("\n",
			"protocols = pop3", "listen = 127.0.0.1", "ssl = no", "disable_plaintext_auth = no",
			"base_dir = " + Dir + "/run", "state_dir = " + Dir + "/state", "log_path = " + Dir + "/dovecot.log",
			"mail_location = maildir:" + Dir + "/Maildir", "pop3_uidl_format = %08Xu%08Xv",
			"passdb {", "driver = passwd-file", "args = " + Dir + "/passwd", "}",
			"userdb {", "driver = static", "args = uid=nobody gid=nogroup home=" + Dir + "/home", "}",
			"service pop3-login {", "inet_listener pop3 {", "port = " + Pop, "}", "}", ""));
		Start("/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p " + Ftp + " -w -d " + Dir + "/ftp -u tx -P secret1", Ftp);
		Start("setpriv --reuid=nobody --regid=nogroup --clear-groups /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:" + Smtp
			+ " -c aiosmtpd.handlers.Mailbox " + Dir + "/Maildir", Smtp);
		Start("dovecot -F -c " + Dir + "/dovecot.conf", Pop);
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	void Start(string command, int port)
	{
		// exec replaces bash with the server, so the stored process id is the server's own and
		// kill reaches it.
		procs.Add(Process.Start("bash", "-c \"exec " + command + " >>" + Dir + "/servers.log 2>&1\""));
		// Polls every 100 ms; after 15 seconds the filter no longer catches the exception, so the
		// fixture fails instead of hanging.
		for (DateTime end = DateTime.Now.AddSeconds(15); ; System.Threading.Thread.Sleep(100))
		{
			try
			{
				new TcpClient("127.0.0.1", port).Close();
				return;
			}
			catch (SocketException) when (DateTime.Now < end)
			{
			}
		}
	}

	public void Dispose()
	{
		foreach (Process p in procs)
		{
			Process.Start("kill", p.Id.ToString()).WaitForExit();
			p.WaitForExit(5000);
		}
	}
}

public class ServerTests : IClassFixture<Servers>
{
	Servers servers;

	public ServerTests(Servers servers)
	{
		this.servers = servers;
	}

	TransMethod Method(enumDTMethod method, string pass)
	{
		TransMethod m = new TransMethod();
		m.method = method;
		m.workFolder = Db.Dir();
		// Hosts carry their port after a colon; the same password goes to both FTP and POP.
		m.ftp.Host = "127.0.0.1:" + servers.Ftp;
		m.ftp.User = "tx";
		m.ftp.Pass = pass;
		m.smtp.SMTP = "127.0.0.1:" + servers.Smtp;
		m.smtp.From = "tx@localhost";
		m.smtp.To = "rx@localhost";
		m.pop.POP = "127.0.0.1:" + servers.Pop;
		m.pop.Account = "rx";
		m.pop.Pass = pass;
		return m;
	}

	[Theory]
	[InlineData(enumDTMethod.basFTP)]
	[InlineData(enumDTMethod.basEmail)]
	public void SenderDeliversAndReceiverWithSameNameLoads(enumDTMethod method)
	{
		string dir = Db.Dir();
		// The name differs per method, so the two cases don't fetch each other's deliveries.
		string name = "feed" + method;
		string src = Db.Create(dir, "src.db", "CREATE TABLE src (id INTEGER, name TEXT); INSERT INTO src VALUES (1, 'a')");
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER, name TEXT)");
		EPDataTransfer sender = C.Make(name, enumDTType.Sender, C.Query(src, "SELECT id, name FROM src"), null, Method(method, "secret1"));
		Assert.Equal("fired: Start\nfired: Finish\n", C.Run(sender, Path.Combine(dir, "s.ept")).Replace("\r", ""));
		Db.Exec(src, "UPDATE src SET name = 'b'");
		// A second send after the update makes two deliveries that the receiver loads in order,
		// giving 1|a then 1|b.
		C.RunFile(Path.Combine(dir, "s.ept"));
		EPDataTransfer receiver = C.Make(name, enumDTType.Receiver, null, C.Dest(dst, "dst", "id", "name"), Method(method, "secret1"));
		Assert.Equal("fired: Start\nfired: Finish\n", C.Run(receiver, Path.Combine(dir, "r.ept")).Replace("\r", ""));
		Assert.Equal(new[] {"1|a", "1|b"}, Db.Rows(dst, "SELECT id, name FROM dst ORDER BY rowid"));
		// Everything was fetched, so a rerun fires only Start.
		Assert.Equal("fired: Start\n", C.RunFile(Path.Combine(dir, "r.ept")).Replace("\r", ""));
	}

	[Theory]
	[InlineData(enumDTMethod.basFTP)]
	[InlineData(enumDTMethod.basEmail)]
	public void WrongPasswordIsLoggedAndShown(enumDTMethod method)
	{
		string dir = Db.Dir();
		string dst = Db.Create(dir, "dst.db", "CREATE TABLE dst (id INTEGER)");
		EPDataTransfer receiver = C.Make("feed", enumDTType.Receiver, null, C.Dest(dst, "dst", "id"), Method(method, "wrong"));
		// Turning Silent off makes the failure show a message box, caught by the handler below.
		receiver.setProperty(C.Silent, null, false);
		string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "easyplay.log");
		// The log size is taken first, so growth proves this run wrote to it.
		long size = File.Exists(log) ? new FileInfo(log).Length : 0;
		string caption = null;
		Modal.Answer(f => { caption = f.Text; f.Close(); });
		Assert.Equal("fired: Start\n", C.Run(receiver, Path.Combine(dir, "r.ept")).Replace("\r", ""));
		Modal.Done();
		Assert.Equal("EPDataTransfer", caption);
		Assert.True(new FileInfo(log).Length > size);
	}
}
