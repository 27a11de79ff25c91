using UnityEngine;

namespace Melnelin
{
	/// <summary>The loading indicator kept across scene loads, made from Game.LoadingAnimationPrefab when first shown; with autosave its saving icon shows too.</summary>
	public class LoadingAnimation : MonoBehaviour
	{
		public GameObject SavingIcon;

		private static LoadingAnimation _instance;

		public static void SetVisible(bool visible, bool autosave)
		{
			if (_instance == null)
			{
				if (!visible || Game.LoadingAnimationPrefab == null)
					return;
				GameObject obj = Instantiate(Game.LoadingAnimationPrefab);
				DontDestroyOnLoad(obj);
				_instance = obj.GetComponent<LoadingAnimation>() ?? obj.AddComponent<LoadingAnimation>();
			}
			_instance.gameObject.SetActive(visible);
			if (_instance.SavingIcon != null)
				_instance.SavingIcon.SetActive(visible && autosave);
		}
	}
}
