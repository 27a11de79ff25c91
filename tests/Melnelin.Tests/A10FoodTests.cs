/*
 * Tests of the food screen, run frame by frame through the GameScene input helpers. A test shows a
 * dish, clicks containers to pick food up, and drags it off the bottom edge to eat it. It then
 * checks hunger points, the knots run, the sounds played and the screen closing. Stall tests build
 * a FoodPoint that serves noodles and has an optional ticket item and two fixed secrets, then act
 * on it as the player would. Every test starts from the pointer position and frame the constructor
 * sets.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Rewired.Integration.UnityUI;
using UnityEngine;
using Xunit;
using static Example.GameScene;

namespace Melnelin.Tests
{
	/// <summary>A10: food, run on the engine loop.</summary>
	public class A10FoodTests : GameTest
	{
		/// <summary>
		/// Runs before each test and parks the pointer at the centre of the default 1920x1080
		/// screen. Eat's later move to y 0 is then a drag from the centre down to the bottom edge
		/// and back.
		/// </summary>
		public A10FoodTests()
		{
			Point(960, 540);
			Frames();
		}

		/// <summary>
		/// Looks the container up by name among all FoodContainers under the food content; First
		/// throws if no container has that name.
		/// </summary>
		private static FoodContainer Dish(string name) => Game.UI.Food.Content.GetComponentsInChildren<FoodContainer>().First(x => x.name == name);

		/// <summary>Drags the held food down off the screen's bottom edge and back.</summary>
		private static void Eat()
		{
			// Holds the pointer on the bottom edge for two frames, then returns to the centre and
			// waits 60 frames so the bite is handled before the caller asserts.
			Point(960, 0);
			Frames(2);
			Point(960, 540);
			Frames(60);
		}

		private static FoodPoint Stall(string ticket)
		{
			// The stall sits at the room origin and its bot at (1, 1); an empty ticket string
			// makes the stall free, and any other value is the item it takes.
			FoodPoint stall = Reachable<FoodPoint>(Game.CurrentRoom.transform, "stall", Vector2.zero);
			stall.Foods = new List<string> { "noodles" };
			stall.RequireItem = ticket;
			// These two secrets are the ones SecretLineTellsTheSecretWhoseTokenItSets picks from;
			// with seed 3 it expects Cave.
			stall.FixedSecrets = new List<string> { "Tunnel", "Cave" };
			stall.Bot = Place<Bot>("Chef", Vector2.one);
			return stall;
		}

		/// <summary>
		/// Only clones count, so the template itself, whose name lacks "(Clone)", is never included
		/// in the number of hunger points shown.
		/// </summary>
		private static int HungerPoints => Game.UI.Food.HungerPointTemplate.transform.parent.GetComponentsInChildren<Animation>().Count(x => x.name.EndsWith("(Clone)"));

		[Fact]
		public void FoodScreenCountsBitesAndClosesWhenAllIsEaten()
		{
			Knots("food_noodles_start", "food_noodles_done");
			Game.UI.Food.Show("noodles");
			Frames(30);
			// The screen is up but the start knot has not run yet; it runs only after the first
			// bite.
			Assert.True(Game.UI.Food.Visible && !Ran("food_noodles_start"));
			Assert.Equal("food_noodles_start", Game.UI.Food.FoodSequence.name);
			// Noodles start with two hunger points and each bite removes one. After the second
			// bite the done knot waits another 60 frames, and then the screen and its content
			// close.
			Assert.Equal(2, HungerPoints);
			Click(Dish("bowl").gameObject);
			Assert.Equal("noodle", Game.UI.Food.dragged.name);
			Eat();
			Assert.Equal(1, HungerPoints);
			Assert.True(Ran("food_noodles_start"));
			// The first bite plays the slurp event with its Pitch parameter at 0.5.
			Assert.Contains(RuntimeManager.Played, x => x.Path == "event:/food/slurp" && x.Parameters["Pitch"] == 0.5f);
			Click(Dish("bowl").gameObject);
			Eat();
			Assert.False(Ran("food_noodles_done"));
			Frames(60);
			Assert.True(Ran("food_noodles_done") && !Game.UI.Food.Visible && !Game.UI.Food.Content.activeSelf);
		}

		private static int Pieces(FoodContainer dish) => dish.GetComponentsInChildren<RectTransform>().Count(x => x.name == "piece(Clone)");

		[Fact]
		public void ContainersProvideTakeBackAndSwapItems()
		{
			Knots("food_dunk");
			Game.UI.Food.Show("noodles");
			Frames(30);
			FoodContainer bowl = Dish("bowl"), rack = Dish("rack"), pot = Dish("pot");
			// The bowl starts with two pieces. The first click on the rack takes the spoon and
			// leaves the rack at 0 steps and 0 pieces. A second click puts the spoon back, at 1
			// step and 1 piece.
			Assert.Equal(2, Pieces(bowl));
			Click(rack.gameObject);
			Assert.Equal(("spoon", 0, 0), (Game.UI.Food.dragged.name, rack.m_Steps, Pieces(rack)));
			Click(rack.gameObject);
			Assert.Equal((false, 1, 1), (Game.UI.Food.isDraggingFood, rack.m_Steps, Pieces(rack)));
			Click(rack.gameObject);
			Click(pot.gameObject);
			Assert.Equal(("broth", 1), (Game.UI.Food.dragged.name, pot.m_Steps));
			// Dipping the spoon in the pot takes broth and sets the pot to 1 step. Its shrinkable
			// content is then scaled to the square root of 0.5 (about 0.7071), compared to 4
			// decimals.
			Assert.Equal(Mathf.Sqrt(0.5f), pot.m_ShrinkableContent.transform.localScale.x, 4);
			Eat();
			// Eating the broth leaves the spoon in hand.
			Assert.Equal("spoon", Game.UI.Food.dragged.name);
			Click(rack.gameObject);
			Click(bowl.gameObject);
			Assert.Equal(1, Pieces(bowl));
			// Clicking the pot while holding a bowl piece runs food_dunk, hides the shrunk
			// content, and leaves broth in hand with the pot back at 0 steps.
			Click(pot.gameObject);
			Frames(2);
			Assert.True(Ran("food_dunk") && !pot.m_ShrinkableContent.gameObject.activeSelf);
			Assert.Equal(("broth", 0), (Game.UI.Food.dragged.name, pot.m_Steps));
		}

		[Fact]
		public void FreeStallServesAtOnce()
		{
			ActOn(Stall(""));
			Frames(10);
			Assert.True(Game.UI.Food.Visible && Game.UI.Food.Content.activeSelf);
			Assert.Equal("noodles", Game.UI.Food.FoodName);
		}

		[Fact]
		public void StallTakesTheMealTicketThenRemindsOfTheMealHad()
		{
			// The remind knot stores variable A in the ran_remind token; the test expects A to
			// hold the bot's name "Chef" and _SECRET_ to become the text of an open secret.
			Story("VAR A = \"\"\n=== foodpoint_remind ===\n>>> SET ran_remind={A}\nCome back, _SECRET_\n-> END");
			FoodPoint stall = Stall("mealticketR1");
			Game.Player.AddItem("mealticketR1", false);
			ActOn(stall);
			// Handing over the ticket from the bag takes it from the player and opens the food
			// screen.
			FromBag("mealticketR1");
			Frames(18);
			Assert.False(Game.Player.HasItem("mealticketR1"));
			Assert.True(Game.UI.Food.Visible);
			Game.UI.Food.Hide();
			Frames(30);
			// A second visit after eating runs foodpoint_remind instead of serving again.
			ActOn(stall);
			Assert.Equal("Chef", Game.State.GetToken("ran_remind"));
			Assert.Contains("the tunnel is open", Game.State.log[0].Text);
		}

		[Fact]
		public void SecretLineTellsTheSecretWhoseTokenItSets()
		{
			// The # secret1 tag on the first line of the start knot is what makes a secret get
			// told.
			Story("=== food_noodles_start ===\nEnjoy # secret1\nMore\n-> END");
			FoodPoint stall = Stall("");
			ActOn(stall);
			Frames(10);
			Click(Dish("bowl").gameObject);
			Eat();
			// After the first bite no fixed secret token is set yet.
			Assert.False(stall.FixedSecrets.Exists(Game.State.HasToken));
			// Fixing the seed before the second bite makes the pick repeatable: with seed 3 it
			// picks Cave.
			Random.InitState(3);
			Click(Dish("bowl").gameObject);
			Eat();
			string secret = stall.FixedSecrets.Find(Game.State.HasToken);
			Assert.Equal("Cave", secret);
			Assert.Equal(("Chef", "Did you know *the cave hides a relic*?"), (Game.State.log[0].Name, Game.State.log[0].Text));
		}
	}
}
