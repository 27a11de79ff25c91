// Stand-in for the Steamworks.NET sample's SteamManager (global namespace): Steam is not initialised
// unless a test says so; OverlayActive is the game's own addition to the sample.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	/// <summary>Setter stand-in only: whether Steam started (false by default).</summary>
	public static bool Initialized { get; set; }

	/// <summary>Setter stand-in only: whether the Steam overlay is shown.</summary>
	public static bool OverlayActive { get; set; }
}
