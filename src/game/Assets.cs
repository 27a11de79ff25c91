using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	/// <summary>The prefabs, data assets and tuning values that scripts reach through Game.Assets.</summary>
	[CreateAssetMenu(fileName = "Assets", menuName = "Data/Assets", order = 1)]
	public class Assets : ScriptableObject
	{
		public GameObject RadioOutAnimation;
		public RegionDataSO RegionData;
		public TapeSceneSO TapeSceneData;
		public DroneDataSO DroneData;
		public CassetteDataSO CassetteData;
		public List<GameObject> PersistentPrefabs;
		/// <summary>
		/// Game.Awake copies this and TapeLoadingAnimationPrefab into static Game fields. Later
		/// changes here do not reach those fields.
		/// </summary>
		public GameObject LoadingAnimationPrefab;
		public GameObject TapeLoadingAnimationPrefab;
		public GameObject DreamObjectPrefab;
		public GameObject ItemBase;
		public List<GameObject> ItemEffects;

		/// <summary>The colour of each item tier, by tier.</summary>
		public List<Color> TierTagColors;

		public GameObject CastEffect;
		public GameObject m_Camp;
		public AnimationCurve PullProfileEase;
		public AnimationCurve PullProfileTurnip;
	}
}
