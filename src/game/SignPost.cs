/*
 * Registers a map point at Start. On interaction, shows this post's direction lines, built with a
 * count of 3 and joined by newlines, in the message box.
 */
using UnityEngine;

namespace Melnelin
{
	public class SignPost : Interactive
	{
		private void Start()
		{
			MapPoint.Create(this, T.Fn("fn_map_signpost_label"), T.Fn("fn_map_signpost_description"));
		}

		public override void Interact()
		{
			Game.UI.Message.Show(string.Join("\n", Directions.GetDirectionSignLines(base.transform.position.ToString(), base.transform, 3)), null, null, null, false, null, true);
		}
	}
}
