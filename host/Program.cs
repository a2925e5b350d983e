using System;
using UnityEngine.Hosting;

namespace Host
{
	/// <summary>
	/// The start: does Unity's part for the game's scripts. Reads one command a line from standard
	/// input and answers on standard output (see README).
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			Session session = new Session();
			session.Start();
			string line;
			while (!session.Quit && (line = Console.ReadLine()) != null)
			{
				Console.Write(session.Execute(line));
				Console.Out.Flush();
			}
			session.Stop();
			return 0;
		}
	}
}
