using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace cysafen
{
    // A small POP3 client (RFC 1939): EmailAccountsSet logs in with it before sending when an
    // account asks for POP3 authentication. The server is "host" (port 110) or "host:port".
    public class Pop3
    {
        private readonly string sUser;
        private readonly string sPassword;
        private readonly string sServer;
        private TcpClient Client;
        private StreamReader Reader;
        private StreamWriter Writer;

        public Pop3(string sUser, string sPassword, string sServer)
        {
            this.sUser = sUser;
            this.sPassword = sPassword;
            this.sServer = sServer;
        }

        // Opens the connection and logs in (USER/PASS); throws when the server refuses.
        public void Connect()
        {
            string sHost = sServer;
            int nPort = 110;
            int nColon = sServer.LastIndexOf(':');
            if (nColon > 0 && int.TryParse(sServer.Substring(nColon + 1), out int nParsed))
            {
                sHost = sServer.Substring(0, nColon);
                nPort = nParsed;
            }
            Client = new TcpClient();
            Client.ReceiveTimeout = 30000;
            Client.SendTimeout = 30000;
            Client.Connect(sHost, nPort);
            NetworkStream Stream = Client.GetStream();
            Reader = new StreamReader(Stream, Encoding.ASCII);
            Writer = new StreamWriter(Stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            ReadOk();
            Command("USER " + sUser);
            Command("PASS " + sPassword);
        }

        // Ends the session (QUIT) and closes the connection.
        public void Close()
        {
            try
            {
                if (Writer != null)
                    Command("QUIT");
            }
            finally
            {
                if (Client != null)
                    Client.Close();
                Client = null;
                Reader = null;
                Writer = null;
            }
        }

        private string Command(string sLine)
        {
            Writer.WriteLine(sLine);
            return ReadOk();
        }

        private string ReadOk()
        {
            string sReply = Reader.ReadLine();
            if (sReply == null || !sReply.StartsWith("+OK", StringComparison.OrdinalIgnoreCase))
                throw new IOException("POP3 server " + sServer + " refused: " + (sReply ?? "connection closed"));
            return sReply;
        }
    }
}
