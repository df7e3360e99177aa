// Stand-in for an LLM chat-completions server: the console entry point.
// Usage: mono bin/LlmServer.exe [port]   (or LLM_STUB_PORT=port; default 11434, Ollama's port)
using System;
using System.Threading;

namespace LlmServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int nPort = ChatServer.DefaultPort;
			string sPort = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("LLM_STUB_PORT");
			if (!string.IsNullOrEmpty(sPort) && !int.TryParse(sPort, out nPort))
			{
				Console.Error.WriteLine("usage: LlmServer.exe [port]");
				return 2;
			}
			using (ChatServer Server = ChatServer.Start(nPort))
			{
				Console.WriteLine("LLM stand-in listening on " + Server.BaseUrl);
				new ManualResetEvent(false).WaitOne();
			}
			return 0;
		}
	}
}
