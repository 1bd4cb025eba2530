// Stand-in for the game's server: starts it on 127.0.0.1, port from GAME_SERVER_PORT or the first argument (8080).
using System;
using System.Threading;

namespace Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			using (GameServer s = GameServer.Start(string.IsNullOrEmpty(port) ? 8080 : int.Parse(port)))
			{
				Console.WriteLine("Game server on " + s.Url);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
