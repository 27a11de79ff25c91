// The host's part for the fix screen and what its jobs show: the parts of UIFix's content (the
// root part with its slots, the fix meter dot, the effects), and the scene "DatabaseFix" that UIFix loads
// additively: a FixDatabaseContainer whose first child holds the part prefabs the screen picks from (awake as the
// scene loads; the container hides them). A bit's breakables are written "bit=state".
// A bit's states are written "name[?conditions][!]=item:caption:commands|...": '!' marks a state that is not
// working, a name ending in '_' one that its conditions do not switch away from; the bit starts in the first.
using System;
using System.Collections.Generic;
using System.Linq;
using Melnelin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The fix screen's content: the root part with two slots, the meter dot, the
		/// effects, the exit, status and toolgrade buttons; and the part database's scene.</summary>
		private static void FixScreen(Game game)
		{
			GameUI ui = game.ui;
			UIFix fix = ui.m_Fix;
			Transform content = Wiring.Child(fix.transform, "Content").transform;
			// Content is switched off before anything is added under it, so the components added
			// below do not run Awake or OnEnable until it is activated.
			content.gameObject.SetActive(false);
			fix.Content = content.gameObject;
			fix.PartsContainer = Wiring.Child(content, "Parts").AddComponent<FixPart>();
			// The root part gets two 200 by 200 slots, left then right; Slot makes each one square
			// through its sizeDelta.
			fix.PartsContainer.m_PartSlots = new List<RectTransform> { Slot(fix.PartsContainer.transform, "left", 200), Slot(fix.PartsContainer.transform, "right", 200) };
			fix.FixDotTemplate = Wiring.Child(content, "FixDot").AddComponent<Animation>();
			Clips(fix.FixDotTemplate, "fixDotBroken");
			Wiring.Child(fix.FixDotTemplate.transform, "Dot").AddComponent<GuiSelectable>();
			fix.FixableFaceAnimation = Wiring.Child(content, "FaceAnimation").AddComponent<Animation>();
			Clips(fix.FixableFaceAnimation, "statusFaceFixed", "statusFaceBroken");
			// Effects and help animations are empty RectTransform prefabs told apart only by their
			// names; the same names appear in the effect(...) commands of the part states below.
			fix.Effects = new List<GameObject> { new GameObject("sparks", typeof(RectTransform)).AsPrefab(), new GameObject("smoke", typeof(RectTransform)).AsPrefab() };
			Set(fix, "FixHelpAnimations", new List<GameObject> { new GameObject("wrenchSpin", typeof(RectTransform)).AsPrefab() });
			// Each button child is joined to its UIFix handler through Joined.
			Joined(Wiring.Child(content, "Exit"), fix.ExitClicked);
			Joined(Wiring.Child(content, "Status"), fix.StatusClicked);
			Joined(Wiring.Child(content, "Toolgrade"), fix.ToolgradeClicked);
			// Removing before adding leaves FixDatabase subscribed once, even when FixScreen runs
			// more than once.
			SceneManager.SceneBuilder -= FixDatabase;
			SceneManager.SceneBuilder += FixDatabase;
		}

		private static RectTransform Slot(Transform part, string name, float size)
		{
			// The cast needs the child's transform to be a RectTransform, and throws otherwise.
			var slot = (RectTransform)Wiring.Child(part, name).transform;
			slot.sizeDelta = new Vector2(size, size);
			return slot;
		}

		/// <summary>
		/// size sets a square sizeDelta, 200 unless given (the fuse and gauge pass 100); breakable
		/// is a single "bit=state" entry.
		/// </summary>
		private static FixPart Part(Transform database, string name, int level, string tags, string breakable = null, float size = 200)
		{
			GameObject go = Wiring.Child(database, name);
			((RectTransform)go.transform).sizeDelta = new Vector2(size, size);
			FixPart part = go.AddComponent<FixPart>();
			part.m_Level = level;
			part.m_Tags = tags;
			// A null breakable gives an empty list rather than null.
			part.m_Breakables = breakable != null ? new List<string> { breakable } : new List<string>();
			return part;
		}

		/// <summary>
		/// Each spec is split at its first '='; the head gives the state and the rest its
		/// '|'-separated interactions. E.g. "ringing?auto_off!=:Silence:silent" gives name
		/// "ringing", conditions "auto_off", working false and one interaction ":Silence:silent";
		/// "lit?power_on", with no '=', gives no interactions.
		/// </summary>
		private static FixBit Bit(FixPart part, string name, string breakables, params string[] states)
		{
			GameObject go = Wiring.Child(part.transform, name);
			go.AddComponent<GuiSelectable>();
			FixBit bit = go.AddComponent<FixBit>();
			// Empty entries are dropped, so "" gives an empty list and "screw=loose" one entry.
			bit.m_Breakables = breakables.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
			foreach (string spec in states)
			{
				string head = spec.Split('=')[0];
				// The '!' is trimmed before the split on '?', so it only counts at the very end of
				// the head, after any conditions; only the text between the first and second '?'
				// is kept as conditions.
				string[] cond = head.TrimEnd('!').Split('?');
				bit.m_States.Add(new FixBit.State
				{
					name = cond[0],
					conditions = cond.Length > 1 ? cond[1] : "",
					working = !head.EndsWith("!"),
					interactions = spec.Contains('=') ? spec.Substring(head.Length + 1).Split('|') : new string[0]
				});
				// Each state gets a child named without its trailing '_' ("loose_" makes "loose");
				// only the first state's child is active, since Count is 1 just after the first
				// Add, matching the bit starting in its first state.
				Wiring.Child(go.transform, cond[0].TrimEnd('_')).SetActive(bit.m_States.Count == 1);
			}
			return bit;
		}

		/// <summary>The scene "DatabaseFix": the part prefabs, by level and tags, with their bits and breakables.</summary>
		private static void FixDatabase(string scene)
		{
			// SceneBuilder calls this for each scene it builds; any other scene name is ignored.
			if (scene != "DatabaseFix")
				return;
			var root = new GameObject("DatabaseFix", typeof(RectTransform));
			Transform db = Wiring.Child(root.transform, "PartsDatabase").transform;
			// The database stays inactive while its parts and bits are added, so none of them
			// wakes half built.
			db.gameObject.SetActive(false);

			// Power is the only part in this database with RequireItem set false.
			FixPart power = Part(db, "power", 0, "", "switch=off");
			power.RequireItem = false;
			Bit(power, "switch", "", "on=:Switch off:off", "off_!=:Switch on:on;audio('fix/switch')");
			Bit(power, "lamp", "", "lit?power_on", "dark");
			// Traced: the "loose_" state has two interactions,
			// "screwdriver,#screw:Tighten:tight;audio('fix/screw')" and "*:Wrong tool:hint_screw",
			// and is not working.
			Bit(power, "screw", "screw=loose", "tight", "loose_!=screwdriver,#screw:Tighten:tight;audio('fix/screw')|*:Wrong tool:hint_screw");
			Bit(power, "toolbox", "", "full=:Take:setState(empty);holdItem(screwdriver)", "empty_");

			FixPart casing = Part(db, "casing", 1, "");
			casing.m_PartSlots = new List<RectTransform> { Slot(casing.transform, "socketA", 100), Slot(casing.transform, "socketB", 100) };
			Bit(casing, "screw", "screw=loose", "tight", "loose_!=#screw:Tighten:tight");
			Bit(casing, "status", "", "green?all_works", "red!");
			Bit(casing, "alarm", "alarm=ringing", "silent?all_works", "ringing?auto_off!=:Silence:silent");

			FixPart pump = Part(db, "pump", 1, "water", "bolt#valve=stuck");
			Bit(pump, "valve", "", "open", "stuck_!=#bolt:Turn:open;effect(sparks)");
			Bit(pump, "screw", "screw=loose", "tight", "loose_!=#screw:Tighten:tight");

			FixPart heater = Part(db, "heater", 1, "!water", "coil=burnt");
			Bit(heater, "coil", "", "ok", "burnt_!=#spare+coil:Replace:ok;removeItem(*);effect(smoke)");
			Bit(heater, "screw", "screw=loose", "tight", "loose_!=#screw:Tighten:tight");

			FixPart relay = Part(db, "relay", 3, "", "contact=dirty");
			Bit(relay, "contact", "", "clean", "dirty_!=*:Wipe:clean");
			Bit(relay, "screw", "screw=loose", "tight", "loose_!=#screw:Tighten:tight");

			// The fuse and gauge pass no breakable, so their part lists are empty; their bits
			// still list their own.
			FixPart fuse = Part(db, "fuse", 1, "", null, 100);
			Bit(fuse, "fuse", "fuse=blown", "ok", "blown_!=#screw:Replace:ok;move(0,10)");
			Bit(fuse, "cover", "cover=open", "closed", "open_!=:Close:closed");

			FixPart gauge = Part(db, "gauge", 0, "", null, 100);
			Bit(gauge, "needle", "", "up?sibling_works", "down");
			Bit(gauge, "glass", "glass=cracked", "whole", "cracked_!=tape,glue:Patch:whole");

			Gadgets(db);
			// The database is switched back on before FixDatabaseContainer is added, so the parts
			// wake as the scene loads, and the container, added last on the root, has
			// PartsDatabase as its first child.
			db.gameObject.SetActive(true);
			root.AddComponent<FixDatabaseContainer>();
		}
	
		/// <summary>Parts with seeded pieces (only ever predefined): a tuner screen, turning slots that a click turns, shuffled bits with a random
		/// decal, a sticker pad and an effect sensor.</summary>
		private static void Gadgets(Transform db)
		{
			// The screen takes a single breakable entry, "tuner", with no '=' in it.
			FixPart screen = Part(db, "screen", 9, "", "tuner");
			screen.SingleBroken = true;
			FixScreenTuner tuner = screen.gameObject.AddComponent<FixScreenTuner>();
			GameObject image = Wiring.Child(screen.transform, "_screen");
			image.AddComponent<GuiSelectable>();
			Image picture = image.AddComponent<Image>();
			picture.material = new Material((Shader)null) { name = "tuner" };
			Set(tuner, "_screen", picture);
			// Three knobs, knob0 to knob2, each cycle a, b, c and back to a on Turn; every state
			// is marked '!' as not working and each interaction calls updateTuner().
			List<FixBit> knobs = Enumerable.Range(0, 3).Select(i => Bit(screen, "knob" + i, "", "a!=:Turn:b;updateTuner()", "b!=:Turn:c;updateTuner()", "c!=:Turn:a;updateTuner()")).ToList();
			// m_AutoSwitch is cleared here on the knobs, and below on the pad and sensor bits.
			knobs.ForEach(k => k.m_AutoSwitch = false);
			Set(tuner, "_knobs", knobs);
			Set(tuner, "_effectsData", Asset<TunerEffectsSO>("TunerEffects"));

			FixPart slots = Part(db, "slots", 9, "", null, 100);
			FixTurningSlots turner = Wiring.Child(slots.transform, "turner").AddComponent<FixTurningSlots>();
			Animation turn = turner.gameObject.AddComponent<Animation>();
			Clips(turn, "slotsTurnFirstHalf", "slotsTurnSecondHalf");
			Set(turner, "TurnAnimation", turn);
			Set(turner, "Turnable", (RectTransform)Wiring.Child(turner.transform, "_plate").transform);
			// The turner's own object is joined to its OnTurnClicked handler.
			Joined(turner.gameObject, turner.OnTurnClicked);

			FixPart panel = Part(db, "panel", 9, "", null, 100);
			Set(panel.gameObject.AddComponent<FixShuffleBits>(), "Bits", Enumerable.Range(0, 3).Select(i =>
			{
				var bit = (RectTransform)Wiring.Child(panel.transform, "_b" + i).transform;
				// The three shuffled bits start 10 units apart on x: 0, 10 and 20.
				bit.anchoredPosition = new Vector2(10 * i, 0);
				return bit;
			}).ToArray());
			GameObject decal = Wiring.Child(panel.transform, "_decal");
			decal.AddComponent<Image>();
			Set(decal.AddComponent<FixRandomImage>(), "Sprites", new[] { Sprite.Placeholder("decal0"), Sprite.Placeholder("decal1"), Sprite.Placeholder("decal2") });

			FixPart padPart = Part(db, "pad", 9, "", null, 100);
			// The pad's states are "empty_", with one Place interaction, and "item", with Peel;
			// neither is marked '!', and the "empty" child is the one left active.
			FixBit padBit = Bit(padPart, "pad", "", "empty_=*:Place:item;removeItem(*)", "item=:Peel:addSticker()");
			padBit.m_AutoSwitch = false;
			FixBitItemPad pad = padBit.gameObject.AddComponent<FixBitItemPad>();
			pad.m_Item = "sticker";
			Set(pad, "_itemImages", new List<Image> { Wiring.Child(padBit.transform, "_image").AddComponent<Image>() });
			Set(pad, "_showValid", new List<GameObject> { Wiring.Child(padBit.transform, "_valid") });
			pad._showInvalid = new List<GameObject> { Wiring.Child(padBit.transform, "_invalid") };

			FixPart sensorPart = Part(db, "sensor", 9, "", null, 100);
			// The idle_ state has two interactions, "#glow:Sense:ok" first and then the "*" one
			// giving hint_glow; "ok" is the working state.
			FixBit sensorBit = Bit(sensorPart, "sensor", "", "idle_!=#glow:Sense:ok|*:Sense:hint_glow", "ok");
			sensorBit.m_AutoSwitch = false;
			FixBitSensor sensor = sensorBit.gameObject.AddComponent<FixBitSensor>();
			Set(sensor, "coloredSprites", new List<Image> { Wiring.Child(sensorBit.transform, "_lens").AddComponent<Image>() });
			// effectColors and effectNames each hold two entries, listed in the same order: blue
			// beside "blue", magenta beside "purple".
			Set(sensor, "effectColors", new List<Color> { Color.blue, Color.magenta });
			Set(sensor, "effectNames", new[] { "blue", "purple" });
			Set(sensor, "effectTag", "glow");
		}
	}
}
