// Stand-in for Steamworks.NET (the Steam store and sign-in): no Steam client; the signed-in user's id is
// set by a test, and stats and achievements are kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }

		public override string ToString() => m_SteamID.ToString();
	}

	public static class SteamUser
	{
		/// <summary>Stand-in only: the signed-in user's id (0, invalid, until a test sets it).</summary>
		public static CSteamID SignedInUser { get; set; }

		public static CSteamID GetSteamID() => SignedInUser;
	}

	public static class SteamUserStats
	{
		/// <summary>Stand-in only: the achievements set.</summary>
		public static HashSet<string> Achievements { get; } = new HashSet<string>();

		/// <summary>Stand-in only: the integer stats set.</summary>
		public static Dictionary<string, int> Stats { get; } = new Dictionary<string, int>();

		/// <summary>Stand-in only: how many times StoreStats was called.</summary>
		public static int StoreCount { get; set; }

		public static bool SetAchievement(string name)
		{
			Achievements.Add(name);
			return true;
		}

		/// <summary>A stat never set reads 0.</summary>
		public static bool GetStat(string name, out int data)
		{
			Stats.TryGetValue(name, out data);
			return true;
		}

		public static bool SetStat(string name, int data)
		{
			Stats[name] = data;
			return true;
		}

		public static bool StoreStats()
		{
			StoreCount++;
			return true;
		}

		public static bool ResetAllStats(bool achievementsToo)
		{
			Stats.Clear();
			if (achievementsToo)
				Achievements.Clear();
			return true;
		}
	}
}
