// Stand-in for the game's server: one company profile as the server keeps it in memory.
using System.Collections.Generic;

namespace Server
{
	public class Account
	{
		public int Id, Funds = 100, Jobs, StatSerial;
		public string UniqueId, Name, Password, SaveKey, Token, Save, SaveSerial;
		public bool Rated;
		public readonly List<string> Stats = new List<string>();
	}
}
