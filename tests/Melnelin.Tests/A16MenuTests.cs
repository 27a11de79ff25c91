using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A16: the game menu's tabs, run on the engine loop.</summary>
	public class A16MenuTests : GameTest
	{
		private static UIGameMenu Menu => Game.UI.Menu;

		private static T Get<T>(object target, string field) => Example.GameScene.Get<T>(target, field);

		/// <summary>The button of a row, which the pointer clicks.</summary>
		private static Button Row(DataPointView view) => Get<Button>(view, "Button");

		/// <summary>
		/// Index of the first tab whose game object is active; FindIndex gives -1 when no tab
		/// object is active.
		/// </summary>
		private static int Tab => Menu.tabs.FindIndex(t => t.gameObject.activeSelf);

		/// <summary>
		/// Joins the non-empty text of every TMP_Text under root with '|' in hierarchy order, so
		/// one assertion fixes both the strings and their order, and an empty label leaves no gap.
		/// </summary>
		private static string Texts(Component root) => string.Join("|", root.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));

		/// <summary>
		/// Labels of the visible headers among the four tab values, separated by spaces; a hidden
		/// tab drops out, for example 'Jobs Data Log' once the map is disabled.
		/// </summary>
		private static string Headers() => string.Join(" ", Enumerable.Range(0, 4).Select(i => Menu.GetTabHeader((UIGameMenu.Tab)i)).Where(h => h.gameObject.activeSelf).Select(h => h.label.text));

		/// <summary>
		/// Text now in the message box, which the tests read to see which story line a trigger put
		/// up.
		/// </summary>
		private static string Shown => Game.UI.Message.TextType.m_TMTextField.text;

		/// <summary>Opens the menu with its key and clicks the tab's header.</summary>
		private static void Open(UIGameMenu.Tab tab)
		{
			Press("Menu");
			// Opens with the key first, then picks the tab by its header, so a test can start on a
			// tab other than the default.
			Click(Menu.GetTabHeader(tab).Button);
		}

		/// <summary>
		/// Opening lands on tab 0 with all four headers, and ten frames later the content is at
		/// unit scale. Once a closing trigger token is set, the Menu key pressed on an open menu
		/// runs the named story instead, which here shows 'Not yet' while the menu stays visible.
		/// </summary>
		[Fact]
		public void MenuOpensWithItsHeadersAndClosesOrRunsTheClosingTrigger()
		{
			Frames(1);
			Press("Menu");
			Assert.True(Menu.Visible);
			Assert.Equal(0, Tab);
			Assert.Equal("Jobs Map Data Log", Headers());
			Frames(10);
			Assert.Equal(Vector3.one, Menu.Content.transform.localScale);
			Click(Get<GameObject>(Menu, "CloseHint"));
			Frames(10);
			Assert.False(Menu.Visible);
			// The Map key opens the menu straight onto tab 1.
			Press("Map");
			Assert.Equal(1, Tab);
			Frames(10);
			Story("=== menu_closed\nNot yet\n");
			// The token's value names the story knot to run.
			Game.State.SetToken(UIGameMenu.TokenClosingMenuTrigger, "menu_closed");
			Press("Menu");
			Frames(10);
			Assert.True(Menu.Visible);
			Assert.Equal("Not yet", Shown);
		}

		/// <summary>
		/// Each blocker on its own must stop the Menu key: a running story sequence, an active
		/// modal window, disabled player controls, or a room with its menu turned off.
		/// </summary>
		[Theory]
		[InlineData("sequence")]
		[InlineData("modal")]
		[InlineData("controls")]
		[InlineData("room")]
		public void MenuOpenIsRefusedWhileAPanelOrASequenceBlocksIt(string blocker)
		{
			Frames(1);
			Story("=== talk\nHello\n");
			switch (blocker)
			{
				case "sequence": Game.Trigger("talk"); break;
				case "modal": Game.UI.ModalWindow.gameObject.SetActive(true); break;
				case "controls": Game.Player.ControlsEnabled = false; break;
				case "room": Game.CurrentRoom.MenuEnabled = false; break;
			}
			// Two frames let the blocker take effect before the key press.
			Frames(2);
			Press("Menu");
			Assert.False(Menu.Visible);
		}

		[Fact]
		public void TabButtonsAndHeaderClicksStepOverHiddenTabs()
		{
			Frames(1);
			Press("Map");
			Frames(10);
			Press("Menu");
			Frames(10);
			// Map was the last tab used, yet after disabling it the menu reopens on tab 0 without
			// a Map header, and both the tab buttons and header clicks skip index 1: TabNext goes
			// from 0 to 2 and TabPrevious back to 0.
			Game.State.SetToken(UIGameMenu.TokenMapDisabled);
			Press("Menu");
			Assert.Equal("Jobs Data Log", Headers());
			Assert.Equal(0, Tab);
			Press("TabNext");
			Assert.Equal(2, Tab);
			Press("TabPrevious");
			Assert.Equal(0, Tab);
			Click(Menu.GetTabHeader(UIGameMenu.Tab.Log).Button);
			Assert.Equal(3, Tab);
		}

		/// <summary>
		/// With a tape playing in the Dream scene only the Data and Log headers show, and the menu
		/// opens on Log (3) rather than on the hidden default tab or the Map tab used last.
		/// </summary>
		[Fact]
		public void DuringATapeTheJobsAndMapTabsAreHiddenAndTodoOpensTheLog()
		{
			Frames(1);
			Game.State.SetToken("playingTape", "tape1");
			UnityEngine.SceneManagement.SceneManager.Load("Dream");
			Frames(1);
			Press("Map");
			Frames(10);
			Press("Menu");
			Frames(10);
			Press("Menu");
			Assert.Equal("Data Log", Headers());
			Assert.Equal(3, Tab);
		}
		/// <summary>
		/// The category's label first, then each point's name, all joined by '|'.
		/// </summary>
		private static string Points(DataCategoryView view) => Get<TMP_Text>(view, "NameLabel").text + "|" + string.Join("|", view.Points.Select(p => p.Data.Name));

		/// <summary>
		/// One entry per UITask row as kind:label, the kind being the object name with
		/// 'Template(Clone)' cut off, e.g. 'SubtaskDone:LOOK UNDER'.
		/// </summary>
		private static string Rows(Component tab) => string.Join("|", tab.GetComponentsInChildren<UITask>().Select(t => t.name.Replace("Template(Clone)", "") + ":" + t.label.text));

		[Fact]
		public void TodoNestsTasksByIdPrefixHidesDoneOnesAndRefreshesOnUpdateTodo()
		{
			Frames(1);
			// Entries are label|id. The expected rows show key_door nesting under key, labels in
			// upper case, the underscore on LOOK UNDER marking it done, and no row for 'bad
			// entry', which has no id, for the done tasks old and done, or for done's child.
			Game.State.tasks.AddRange(new[] { "Find the key|key", "Open the door|key_door", "_Old job|old", "_Step one|key_s1", "_Look under|key_look", "Ask Tin|key_tin", "bad entry", "_Done|done", "_Sub|done_a" });
			Open(UIGameMenu.Tab.Todo);
			Assert.Equal("Task:FIND THE KEY|Subtask:OPEN THE DOOR|SubtaskDone:LOOK UNDER|Subtask:ASK TIN", Rows(Menu.tabs[0]));
			Game.State.AddTask("Go home", "home");
			// The task added above appears only after a story sets updateTodo and a frame passes.
			Story("=== t\n~ set(\"updateTodo\", 1)\n");
			Game.Trigger("t");
			Frames(1);
			Assert.EndsWith("|Task:GO HOME", Rows(Menu.tabs[0]));
		}

		/// <summary>
		/// Builds a job in region Dunes at tool grade 2, which the lists show as 'place, Dunes -
		/// T2'; needs become its requirements.
		/// </summary>
		private static SaveState.FixJob Job(string place, Fixable.JobCategory category, params string[] needs) => new SaveState.FixJob
		{
			LocationName = place, RegionName = "Dunes", DisplayName = place + " pump", Icon = "pump", Category = category, ToolGrade = 2,
			Rewards = new List<string> { "cog" }, Requirements = needs.ToList()
		};

		/// <summary>
		/// Quest jobs fill the main list and Generic ones the wild list in the order added, and the
		/// detail starts on the first main job. Only wild rows carry a Close button, and confirming
		/// its question removes that job from the save state and its row from the list.
		/// </summary>
		[Fact]
		public void TodoListsJobsByCategoryShowsTheDetailAndDeclinesAWildJobOnConfirm()
		{
			Frames(1);
			Game.State.fixjobs.AddRange(new[] { Job("Farm", Fixable.JobCategory.Quest, "glow"), Job("Shack", Fixable.JobCategory.Generic), Job("Mill", Fixable.JobCategory.Generic) });
			Open(UIGameMenu.Tab.Todo);
			var main = Get<DataCategoryView>(Menu.tabs[0], "JobsMain");
			var wild = Get<DataCategoryView>(Menu.tabs[0], "JobsWild");
			Assert.Equal("Main jobs|Farm, Dunes - T2", Points(main));
			Assert.Equal("Wild jobs|Shack, Dunes - T2|Mill, Dunes - T2", Points(wild));
			var detail = Get<DataTextRenderer>(Menu.tabs[0], "DataRenderer");
			Assert.Equal("Farm pump|Location: Farm, Dunes\n|Reward: <color=#ff9900ff>cog</color>\n|Requires:|Glow", Texts(detail));
			Click(Row(wild.Points[1]));
			Assert.StartsWith("Mill pump|", Texts(detail));
			Assert.Null(main.Points[0].transform.Find("Close"));
			Click(wild.Points[0].transform.Find("Close"));
			Assert.Equal("Decline this job?", Game.UI.ModalWindow.QuestionText.text);
			// Button 1 is the confirming choice: after it the window is hidden and Shack is gone
			// from fixjobs.
			Click(Get<ButtonGroup>(Game.UI.ModalWindow, "Buttons").Buttons[1].buttonRoot);
			Assert.False(Game.UI.ModalWindow.Visible);
			Assert.Equal(new[] { "Farm", "Mill" }, Game.State.fixjobs.Select(j => j.LocationName));
			Assert.Equal("Wild jobs|Mill, Dunes - T2", Points(wild));
		}

		[Fact]
		public void LogListsLinesOldestFirstWithStatusLinesRightAndItalic()
		{
			Frames(1);
			// The expected lines show the bold tags stripped, the _INPUT_Map_ marker turned into a
			// tinted 'Map', and the asterisks of a status line turned into a tint; status lines
			// carry an empty speaker name.
			Game.State.AddLogMessage("Tin", "Hi <b>you</b> _INPUT_Map_");
			Game.State.AddLogStatus("Saved *all*");
			Open(UIGameMenu.Tab.Log);
			var lines = Menu.tabs[3].GetComponentsInChildren<UILogLine>();
			Assert.Equal(new[] { "Tin: Hi you <color=#f7c50f>Map</color>", ": Saved <color=#ff9900ff>all</color>" }, lines.Select(l => l.characterName.text + ": " + l.text.text));
			// Spoken lines sit left in normal style and status lines right in italics, listed
			// oldest first.
			Assert.Equal((TMPro.TextAlignmentOptions.Left, FontStyles.Normal), (lines[0].text.alignment, lines[0].text.fontStyle));
			Assert.Equal((TMPro.TextAlignmentOptions.Right, FontStyles.Italic), (lines[1].text.alignment, lines[1].text.fontStyle));
		}

		private static UIData Data => (UIData)Menu.tabs[2];

		/// <summary>
		/// Every category in the Data tab as Points renders it, categories joined by ' / '; a
		/// filter that matches nothing gives an empty string.
		/// </summary>
		private static string Catalogue() => string.Join(" / ", Data.GetComponentsInChildren<DataCategoryView>().Select(Points));

		/// <summary>
		/// Makes the cog, the spanner and the rover datum known; the tokens starting with '*' are
		/// the pending notifications that the Data tests watch being cleared.
		/// </summary>
		private static void Known()
		{
			Game.State.SetToken("gotcog");
			Game.State.SetToken("idefcog");
			Game.State.inventory.Add(new Item("spanner"));
			foreach (string t in new[] { "datarover", "datarover_log", "*datarover", "*itemspanner", "*itemcog" })
				Game.State.SetToken(t);
		}

		/// <summary>
		/// The catalogue lists each category with its known points, and the detail starts on
		/// Hammer. Viewing a point clears its '*' token only after a delay: the rover's is still
		/// set 15 frames after the click and gone 10 frames later, with its row's dot off. The
		/// detail's single button replays the rover story behind a fade.
		/// </summary>
		[Fact]
		public void DataListsKnownItemsAndDataByCategoryAndClearsANotificationAfterItsDetailIsSeen()
		{
			Frames(1);
			Known();
			Open(UIGameMenu.Tab.Data);
			Assert.Equal("Tools|Hammer|Screwdriver|Tape / Tier 1|Cog / Places|Rover / Misc|Spanner", Catalogue());
			var detail = Get<DataTextRenderer>(Data, "DataRenderer");
			Assert.Equal("Hammer|Hits things.|In bag: 0", Texts(detail));
			DataPointView Point(string name) => Data.GetComponentsInChildren<DataPointView>().Single(v => v.Data.Name == name);
			DataPointView rover = Point("Rover");
			Frames(1);
			Assert.True(rover.Notification.Active);
			Click(Row(Point("Spanner")));
			Frames(25);
			Assert.False(Game.State.HasToken("*itemspanner"));
			Click(Row(rover));
			Assert.Equal("Rover|An old rover.|Its log.", Texts(detail));
			Frames(15);
			Assert.True(Game.State.HasToken("*datarover"));
			Frames(10);
			Assert.False(Game.State.HasToken("*datarover"));
			Assert.False(rover.Notification.Active);
			Story("=== rover_replay\nReplay line\n");
			Click(detail.GetComponentsInChildren<Button>().Single());
			Assert.True(Get<Image>(Data, "ExternalPlayFade").gameObject.activeSelf);
			Frames(2);
			Assert.Equal("Replay line", Shown);
		}

		[Fact]
		public void TheTagFilterKeepsTheMatchingItemsOrSaysNoMatches()
		{
			Frames(1);
			Known();
			// Two stories the filter tests expect: set_filter_glow runs when the Glow filter is
			// applied and sets 'filtered', and select_tools sets selectToolsCategory when
			// triggered.
			Story("=== set_filter_glow\n>>> SET filtered\n=== select_tools\n>>> SET selectToolsCategory\n");
			Open(UIGameMenu.Tab.Data);
			GameObject popup = Get<GameObject>(Data, "AddFilterPopup");
			Click(Get<GameObject>(Data, "AddFilterButton"));
			Click(popup.transform.Find("Close"));
			Assert.False(popup.activeSelf);
			// Opens the popup and clicks the button whose label is the tag; Single fails if none
			// or several match.
			void Filter(string tag)
			{
				Click(Get<GameObject>(Data, "AddFilterButton"));
				Click(popup.GetComponentsInChildren<Button>().Single(t => t.GetComponentInChildren<TMP_Text>()?.text == tag));
			}
			Filter("Glow");
			Assert.Equal("Tier 1|Cog", Catalogue());
			Frames(2);
			Assert.True(Game.State.HasToken("filtered"));
			Click(Get<GameObject>(Data, "ClearFilterButton"));
			Assert.StartsWith("Tools|Hammer|Screwdriver|Tape / Tier 1|Cog", Catalogue());
			// A tag that no known point has empties the catalogue and shows 'No matches'.
			Filter("Dream tape");
			Assert.Equal("", Catalogue());
			Assert.Equal("No matches", Get<TMP_Text>(Data, "FilterMessage").text);
			Game.Trigger("select_tools");
			Frames(2);
			Assert.True(Game.State.HasToken("selectToolsCategory"));
		}

		/// <summary>
		/// The Data header's dot is on while a notification is pending and off once all are
		/// cleared. Clicking the Glow tag in the Cog detail applies the same filter as the popup,
		/// labels the filter button Glow and runs clicked_tag_glow.
		/// </summary>
		[Fact]
		public void TagButtonsOpenTheFilterAndTheDataHeaderDotFollowsTheNotifications()
		{
			Frames(1);
			Known();
			Open(UIGameMenu.Tab.Data);
			NotificationDot dot = Menu.GetTabHeader(UIGameMenu.Tab.Data).Notification;
			Frames(1);
			Assert.True(dot.Active);
			Click(Row(Data.GetComponentsInChildren<DataPointView>().Single(v => v.Data.Name == "Cog")));
			var detail = Get<DataTextRenderer>(Data, "DataRenderer");
			// The cog's stash place shows as ??? in the expected detail text.
			Assert.Equal("Cog|A small cog.|In bag: 0|Glow|Stashed in <color=#ff9900ff>???</color>, <color=#ff9900ff>???</color> (ask locals)", Texts(detail));
			Story("=== clicked_tag_glow\nGlow it is\n");
			Click(detail.GetComponentInChildren<TagGroup>().GetComponentsInChildren<Button>().Single());
			Assert.Equal("Tier 1|Cog", Catalogue());
			Assert.Equal("Glow", Get<GameObject>(Data, "FilterButton").GetComponentInChildren<TMP_Text>().text);
			Frames(2);
			Assert.Equal("Glow it is", Shown);
			Game.State.ClearAllNotifications();
			Frames(1);
			Assert.False(dot.Active);
		}

	}
}
