// The mail server stand-in (LocalMailServer) as a program:
//   mono bin/MailServer.exe [smtpPort [pop3Port]]     (default 2525 and 2110)
// The login it asks for is MAIL_STUB_USER / MAIL_STUB_PASSWORD (default fenmenex / fenmenex); each
// message is also written as a .eml file to the "mailbox" folder beside the certificate.
using System;
using System.IO;
using System.Threading;

namespace MailServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int nSmtp = args.Length > 0 ? int.Parse(args[0]) : 2525;
			int nPop3 = args.Length > 1 ? int.Parse(args[1]) : 2110;
			string sUser = Environment.GetEnvironmentVariable("MAIL_STUB_USER") ?? "fenmenex";
			string sPassword = Environment.GetEnvironmentVariable("MAIL_STUB_PASSWORD") ?? "fenmenex";
			var Certificate = LocalMailServer.LoadCertificate(out string sPfx);
			string sStore = Path.Combine(Path.GetDirectoryName(sPfx), "mailbox");
			using (new LocalMailServer(Certificate, sUser, sPassword, nSmtp, nPop3, sStore))
			{
				Console.WriteLine("SMTP (STARTTLS) on localhost:" + nSmtp + ", POP3 on localhost:" + nPop3 + ", user " + sUser + ", mail kept in " + sStore);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
