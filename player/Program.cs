// The start: Unity's player for this game on the stand-in engine. Reads one command a line from standard input.
using System;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Host.Configure();
			Host.Start();
			string line;
			while (!Engine.Quit && (line = Console.ReadLine()) != null)
			{
				string output = Host.Execute(line);
				if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
			}
			Host.Stop();
			return 0;
		}
	}
}
