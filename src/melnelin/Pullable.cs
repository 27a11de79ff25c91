/*
 * Marks an object that a Pulling vehicle can drag a set distance in one of four directions, and
 * keeps count of how many times it has been pulled. Pulling reads Direction, PullDistance,
 * Progress, root and PulledActive to run the animation, then calls AfterPulled. AfterPulled stores
 * the new root position, runs the OnAfterPulled hook, raises the count, saves it under SaveID and
 * swaps the before and after content. Start loads the saved count first, so the content already
 * reflects a pull done in an earlier session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melnelin;

namespace Melnelin
{
    public class Pullable : MonoBehaviour, ISavable
    {
        public enum ProgressProfile { Ease, Turnip }

        // pulling parameters
        public Transform root;
        public Pulling.Direction Direction;
        [SerializeField] public List<GameObject> PulledActive;

        // progression parameters
        public ProgressProfile Progress;
        /// <summary>
        /// Pulling moves both bodies at 6 units per second, so the default 4 gives a pull of about
        /// 0.67 seconds.
        /// </summary>
        public float PullDistance = 4f; // in tiles
        [SerializeField] bool PullOnceOnly = false;
        
        // within-level content 
        [SerializeField] GameObject BeforePulledContent;
        [SerializeField] GameObject AfterPulledContent;
        [SerializeField] string AfterPulledToken;

        // scene save
        [SerializeField] string SaveID;
        /// <summary>
        /// Pull count; it only ever grows, and CanBePulled and UpdateContent only care whether it
        /// is zero.
        /// </summary>
        private int _pulled = 0;

        // hooks
        public Action OnAfterPulled { get; set; }
        public Action OnPullStarted { get; set; }
        public Action OnPullCancelled { get; set; }

        public bool Disabled { get; set; }
        
        GameObject ISavable.gameObject { get { return gameObject; } }
        Transform ISavable.transform { get { return transform; } }

        private void Start()
        {
            Game.State.TryLoad(this, SaveID);
            UpdateContent();
        }

        public void AfterPulled()
        {
            Persistent.OnTransformUpdated(root); // ensure we store a new place on disk for the persistent object

            // The hook runs before the count is raised, so it still sees the pre-pull value.
            if (OnAfterPulled != null) { OnAfterPulled(); }
            _pulled += 1;

            if (!string.IsNullOrEmpty(AfterPulledToken)) { Game.State.SetToken(AfterPulledToken); }

            Save();
            UpdateContent();
        }

        public bool CanBePulled()
        {
            if ((PullOnceOnly && _pulled > 0) || Disabled) { return false; }

            return true;
        }

        public void LoadData(string dataString, Transform parent)
        {
            // int.Parse throws on text that is not an integer; the expected text is what
            // GetSaveData writes.
            _pulled = int.Parse(dataString);
            Debug.Log(string.Format("{0} pos {1} LOADED {2}", name, transform.position, _pulled));
        }

        public void Save()
        {
            Game.State.Save(this, SaveID);
            Debug.Log(name + " SAVED PULL");
        }

        // ==============================================

        private void UpdateContent()
        {
            // With zero pulls only BeforePulledContent is active, and from one pull on only
            // AfterPulledContent; either may be left unset.
            if (BeforePulledContent != null)
            {
                BeforePulledContent.SetActive(_pulled == 0);
            }

            if (AfterPulledContent != null)
            {
                AfterPulledContent.SetActive(_pulled > 0);
            }
        }

        public string GetSaveData(Transform parent) => _pulled.ToString();

        public Vector2 GetPullDirection()
        {
            switch (Direction)
            {
                case Pulling.Direction.East: return Vector2.right;
                case Pulling.Direction.South: return Vector2.down;
                case Pulling.Direction.West: return Vector2.left;
                case Pulling.Direction.North: return Vector2.up;
                // Only reached for a value outside the four named directions; the zero vector then
                // leaves every offset at the origin.
                default: return Vector2.zero;
            }
        }

        // editor only scene render logic

        private void OnDrawGizmos()
        {
            float unlockRadius = 5.41f;
            float moveDistanceMax = 8f;

            Vector2 pullDirection = GetPullDirection();
            Vector3 pos0 = transform.position;
            // pos1 matches where Pulling parks the vehicle, 8 units along the pull direction. Each
            // ghost ring steps further by PullDistance, and its alpha drops from 1 to 0.7 to 0.4.
            Vector3 pos1 = transform.position + (Vector3)pullDirection * moveDistanceMax;

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(pos0, 0.6f);
            Gizmos.DrawWireSphere(pos1, unlockRadius);

            int ghosts = 3;
            Color ghostColor = new Color(1f, 0.5f, 0f, 1f);
            for (int i = 0; i < ghosts; i++)
            {
                Gizmos.color = ghostColor;
                Gizmos.DrawWireSphere(pos1 + ((Vector3)pullDirection * ((i+1) * PullDistance)), unlockRadius);
                ghostColor.a -= 0.3f;
            }
        }
    }
}
