// The game server's plain stand-in for local play and tests: the console program.
// Usage: dotnet run --project stubs/GameServer -- PORT (default 8080); it runs until killed.
using System;
using System.Threading;

namespace GameServerStandIn {
	static class Program {
		static void Main(string[] args) {
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			new GameServer().Start(port);
			Console.WriteLine("Game server stand-in listening on http://+:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
