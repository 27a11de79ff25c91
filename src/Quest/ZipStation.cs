/*
 * A zipline station owning its posts. It counts as working only when its Fixable is not broken and
 * it has been activated. Activation comes from the use panel, shown once the station is repaired
 * but not yet activated, and is saved as "0" or "1". The first activation anywhere also remotely
 * activates the station at the far end of Posts[0]. Activated and deactivated object lists are
 * toggled to match. A map point lists reachable destinations, and UpdateOrientation rotates the
 * station by its quadrant around the grid centre.
 */
using UnityEngine;
using System.Collections.Generic;
using NaughtyAttributes;
using Cinemachine;

namespace Melnelin
{
	public class ZipStation : MonoBehaviour, ISavable
	{
		private readonly string AnyZipActivatedToken = "anyZipActivated";

		public bool DefaultBroken = true;

		public List<ZipPost> Posts;

		[SerializeField]
		private List<GameObject> ActivatedContents;

		[SerializeField]
		private List<GameObject> DeactivatedContents;

		[SerializeField]
		private UsePoint _activationPanel;
		[SerializeField]
		private Fixable _fixable;

		[SerializeField]
		private Rotate _rotateGear = null;

		bool _activated = false;

		int _x;
		int _y;
		int _index;
		public int Index { get => _index; }


		GameObject ISavable.gameObject => this.gameObject;

        Transform ISavable.transform => this.transform;

        private void Start()
		{
			// Stations not marked broken by default start repaired.
			if (!this.DefaultBroken)
			{
				_fixable.SetInstaFixed();
			}

			_activationPanel.OnItemUsed = OnActivated;
			_fixable.OnAfterOnline = OnAfterOnline;

			// The deactivated look is applied first; TryLoad may then restore the activated state.
			UpdateActivated();

			var point = MapPoint.Create(this, T.Fn("fn_map_zip_label"), T.Fn("fn_map_zip_description"));
			point.GetExtraParagraphsCallback = this.GetExtraParagraphs;

			Game.State.TryLoad(this);
		}

		private void Update()
		{
			_rotateGear.enabled = IsWorking();

			// The panel is shown only when the station is not broken and not yet activated, and
			// disappears once used.
			bool showUsePoint = _fixable.State != Fixable.FixableState.Broken && !_activated;
			_activationPanel.gameObject.SetActive(showUsePoint);
		}

		public bool IsWorking()
		{
			return _fixable.State != Fixable.FixableState.Broken && _activated;
		}

		public void InstaBreak()
        {
			this._fixable.SetInstaBroken();
		}

		void OnActivated(string item)
		{
			this._activated = true;
			UpdateActivated();

			Game.State.Save(this);
			Game.Audio.PlaySound("vehicles/thud");

			// Uses Posts[0] and its partner's Location, so the list must have a linked first post.
			Game.Trigger("zip_station_activated", null, false, null, new List<List<string>>()
			{
				new List<string>() { "_LOCATION_", this.Posts[0].Other.Location.DisplayName },
			});

			// The token is game-wide, so only the very first activation of any station brings its
			// partner online for free.
			if (!Game.State.HasToken(AnyZipActivatedToken))
            {
				Game.State.SetToken(AnyZipActivatedToken);
				if (!this.Posts[0].Other.Station.IsWorking())
                {
					this.Posts[0].Other.Station.RemoteActivate();
                }
			}
		}

		public void RemoteActivate()
        {
			// The repair is also saved here, because the remote station may never have been
			// repaired by the player.
			_fixable.SetInstaFixed();
			_fixable.SaveState();
			_activated = true;
			UpdateActivated();
			Game.State.Save(this);
		}

		void OnAfterOnline()
        {
			Game.Trigger("zip_station_fixed");
        }

        /// <summary>
        /// Quadrant relative to the grid centre. x&gt;0, y&lt;0 gives 90° and index 1. x&gt;0,
        /// y&gt;0 gives 180° and index 0. x≤0, y&gt;0 gives 270° and index 3. Any other case gives
        /// index 2, and the rotation is left as authored. Example: offset (5, -3) gives 90° and
        /// index 1.
        /// </summary>
        public void UpdateOrientation()
        {
			float angle = 0;
			Vector3 pos = this.transform.position - Game.CurrentRoom.Grid.Center.position;

			_x = pos.x > 0? 1 : -1 ;
			_y = pos.y > 0? 1 : -1 ;

			if(_x == 1 && _y == -1)
            {
				angle = 90;
				this._index = 1;
            }
			else if (_x == 1 && _y == 1)
			{
				angle = 180;
				this._index = 0;
			}
			else if (_x == -1 && _y == 1)
			{
				angle = 270;
				this._index = 3;
			}
			else
            {
				this._index = 2;
            }

			if(angle > 0)
            {
				this.transform.localEulerAngles = new Vector3(0, 0, angle);
			}
        }

		public string GetSaveData(Transform parent)
        {
			if (!this._activated) return "0";
			return "1";
        }

		/// <summary>
		/// Data other than "1" leaves the current state untouched, including any instant repair
		/// from Start.
		/// </summary>
		public void LoadData(string data, Transform parent)
        {
			if(data=="1")
            {
				_activated = true;
				UpdateActivated();
			}
        }

		/// <summary>
		/// Either list may be null, and a null list is skipped.
		/// </summary>
		void UpdateActivated()
        {
			if(this.ActivatedContents != null)
            {
				foreach(var active in this.ActivatedContents)
                {
					active.SetActive(_activated);
                }
            }
			if (this.DeactivatedContents != null)
			{
				foreach (var inactive in this.DeactivatedContents)
				{
					inactive.SetActive(!_activated);
				}
			}
		}

		List<string> GetExtraParagraphs()
        {
			List<string> list = new List<string>();

			if (!this._activated)
            {
				list.Add(T.Fn("fn_zip_station_notactivated"));
            }
            else
            {
				// A destination is listed only when both ends work, formatted as four spaces
				// followed by the name wrapped in asterisks.
				var targets = this.Posts.FindAll(x => x.IsWorking() && x.Other.IsWorking()).ConvertAll(x => "    *" + x.Other.Location.DisplayName + "*");
				if (targets.Count == 0)
				{
					list.Add(T.Fn("fn_zip_nostation"));
				}
				else
				{
					list.Add(T.Fn("fn_zip_station_list") + "\n" + string.Join("\n", targets));
				}
			}

			return list;
        }
	}
}
