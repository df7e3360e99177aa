// Stand-in for the mail server an e-mail account row names (EmailAccounts: Smtp, SmtpPort, Pop3,
// Username, TransID): an SMTP submission server that offers STARTTLS and AUTH PLAIN/LOGIN (RFC 5321,
// 3207, 4954) and a POP3 server (RFC 1939: USER/PASS/STAT/LIST/RETR/DELE/NOOP/RSET/QUIT) over the
// same mailbox, both on 127.0.0.1. Mail is taken only after STARTTLS and, when a user is set, a
// login: SMTP AUTH, or a POP3 login in the last 10 minutes ("POP before SMTP"); every message is stored (in memory and, when a folder is given, as a .eml file) and handed
// back by POP3 (a folder's earlier .eml files are loaded at start; POP3 DELE removes them). The TLS certificate is the one setup-cert.sh makes for "localhost" and Mono trusts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace MailServer
{
	public sealed class StoredMail
	{
		public string From;
		public List<string> To = new List<string>();
		public string Data;
		public string AuthUser;
		public string sPath;

		// The first header of that name, unfolded ("" when absent).
		public string Header(string sName)
		{
			string[] Lines = Data.Split(new[] { "\r\n" }, StringSplitOptions.None);
			for (int i = 0; i < Lines.Length && Lines[i].Length > 0; i++)
			{
				if (!Lines[i].StartsWith(sName + ":", StringComparison.OrdinalIgnoreCase)) continue;
				string sValue = Lines[i].Substring(sName.Length + 1);
				while (i + 1 < Lines.Length && (Lines[i + 1].StartsWith(" ") || Lines[i + 1].StartsWith("\t")))
					sValue += Lines[++i];
				return sValue.Trim();
			}
			return "";
		}
	}

	public sealed class LocalMailServer : IDisposable
	{
		public readonly int SmtpPort;
		public readonly int Pop3Port;
		public readonly List<StoredMail> Mailbox = new List<StoredMail>();
		private readonly X509Certificate2 Certificate;
		private readonly string sUser;
		private readonly string sPassword;
		private readonly string sStoreDir;
		private readonly TcpListener SmtpListener;
		private readonly TcpListener Pop3Listener;
		private DateTime LastPop3Login = DateTime.MinValue;

		// Ports 0 take a free one under 10000 (an account's SMTP port must be 1..9999).
		public LocalMailServer(X509Certificate2 Certificate, string sUser, string sPassword, int nSmtpPort = 0, int nPop3Port = 0, string sStoreDir = null)
		{
			this.Certificate = Certificate;
			this.sUser = sUser;
			this.sPassword = sPassword;
			this.sStoreDir = sStoreDir;
			if (sStoreDir != null)
			{
				Directory.CreateDirectory(sStoreDir);
				string[] Files = Directory.GetFiles(sStoreDir, "*.eml");
				Array.Sort(Files, StringComparer.Ordinal);
				foreach (string sFile in Files)
					Mailbox.Add(new StoredMail { Data = File.ReadAllText(sFile), sPath = sFile });
			}
			SmtpListener = Listen(nSmtpPort, out SmtpPort);
			Pop3Listener = Listen(nPop3Port, out Pop3Port);
			new Thread(() => AcceptLoop(SmtpListener, ServeSmtp)) { IsBackground = true }.Start();
			new Thread(() => AcceptLoop(Pop3Listener, ServePop3)) { IsBackground = true }.Start();
		}

		// Runs setup-cert.sh (next to this assembly: CodeBase, as test runners shadow-copy the
		// assembly alone) and loads the server certificate it made.
		public static X509Certificate2 LoadCertificate()
		{
			return LoadCertificate(out string sPfx);
		}

		public static X509Certificate2 LoadCertificate(out string sPfx)
		{
			string sScript = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LocalMailServer).Assembly.CodeBase).LocalPath), "setup-cert.sh");
			ProcessStartInfo Info = new ProcessStartInfo("bash", "\"" + sScript + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process Setup = Process.Start(Info))
			{
				string sOut = Setup.StandardOutput.ReadToEnd();
				string sErr = Setup.StandardError.ReadToEnd();
				Setup.WaitForExit();
				if (Setup.ExitCode != 0)
					throw new InvalidOperationException("setup-cert.sh failed: " + sErr);
				string[] Lines = sOut.Trim().Split('\n');
				sPfx = Lines[Lines.Length - 1].Trim();
				return new X509Certificate2(sPfx, "");
			}
		}

		private static TcpListener Listen(int nPort, out int nBound)
		{
			Random Rnd = new Random();
			for (int nTry = 0; ; nTry++)
			{
				nBound = nPort != 0 ? nPort : Rnd.Next(2000, 9999);
				TcpListener Listener = new TcpListener(IPAddress.Loopback, nBound);
				try
				{
					Listener.Start();
					return Listener;
				}
				catch (SocketException) when (nPort == 0 && nTry < 50) { }
			}
		}

		private static void AcceptLoop(TcpListener Listener, Action<TcpClient> Serve)
		{
			try
			{
				while (true)
				{
					TcpClient Client = Listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ =>
					{
						try { using (Client) Serve(Client); }
						catch (Exception ex) when (ex is IOException || ex is AuthenticationException || ex is SocketException || ex is ObjectDisposedException) { }
					});
				}
			}
			catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
		}

		private sealed class Line
		{
			public StreamReader In;
			public StreamWriter Out;
			public Line(Stream S)
			{
				In = new StreamReader(S, new UTF8Encoding(false));
				Out = new StreamWriter(S, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
			}
		}

		private void ServeSmtp(TcpClient Client)
		{
			// An idle client is dropped after 60 seconds, sooner than the 5 minutes RFC 5321
			// suggests for a server waiting on a command.
			Client.ReceiveTimeout = 60000;
			Stream S = Client.GetStream();
			Line L = new Line(S);
			bool bSecure = false;
			string sAuthUser = null;
			StoredMail Mail = null;
			L.Out.WriteLine("220 localhost ESMTP FenmeNex mail stand-in");
			string sLine;
			while ((sLine = L.In.ReadLine()) != null)
			{
				string sVerb = sLine.Split(' ')[0].ToUpperInvariant();
				string sArg = sLine.Length > sVerb.Length ? sLine.Substring(sVerb.Length + 1) : "";
				if (sVerb == "EHLO" || sVerb == "HELO")
				{
					Mail = null;
					if (sVerb == "HELO") { L.Out.WriteLine("250 localhost"); continue; }
					L.Out.WriteLine("250-localhost");
					if (!bSecure) L.Out.WriteLine("250-STARTTLS");
					else if (sUser != null) L.Out.WriteLine("250-AUTH PLAIN LOGIN");
					L.Out.WriteLine("250 8BITMIME");
				}
				else if (sVerb == "STARTTLS" && !bSecure)
				{
					L.Out.WriteLine("220 Ready to start TLS");
					SslStream Ssl = new SslStream(S, false);
					Ssl.AuthenticateAsServer(Certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
					S = Ssl;
					L = new Line(S);
					bSecure = true;
					Mail = null;
				}
				else if (sVerb == "QUIT") { L.Out.WriteLine("221 Bye"); return; }
				else if (sVerb == "NOOP") L.Out.WriteLine("250 OK");
				else if (sVerb == "RSET") { Mail = null; L.Out.WriteLine("250 OK"); }
				else if (!bSecure) L.Out.WriteLine("530 5.7.0 Must issue a STARTTLS command first");
				else if (sVerb == "AUTH") sAuthUser = Authenticate(L, sArg) ?? sAuthUser;
				else if (sUser != null && sAuthUser == null && LastPop3Login.AddMinutes(10) < DateTime.Now)
					L.Out.WriteLine("530 5.7.0 Authentication required");
				else if (sVerb == "MAIL" && sArg.StartsWith("FROM:", StringComparison.OrdinalIgnoreCase))
				{
					Mail = new StoredMail { From = Address(sArg.Substring(5)), AuthUser = sAuthUser ?? (sUser == null ? null : "POP3 " + sUser) };
					L.Out.WriteLine("250 OK");
				}
				else if (sVerb == "RCPT" && sArg.StartsWith("TO:", StringComparison.OrdinalIgnoreCase))
				{
					if (Mail == null) { L.Out.WriteLine("503 MAIL first"); continue; }
					Mail.To.Add(Address(sArg.Substring(3)));
					L.Out.WriteLine("250 OK");
				}
				else if (sVerb == "DATA")
				{
					if (Mail == null || Mail.To.Count == 0) { L.Out.WriteLine("503 RCPT first"); continue; }
					L.Out.WriteLine("354 End data with <CR><LF>.<CR><LF>");
					StringBuilder Data = new StringBuilder();
					while ((sLine = L.In.ReadLine()) != null && sLine != ".")
						Data.Append(sLine.StartsWith(".") ? sLine.Substring(1) : sLine).Append("\r\n");
					if (sLine == null) return;
					Mail.Data = Data.ToString();
					Store(Mail);
					Mail = null;
					L.Out.WriteLine("250 OK queued");
				}
				else L.Out.WriteLine("502 Command not implemented");
			}
		}

		// AUTH PLAIN [initial response] or AUTH LOGIN; returns the user when the login matches.
		private string Authenticate(Line L, string sArg)
		{
			string[] Parts = sArg.Split(' ');
			string sName, sPass;
			if (Parts[0].Equals("PLAIN", StringComparison.OrdinalIgnoreCase))
			{
				string sResponse = Parts.Length > 1 ? Parts[1] : Challenge(L, "");
				string[] Fields = Decode(sResponse).Split('\0');
				if (Fields.Length != 3) { L.Out.WriteLine("501 Malformed"); return null; }
				sName = Fields[1];
				sPass = Fields[2];
			}
			else if (Parts[0].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
			{
				sName = Decode(Parts.Length > 1 ? Parts[1] : Challenge(L, "Username:"));
				sPass = Decode(Challenge(L, "Password:"));
			}
			else { L.Out.WriteLine("504 Unrecognized authentication type"); return null; }
			if (sName == sUser && sPass == sPassword)
			{
				L.Out.WriteLine("235 2.7.0 Authentication successful");
				return sName;
			}
			L.Out.WriteLine("535 5.7.8 Authentication credentials invalid");
			return null;
		}

		private static string Challenge(Line L, string sPrompt)
		{
			L.Out.WriteLine("334 " + Convert.ToBase64String(Encoding.UTF8.GetBytes(sPrompt)));
			return L.In.ReadLine() ?? "";
		}

		private static string Decode(string sBase64)
		{
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(sBase64.Trim())); }
			catch (FormatException) { return ""; }
		}

		private static string Address(string sPath)
		{
			string s = sPath.Trim();
			int nEnd = s.IndexOf('>');
			if (s.StartsWith("<") && nEnd > 0) return s.Substring(1, nEnd - 1);
			return s.Split(' ')[0];
		}

		private void Store(StoredMail Mail)
		{
			lock (Mailbox)
			{
				Mailbox.Add(Mail);
				if (sStoreDir != null)
				{
					Mail.sPath = Path.Combine(sStoreDir, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Mailbox.Count + ".eml");
					File.WriteAllText(Mail.sPath, Mail.Data);
				}
			}
		}

		private void ServePop3(TcpClient Client)
		{
			// The 60-second read timeout is shorter than the 10 minutes RFC 1939 sets as the least
			// for a POP3 inactivity timer; when it runs out the read fails and the session ends
			// without applying any DELE.
			Client.ReceiveTimeout = 60000;
			Line L = new Line(Client.GetStream());
			string sName = null;
			bool bIn = false;
			List<StoredMail> Seen = null;
			HashSet<int> Deleted = new HashSet<int>();
			L.Out.WriteLine("+OK FenmeNex POP3 stand-in ready");
			string sLine;
			while ((sLine = L.In.ReadLine()) != null)
			{
				string[] Parts = sLine.Split(new[] { ' ' }, 2);
				string sVerb = Parts[0].ToUpperInvariant();
				string sArg = Parts.Length > 1 ? Parts[1] : "";
				if (sVerb == "QUIT")
				{
					if (bIn)
						lock (Mailbox)
							foreach (int n in Deleted)
							{
								Mailbox.Remove(Seen[n - 1]);
								if (Seen[n - 1].sPath != null) File.Delete(Seen[n - 1].sPath);
							}
					L.Out.WriteLine("+OK Bye");
					return;
				}
				if (!bIn)
				{
					if (sVerb == "USER") { sName = sArg; L.Out.WriteLine("+OK"); }
					else if (sVerb == "PASS" && sName != null && (sUser == null || (sName == sUser && sArg == sPassword)))
					{
						bIn = true;
						LastPop3Login = DateTime.Now;
						// Instead of taking the exclusive maildrop lock that RFC 1939 gives the
						// server at login, each session copies the mailbox list, so mail stored
						// later is not listed until the next login and two sessions may hold and
						// delete the same messages.
						lock (Mailbox) Seen = new List<StoredMail>(Mailbox);
						L.Out.WriteLine("+OK Logged in");
					}
					else L.Out.WriteLine("-ERR Authentication failed");
					continue;
				}
				int nMsg = int.TryParse(sArg.Trim(), out int nParsed) ? nParsed : 0;
				bool bValid = nMsg >= 1 && nMsg <= Seen.Count && !Deleted.Contains(nMsg);
				if (sVerb == "NOOP") L.Out.WriteLine("+OK");
				else if (sVerb == "STAT" || (sVerb == "LIST" && sArg == ""))
				{
					int nCount = 0, nSize = 0;
					StringBuilder List = new StringBuilder();
					for (int i = 1; i <= Seen.Count; i++)
					{
						if (Deleted.Contains(i)) continue;
						nCount++;
						nSize += Size(Seen[i - 1]);
						List.Append(i).Append(' ').Append(Size(Seen[i - 1])).Append("\r\n");
					}
					if (sVerb == "STAT") L.Out.WriteLine("+OK " + nCount + " " + nSize);
					else L.Out.Write("+OK " + nCount + " messages\r\n" + List + ".\r\n");
				}
				else if (!bValid && (sVerb == "LIST" || sVerb == "RETR" || sVerb == "DELE")) L.Out.WriteLine("-ERR No such message");
				else if (sVerb == "LIST") L.Out.WriteLine("+OK " + nMsg + " " + Size(Seen[nMsg - 1]));
				else if (sVerb == "RETR")
				{
					StringBuilder Text = new StringBuilder("+OK " + Size(Seen[nMsg - 1]) + " octets\r\n");
					foreach (string s in Seen[nMsg - 1].Data.Split(new[] { "\r\n" }, StringSplitOptions.None))
						Text.Append(s.StartsWith(".") ? "." + s : s).Append("\r\n");
					Text.Length -= 2;
					L.Out.Write(Text + ".\r\n");
				}
				else if (sVerb == "DELE") { Deleted.Add(nMsg); L.Out.WriteLine("+OK Deleted"); }
				else if (sVerb == "RSET") { Deleted.Clear(); L.Out.WriteLine("+OK"); }
				else L.Out.WriteLine("-ERR Unknown command");
			}
		}

		private static int Size(StoredMail Mail)
		{
			return Encoding.UTF8.GetByteCount(Mail.Data);
		}

		public void Dispose()
		{
			SmtpListener.Stop();
			Pop3Listener.Stop();
		}
	}
}
