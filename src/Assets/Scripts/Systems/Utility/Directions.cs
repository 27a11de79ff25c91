/*
 * Builds localized direction text pointing from a transform to a location, or to the nearest
 * ItemEffectSource with a given tag. Angles snap to eight 45-degree sectors, and the sector index
 * selects a localized name that is fetched once and then cached. FormatDirectionLine puts the
 * location and the direction, each wrapped in asterisks, into a template. Random choices are
 * seeded from the caller's hash: the line template, the order of sign locations and the 30%
 * "unknown" reply, which for item sources also includes the in-game day.
 */
using UnityEngine;

namespace Melnelin
{
	public class Directions : MonoBehaviour
	{
		private static TextStrings.Entry[] CardinalDirectionEntries;

		private static string[] CardinalDirectionKeys = new string[8] { "north", "northeast", "east", "southeast", "south", "southwest", "west", "northwest" };

		private static string GetCardinalDirection(int directionIndex)
		{
			// The entries are created on first use and reused after that, but each call still
			// reads its text through Get.
			if (CardinalDirectionEntries == null)
			{
				CardinalDirectionEntries = new TextStrings.Entry[8];
				for (int i = 0; i < 8; i++)
				{
					CardinalDirectionEntries[i] = T.FnE("fn_direction_" + CardinalDirectionKeys[i]);
				}
			}
			return CardinalDirectionEntries[directionIndex].Get();
		}

		public static string GetDirectionLine(string hash, Transform transform, Location location)
		{
			GetLocationDirection(hash, transform, location, out var locationName, out var direction);
			Utils.setRandomSeed(hash + "_lineTemplate");
			int rnd = Random.Range(0, 1000);
			return FormatDirectionLine(T.Fn("fn_direction_asked_template", rnd), locationName, direction);
		}

		public static string GetDirectionToItemEffectSource(string hash, string itemEffectTag, string targetName, Transform transform, out Location location, out ItemEffectSource source)
		{
			location = null;
			System.Collections.Generic.List<ItemEffectSource> sources = new System.Collections.Generic.List<ItemEffectSource>(Object.FindObjectsOfType<ItemEffectSource>());
			// Only sources tagged with itemEffectTag are candidates, and the one nearest to
			// transform is kept.
			sources = sources.FindAll((ItemEffectSource x) => x.ItemEffectTag == itemEffectTag);
			source = Utils.GetNearest<ItemEffectSource>(transform.position, sources);
			Utils.setRandomSeed(hash + "_" + itemEffectTag + " " + Game.Time.Day);
			// On this path location stays null while source has already been set.
			if (Random.value < 0.3f)
			{
				return T.Fn("fn_direction_unknown").Replace("_TARGET_", targetName);
			}
			location = source.GetComponentInParent<Location>();
			Location currentLocation = transform.GetComponentInParent<Location>();
			string direction = GetCardinalDirection(transform, source.transform);
			return T.Fn((location == currentLocation) ? "fn_bot_directionslocal" : "fn_bot_directionsremote").Replace("_DIRECTION_", direction).Replace("_TARGET_", targetName)
				.Replace("_LOCATION_", location.DisplayName);
		}

		public static string GetCardinalDirection(Transform from, Transform to)
		{
			return GetCardinalDirection(GetDirection(from.position, to.transform.position));
		}

		public static System.Collections.Generic.List<string> GetDirectionSignLines(string hash, Transform transform, int count)
		{
			System.Collections.Generic.List<string> results = new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<Location> nearLocations = Game.CurrentRoom.Grid.GetNearLocations(3, transform);
			Utils.setRandomSeed(hash + " location");
			nearLocations = Utils.Shuffle(nearLocations);
			string lineTemplate = T.Fn("fn_sign_caption");
			for (int i = 0; i < count; i++)
			{
				// Each line seeds from the hash plus its index, and count must not exceed the
				// number of near locations, because nearLocations[i] is read directly.
				GetLocationDirection(hash + i, transform, nearLocations[i], out var locationName, out var direction);
				results.Add(FormatDirectionLine(lineTemplate, locationName, direction));
			}
			return results;
		}

		private static void GetLocationDirection(string hash, Transform transform, Location location, out string locationName, out int direction)
		{
			Utils.setRandomSeed(hash + " location");
			float angle = Utils.Vector2Angle(location.transform.position - transform.position);
			// Adding 8 before the modulo keeps negative angles in range: -100 degrees rounds to -2
			// and gives 6, while 350 degrees rounds to 8 and gives 0.
			direction = (Mathf.RoundToInt(angle / 45f) + 8) % 8;
			Utils.setRandomSeed(hash + " skew");
			locationName = location.DisplayName;
		}

		private static int GetDirection(Vector3 origin, Vector3 target)
		{
			float angle = Utils.Vector2Angle(target - origin);
			return (Mathf.RoundToInt(angle / 45f) + 8) % 8;
		}

		private static string FormatDirectionLine(string lineTemplate, string location, int direction)
		{
			// Both values are wrapped in asterisks, so "_LOCATION_" becomes "*Name*" in the
			// template.
			return lineTemplate.Replace("_LOCATION_", "*" + location + "*").Replace("_DIRECTION_", "*" + GetCardinalDirection(direction) + "*");
		}
	}
}
