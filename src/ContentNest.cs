using System;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Loads external prefabs and instantiates it to contain
    /// a bunch of different and independent objects.
    /// Useful for rooms that need to unload their content when not in the current view.
    /// That way when the ContentNest here is unloaded, the holding object (usually a room) is
    /// still active, and still accessible to the game.
    /// </summary>
    [RequireComponent(typeof(OffscreenSwitcher))]
    public class ContentNest : MonoBehaviour
    {
        /// <summary>
        /// Content paths are relative to a Resources folder, so the final address is this prefix
        /// plus ContentAddress.
        /// </summary>
        public static string ContentNestResourcePath = "ContentNest/";
        private bool _loaded;
        public bool Loaded { get { return _loaded; } }
        public GameObject Prefab { get; set; }

        public string ContentAddress;

        private GameObject _instance;
        public GameObject Instance { get { return _instance; } }

        private OffscreenSwitcher _offscreenSwitcher;

        void Start()
        {
            _offscreenSwitcher = GetComponent<OffscreenSwitcher>();
            if (!string.IsNullOrEmpty(ContentAddress))
            {
                // Only nests with an address get the callback, so a nest without one never loads
                // or unloads when its visibility changes.
                _offscreenSwitcher.SetActiveCallback = OnSetActive;
            }
        }

        void OnSetActive(bool active)
        {
            // Skips calls that match the current state, so an already loaded nest is not
            // instantiated a second time.
            if (active == Loaded)
            {
                return;
            }

            if (active)
            {
                Load();
            }
            else
            {
                Unload();
            }
        }

        private bool IsPlaying()
        {
            return Application.isPlaying;
        }

        public void LoadPrefab()
        {
            var address = ContentNestResourcePath + ContentAddress;
            // Resources.Load takes paths without the extension, so "Cave.prefab" becomes
            // "ContentNest/Cave".
            address = address.Replace(".prefab", "");
            Prefab = Resources.Load<GameObject>(address);
            if (Prefab == null)
            {
                Debug.LogWarning("Failed loading: " + address);
                return;
            }
        }

        public void Load()
        {
            // Marked loaded before the load is tried, so a failed load is not retried on
            // visibility changes until Unload runs.
            _loaded = true;
            LoadPrefab();
            if (Prefab == null)
            {
                return;
            }
            // Outside play mode the prefab is loaded but no instance is created.
            if (IsPlaying())
            {
                _instance = Instantiate(Prefab, transform.position, Quaternion.identity, transform);
                SetHidden(false);
            }
            // The prefab reference is dropped once instantiated, so each Load fetches it again
            // from Resources.
            Prefab = null;
        }

        public void SetHidden(bool hidden)
        {
            if (hidden)
            {
                _instance.hideFlags = HideFlags.DontSave;
            }
            else
            {
                _instance.hideFlags = HideFlags.None;
            }
        }

        public void Unload()
        {
            _loaded = false;
            if (_instance!=null)
            {
                // Destroy only takes effect at the end of the frame, so the instance is
                // deactivated first to hide it at once.
                _instance.SetActive(false);
                Destroy(_instance);
                _instance = null;
            }
        }
    }
}
