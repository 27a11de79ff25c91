/*
 * Runs a job board. It gathers Fixable objects under the current room's landmark encounter points,
 * keeping only those that are not online, offer rewards and are not already taken as jobs, and
 * sorts them by distance from the board. Interacting fires a no-jobs trigger when none remain;
 * otherwise it shows a paged list. Picking an entry shows its reward text and an accept option,
 * which records the job and points at the fixable. The map point also asks the board for a
 * paragraph giving the current job count.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

namespace Melnelin{
	//----------------------------------------------------------------
	public class NoticeBoard : Interactive {

		void Start(){
			// GetExtraParagraphs is hooked to the map point so the map entry can report a job
			// count freshly computed from the room.
			MapPoint.Create ( this, T.Fn("fn_map_jobs_label"), new List<string>() {T.Fn("fn_map_jobs_description"), T.Fn("fn_map_jobs_description2") } ).GetExtraParagraphsCallback = GetExtraParagraphs;
		}
			
		List<Fixable> _fixables = new List<Fixable>();

		public override void Interact(){
			UpdateFixableList ();

			// no fixables to advertise:
			if (_fixables.Count == 0) {
				
				Game.Trigger ("noticeboard_no_jobs");

			} else {
				
				ShowPostList ();
			}
		}
		private void UpdateFixableList(){
			List<Landmark> landmarks = Game.CurrentRoom.Grid.Landmarks;
			_fixables = new List<Fixable> ();
			foreach(Landmark landmark in landmarks){
				if (landmark.EncounterPointContainer != null) {
					_fixables.AddRange (landmark.EncounterPointContainer.GetComponentsInChildren<Fixable>());
				}
			}
			_fixables.RemoveAll( x => x.State == Fixable.FixableState.Online);
			_fixables.RemoveAll( x => x.Rewards.Count == 0);
			_fixables.RemoveAll( x => Game.State.HasJob(x));
			// Nearest first, measured from the board; the list labels show distance from the
			// player instead.
			_fixables.Sort( (a,b) => Vector3.Distance(a.transform.position, this.transform.position).CompareTo(Vector3.Distance(b.transform.position, this.transform.position)));
		}

		private void ShowPostList(){
			ShowPostList(0);
		}
		private void ShowPostList(int page = 0){
			List<UIMessage.Option> options = new List<UIMessage.Option>();
			List<UIMessage.Option> realOptions = new List<UIMessage.Option>();
			foreach(Fixable fixable in _fixables){
				if(!Game.State.HasJob(fixable)){
					// Label example: a fixable under a location named Mill, 42.6 m from the
					// player, shows as *Mill* (43 m).
					realOptions.Add(new UIMessage.Option() { text = string.Format("*{0}* ({1} m)", fixable.GetComponentInParent<Location>().DisplayName, (Mathf.RoundToInt(Vector3.Distance(Game.Player.transform.position,fixable.transform.position)))), action = () => ReadPost(fixable) } );
				}
			}
			bool small = true;
			// Five entries per page, or three at text-size setting 2, which also turns off the
			// small layout.
			int count = 5;
			int setting = Game.Settings.GetSettingInt(Settings.Id.TextSize);
			if (setting == 2){
				count = 3;
				small = false;
			}
			options.AddRange( UIOptPaging.ShowPagedOptions(realOptions, page, ShowPostList, count, small) );
			options.Add(new UIMessage.Option(){ text = T.Fn("fn_jobs_nevermind")});
			string availableBounties = T.Fn("fn_jobs_count").Replace("_COUNT_", realOptions.Count.ToString());
			Game.UI.Message.Show("Job board: " + availableBounties, null, new List<string>{ "noface"}, null, false, options);
		}

		private void ReadPost(Fixable fixable){

			Location location = fixable.GetComponentInParent<Location>();


			string message = "Job board: " + T.Fn("fn_jobs_reward");
			// Each placeholder in the localized template is replaced in turn; a placeholder the
			// template lacks changes nothing.
			message = message.Replace("_FIXABLE_", fixable.name );
			message = message.Replace("_LOCATION_", "*" + location.DisplayName + "*" );
			message = message.Replace("_OWNER_", fixable.Owner.name );

			float distance = Vector3.Distance( Game.Player.transform.position, fixable.transform.position);
			string distanceString = string.Format("{0} m", Mathf.RoundToInt(distance));
			message = message.Replace("_DISTANCE_", distanceString );

			message = message.Replace("_REWARD_", fixable.GetRewardsList() );




			List<UIMessage.Option> options = new List<UIMessage.Option> ();
			// Accept is offered only while the job is not yet held, so a post whose job is already
			// held shows only Back.
			if (!Game.State.HasJob (fixable)) {
				options.Add(new UIMessage.Option(){ text = T.Fn("fn_jobs_accept"), action = () => AcceptJob(fixable)});
			}
			options.Add(new UIMessage.Option(){ text = T.Fn("fn_jobs_back"), action = ShowPostList});
			Game.UI.Message.Show(message, null, new List<string>{ "noface", "loc"+location.ID}, ShowPostList, false, options, false);
		}
		private void AcceptJob(Fixable fixable){
			Game.State.AddJob(fixable);
			Game.UI.Pointer.Point(fixable.transform, 0.1f, 1f);

		}

		private List<string> GetExtraParagraphs(){
			this.UpdateFixableList ();
			List<string> paragraphs = new List<string> ();
			if (_fixables.Count == 0) {
				paragraphs.Add("\n" + T.Fn("fn_jobs_noavailable") + "</>");
			} else {		
				paragraphs.Add("\n*" + T.Fn("fn_jobs_available").Replace("_COUNT_", _fixables.Count.ToString()));
			}
			return paragraphs;
		}
	}
}
