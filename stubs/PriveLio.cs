// Stand-in for PriveLio, the game's server platform SDK. It is not the real SDK and its server is
// not rebuilt: only the members this code calls. ControlCenter keeps this player's inbox here.
using System.Collections.Generic;
using UnityEngine;

namespace PriveLio
{
	public static class Profile
	{
		// False unless a test sets it.
		public static bool IsEnableCheat;
	}

	public static class ControlCenter
	{
		public class Msg
		{
			public string extraData1;
			public string extraData2;
		}

		private static List<Msg> inbox = new List<Msg>();

		// What the server does when it sends this player a message.
		public static void Receive(Msg msg)
		{
			inbox.Add(msg);
		}

		public static List<Msg> GetUnusedMessages()
		{
			return new List<Msg>(inbox);
		}

		public static void UseMessage(Msg msg)
		{
			inbox.Remove(msg);
		}
	}

	namespace Diagnostics
	{
		public static class Debugger
		{
			public static void Assert(bool condition)
			{
				Assert(condition, string.Empty);
			}

			public static void Assert(bool condition, string message)
			{
				if(!condition)
					Debug.LogError("Assertion failed " + message);
			}
		}
	}
}
