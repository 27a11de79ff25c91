// The host's part for food: the screen transition's clips with their events, the food screen's hunger point, and
// the noodle puzzle that the food screen clones (a bowl of noodles to eat, a spoon rack, a pot of broth that takes
// the spoon or a noodle, giving the spoon back once the broth is had), built as the scene holds them under the food screen's content.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The transition clips (with their "mid" and "end" events), the hunger point and the food puzzles.</summary>
		private static void Food(GameUI ui)
		{
			if (ui.Tooltips.Transition["transitionExpand"] == null)
			{
				var events = ui.Tooltips.Transition.gameObject.AddComponent<AnimationEvents>();
				events.Animation = ui.Tooltips.Transition;
				events.Listener = ui.Tooltips.TransitionEventListener;
				events.Clip("transitionExpand", 0.5f, ("mid", 0.25f), ("end", 0.5f)).Clip("transitionShrink", 0.5f, ("mid", 0.25f), ("end", 0.5f));
			}
			Wiring.Child(ui.Food.HungerPointTemplate.transform, "point").AddComponent<GuiSelectable>();
			Noodles(ui.Food.Content.transform);
		}

		/// <summary>The noodle puzzle: eat the bowl's two noodles; the rack lends a spoon (taken back), the pot swaps the
		/// spoon, or a noodle (trigger food_dunk), for broth, after which the spoon is held again.</summary>
		private static void Noodles(Transform content)
		{
			GameObject puzzle = Wiring.Child(content, "noodles");
			puzzle.SetActive(false);
			FoodPuzzle food = puzzle.AddComponent<FoodPuzzle>();
			food.m_Title = "obj_food_noodles";
			food.m_DragContainer = (RectTransform)Wiring.Child(puzzle.transform, "drag").transform;
			food.m_DropMark = (RectTransform)Wiring.Child(puzzle.transform, "dropMark").transform;
			FoodItem Item(string name, bool consumable, FoodContainer container = null)
			{
				FoodItem item = Wiring.Child(puzzle.transform, name).AddComponent<FoodItem>();
				item.gameObject.AddComponent<Image>();
				item.gameObject.AddComponent<BoxCollider2D>();
				item.gameObject.SetActive(false);
				item.m_Consumable = consumable;
				item.m_EatSound = "food/slurp";
				item.m_Container = container;
				item.m_EatParticles = Wiring.Child(item.transform, "particles").AddComponent<ParticleSystem>();
				return item;
			}
			FoodContainer Container(string name, int steps, bool mandatory, FoodItem provides)
			{
				FoodContainer container = Wiring.Child(puzzle.transform, name).AddComponent<FoodContainer>();
				container.m_Steps = steps;
				container.Mandatory = mandatory;
				container.m_ProvideItemTemplate = provides;
				container.m_ShrinkableContent = Wiring.Child(container.transform, "content").AddComponent<Image>();
				return container;
			}
			FoodContainer bowl = Container("bowl", 2, true, Item("noodle", true));
			bowl.m_ContentPiece = (RectTransform)Wiring.Child(bowl.transform, "piece").transform;
			FoodItem spoon = Item("spoon", false);
			FoodContainer rack = Container("rack", 1, false, spoon);
			rack.m_AllowReturn = true;
			rack.m_ContentPiece = (RectTransform)Wiring.Child(rack.transform, "piece").transform;
			FoodContainer pot = Container("pot", 2, false, Item("broth", true));
			pot.m_AcceptItem = "spoon";
			pot.m_ProvideItemTemplate.m_AfterEatItem = spoon;
			pot.m_AcceptItems = new List<FoodContainer.Action> { new FoodContainer.Action { m_AcceptItem = "noodle", m_ProvideItemTemplate = pot.m_ProvideItemTemplate, m_AudioUse = "", trigger = "food_dunk" } };
		}
	}
}
