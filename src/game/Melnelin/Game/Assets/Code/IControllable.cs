using UnityEngine;

namespace Melnelin
{
	/// <summary>What the player can control: the walking player, a vehicle or a docking ship.</summary>
	public interface IControllable
	{
		GameObject gameObject { get; }
		string AnimationName { get; set; }
		bool Minimap { get; }
		void Dismount();
	}
}
