using UnityEngine;

namespace Melnelin
{
	/// <summary>An object whose state SaveState keeps between visits and in save files.</summary>
	public interface ISavable
	{
		GameObject gameObject { get; }
		Transform transform { get; }
		string GetSaveData(Transform parent);
		void LoadData(string data, Transform parent);
	}
}
