/*
 * Runs the repair screen for a Fixable. Show records the target and reads state tokens, then a
 * tooltip transition calls ShowContent. ShowContent generates a seeded layout of parts, breaks
 * some of them, applies the Fixable's saved bit states and draws the face. While the content is
 * visible, Update polls the broken count every frame and drives the fix meter, the face animation,
 * control hints, held-item handling and the completion trigger. Bit changes are written back
 * through SaveBitState into the dictionary taken from the Fixable, and ExitClicked asks the
 * Fixable to save before the screen hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melnelin
{
  public class UIFix : MonoBehaviour
  {
    /// <summary>
    /// Name of the face clip last played; Update restarts the face animation only when this
    /// differs, so the clip isn't replayed every frame.
    /// </summary>
    private string currentFaceAnimation;
    private const string TokenClosingFixTrigger = "closingFixTrigger";
    public GameObject Content;
    public List<GameObject> Effects;
    public FixPart PartsContainer;
    public FaceBuilder FixableFace;
    public Animation FixableFaceAnimation;
    public GameObject ItemBreakEffect;
    public Animation FixDotTemplate;
    public TMP_Text ToolGradeLabel;
    [SerializeField]
    private GameObject FixHelpEffect;
    [SerializeField]
    private GameObject FixHelpContainer;
    [SerializeField]
    private List<GameObject> FixHelpAnimations;
    [SerializeField]
    private GameObject FixTouchBlocker;
    public List<FixPart> parts;
    private FixPart powerPart;
    private List<UIFix.Breakable> broken;
    private Dictionary<string, string> SaveDict;
    private bool visible;
    /// <summary>
    /// Appended to the Fixable's seed on each generation. Generate raises it on every rejected
    /// round, and the debug R keys raise it to force a new layout.
    /// </summary>
    private int seedmod;
    private bool debugInstaFix;
    private PoolGameObjects<Animation> fixDotClips;
    /// <summary>
    /// Broken count sampled from PartsContainer by UpdatePartStatusCount. It is reset to 0 in Show
    /// and Generate, and completion is detected when it moves from nonzero to zero.
    /// </summary>
    private int brokenPartCount;
    /// <summary>
    /// Seconds left of blocked input. Update counts it down only while the content is shown and no
    /// transition runs, and IsInputActive stays false until it reaches 0.
    /// </summary>
    private float blockedInputTimer;
    private bool _orderHelp;
    private bool _fixHelpInProgress;
    private string _fixTouchTrigger;
    /// <summary>
    /// Number of breakables broken by the last BreakParts call, used as the baseline for parts
    /// fixed: with 5 here and 3 still broken, SetPartsFixed receives 2.
    /// </summary>
    private int _brokenPartCountDefault;
    private TextStrings.CachedText _callrepairHint;
    private TextStrings.CachedText _unequipHint;
    private TextStrings.CachedText _toolbagHint;

    public FixDatabaseContainer Database { get; set; }

    public List<FixPart> PartsDatabase
    {
      get
      {
        return this.Database.PartsDatabase;
      }
    }

    public List<string> partTags { get; set; }

    public List<string> currentPartNames { get; set; }

    public List<string> PredefinedParts { get; set; }

    public Fixable Fixable { get; private set; }

    /// <summary>
    /// Starts with the content hidden and empty lists, builds the pool for fix-meter dots from
    /// FixDotTemplate, and loads the "DatabaseFix" scene additively.
    /// </summary>
    private void Awake()
    {
      this.Content.SetActive(false);
      this.partTags = new List<string>();
      this.parts = new List<FixPart>();
      this.broken = new List<UIFix.Breakable>();
      this.PredefinedParts = new List<string>();
      this.currentPartNames = new List<string>();
      this.fixDotClips = new PoolGameObjects<Animation>(this.FixDotTemplate);
      Debug.Log("LOAD FIX DB");
      Utils.loadSceneAdditive("DatabaseFix");
    }

    public bool Visible
    {
      get
      {
        return this.visible;
      }
    }

    private bool IsContentVisible
    {
      get
      {
        return this.Content.activeSelf;
      }
    }

    /// <summary>
    /// True only between ShowContent and HideContent: visible is set as soon as Show is called, but
    /// Content becomes active only when the transition reaches ShowContent.
    /// </summary>
    public bool IsVisibleFullscreen
    {
      get
      {
        return this.Visible && this.IsContentVisible;
      }
    }

    /// <summary>
    /// Resets per-session state and leaves the visible work to ShowContent, which the tooltip
    /// transition calls. The blocker object is enabled only when the fixTouchTrigger token has a
    /// value, and OnFixBlockerTouched fires that token.
    /// </summary>
    public void Show(Fixable fixable)
    {
      this.Fixable = fixable;
      this.visible = true;
      this.brokenPartCount = 0;
      this.debugInstaFix = false;
      Game.UI.Inventory.HoldingItem = null;
      this.seedmod = 0;
      this.blockedInputTimer = 0.0f;
      this._orderHelp = Game.State.HasToken("orderHelp");
      this._fixTouchTrigger = Game.State.GetToken("fixTouchTrigger");
      this.FixTouchBlocker.SetActive(!string.IsNullOrEmpty(this._fixTouchTrigger));
      Game.UI.Tooltips.ShowTransition(ShowContent, null, true);
    }

    /// <summary>
    /// Order matters: Generate must build and break the parts before LoadState, because saved paths
    /// are resolved under PartsContainer and saved states are applied on top of the fresh breakage.
    /// The forced UpdatePartStatusCount then draws the meter even when the count matches the reset
    /// value.
    /// </summary>
    private void ShowContent()
    {
      this.Content.SetActive(true);
      this.Generate();
      this.ToolGradeLabel.text = string.Format("T{0}", this.Fixable.Level);
      if (this.Fixable != null)
      {
        this.SaveDict = this.Fixable.SaveDataDict;
        this.LoadState();
        this.FixableFace.gameObject.SetActive(true);
        TextType.CharacterAudio audio = null;
        this.FixableFace.buildFace(this.Fixable.GetNick(), out audio, new List<string>()
        {
          "fixable"
        });
      }
      this.UpdatePartStatusCount(true);
      Game.Trigger("fix_" + this.Fixable.name + "_open", null, false, null);
    }

    public void Hide()
    {
      Game.UI.Tooltips.ShowTransition(HideContent, null, false);
    }

    /// <summary>
    /// Clears any item held on the cursor and the generated parts, so the next Show starts from an
    /// empty container.
    /// </summary>
    private void HideContent()
    {
      Game.UI.Cursor.ClearHoldingItem();
      this.PartsContainer.Clear();
      this.Content.SetActive(false);
      this.visible = false;
    }

    public int Level
    {
      get
      {
        return this.Fixable.Level;
      }
    }

    /// <summary>
    /// Tries up to 20 rounds. Each round clears the container, re-reads the comma-separated tags
    /// and the '|'-separated predefined parts, passes Seed plus seedmod to Utils.setRandomSeed,
    /// rebuilds the tree and breaks parts. A round is accepted when predefined parts exist or the
    /// highest broken tier reaches Fixable.Level. Otherwise seedmod rises and the next round runs.
    /// After 20 rejections the last layout stays.
    /// </summary>
    private void Generate()
    {
      this.brokenPartCount = 0;
      for (int index = 0; index < 20; ++index)
      {
        this.PartsContainer.Clear();
        this.partTags.Clear();
        this.currentPartNames.Clear();
        if (!string.IsNullOrEmpty(this.Fixable.Tags))
          this.partTags.AddRange(this.Fixable.Tags.Split(','));
        string seed = "";
        if (!string.IsNullOrEmpty(this.Fixable.Seed))
          seed = this.Fixable.Seed;
        // With Seed "rx" and seedmod 2 this gives "rx2". An empty or null Seed yields just the
        // digits.
        string fullSeed = seed + this.seedmod.ToString();
        Utils.setRandomSeed(fullSeed);
        Debug.Log(string.Format("FIX GENERATE ----- Fixable {0} level {1} GEN ROUND {2} seedmod {3} SEED {4}", this.Fixable.name, this.Level, index, this.seedmod, fullSeed));
        this.PredefinedParts.Clear();
        bool hasPredefinedParts = !string.IsNullOrEmpty(this.Fixable.PredefinedParts);
        if (hasPredefinedParts)
          this.PredefinedParts.AddRange(new List<string>(this.Fixable.PredefinedParts.Split('|')));
        this.PartsContainer.Generate(0, 0);
        this.parts.Clear();
        this.parts.AddRange(this.PartsContainer.GetComponentsInChildren<FixPart>());
        // Keeps only entries whose component and GameObject are non-null, and then drops the root
        // container, which GetComponentsInChildren also returns.
        this.parts = this.parts.FindAll(x =>
        {
          if (x != null)
            return x.gameObject != null;
          return false;
        });
        this.parts.Remove(this.PartsContainer);
        bool regenerate = false;
        UIFix.SolutionStats stats = new UIFix.SolutionStats();
        this.BreakParts(stats);
        this.powerPart = this.parts.Find(p => p.name.Contains("power"));
        if (!hasPredefinedParts && stats.HighestBrokenTier < this.Fixable.Level)
        {
          regenerate = true;
        }
        if (regenerate)
        {
          Debug.Log("REQUIRED " + this.Fixable.Level.ToString() + " GOT " + stats.HighestBrokenTier.ToString() + " REGEN *******************");
          ++this.seedmod;
        }
        else
        {
          Debug.Log("REQUIRED " + this.Fixable.Level.ToString() + " GOT " + stats.HighestBrokenTier.ToString() + " OK *******************");
          return;
        }
      }
    }

    /// <summary>
    /// Gathers one Breakable per command string on each part and on each FixBit below it, and keeps
    /// those whose tag tier the current Level allows. It breaks a random subset and records the
    /// highest tier among the item-requiring breaks. The first pick is always a true breakable when
    /// one exists, so a layout that has any yields at least one break that needs an item.
    /// </summary>
    private void BreakParts(UIFix.SolutionStats stats)
    {
      stats.HighestBrokenTier = -1;
      this._brokenPartCountDefault = 0;
      bool hasPredefinedParts = !string.IsNullOrEmpty(this.Fixable.PredefinedParts);
      List<UIFix.Breakable> breakables = new List<UIFix.Breakable>();
      for (int index = 0; index < this.parts.Count; ++index)
      {
        FixPart part = this.parts[index];
        for (int m = 0; m < part.m_Breakables.Count; ++m)
          breakables.Add(new UIFix.Breakable()
          {
            part = part,
            commands = part.m_Breakables[m],
            requiresItem = part.RequireItem
          });
        FixBit[] bits = part.GetComponentsInChildren<FixBit>();
        for (int bitIndex = 0; bitIndex < bits.Length; ++bitIndex)
          breakables.AddRange(bits[bitIndex].m_Breakables.ConvertAll<UIFix.Breakable>(x => new UIFix.Breakable()
          {
            part = part,
            bit = bits[bitIndex],
            commands = x,
            requiresItem = bits[bitIndex].RequireItem
          }));
      }
      List<UIFix.Breakable> allowedBreakables = breakables.FindAll(x => this.isBreakableAllowed(x.commands));
      float breakRatio = 0.5f;
      // About half the allowed breakables, slightly randomized: with 10 allowed the product falls
      // between 4.0 and 5.0, so 4 or 5 break. With predefined parts every allowed breakable breaks
      // instead.
      int breakCount = Mathf.CeilToInt(UnityEngine.Random.Range(0.8f, 1f) * breakRatio * allowedBreakables.Count);
      if (hasPredefinedParts)
        breakCount = allowedBreakables.Count;
      Debug.Log(this.name + " BREAK COUNT ====== " + breakCount.ToString() + " of " + allowedBreakables.Count.ToString());
      UIFix.Breakable breakable = null;
      FixPart highestPart = null;
      List<UIFix.Breakable> trueBreakables = allowedBreakables.FindAll(x => this.IsTrueBreakable(x));
      // Returning here leaves HighestBrokenTier at -1 and _brokenPartCountDefault at 0, so
      // Generate sees a tier below Level and retries.
      if (!hasPredefinedParts && trueBreakables.Count == 0)
        return;
      if (trueBreakables.Count > 0)
        breakable = Utils.randomItem<UIFix.Breakable>(trueBreakables);
      for (int index = 0; index < breakCount; ++index)
      {
        if (breakable == null)
          breakable = Utils.randomItem<UIFix.Breakable>(allowedBreakables);
        // Each pick is removed from the pool so the same breakable is never applied twice.
        // Afterwards breakable is set back to null so later picks are random from the remaining
        // pool.
        allowedBreakables.Remove(breakable);
        breakable.part.ApplyBreakable(breakable);
        this.broken.Add(breakable);
        // Only item-requiring breaks raise the tier, so a layout with only cosmetic breaks counts
        // as too easy for the Fixable's Level.
        if (breakable.part.m_Level > stats.HighestBrokenTier && this.IsTrueBreakable(breakable))
        {
          stats.HighestBrokenTier = breakable.part.m_Level;
          highestPart = breakable.part;
        }
        breakable = null;
      }
      this._brokenPartCountDefault = breakCount;
      Debug.Log("HIGHEST BROKEN TIER " + stats.HighestBrokenTier.ToString() + " part " + highestPart);
    }

    /// <summary>
    /// A breakable counts as true only if it requires an item and either targets a whole part or
    /// targets a bit that has some non-working state.
    /// </summary>
    private bool IsTrueBreakable(UIFix.Breakable breakable)
    {
      if (breakable.requiresItem)
        return breakable.bit == null || breakable.bit.HasAnyNonWorkingState();
      return false;
    }

    /// <summary>
    /// A command without '#' is always allowed. Otherwise the text before the first '#' is a tag
    /// whose tier, from Game.Data, must not exceed Level.
    /// </summary>
    private bool isBreakableAllowed(string breakable)
    {
      if (!breakable.Contains("#"))
        return true;
      return this.Level >= Game.Data.GetTagTier(breakable.Split('#')[0]);
    }

    /// <summary>
    /// Only leaf parts are checked. Non-leaf parts pass regardless, since their state is covered by
    /// their children.
    /// </summary>
    public bool AllWorks()
    {
      if (this.parts.TrueForAll(p =>
      {
        if (p.IsLeaf())
          return p.GetBrokenCount(true) == 0;
        return true;
      }))
        return true;
      return false;
    }

    /// <summary>
    /// Adds the item to the player first, then puts the returned Item on the cursor.
    /// </summary>
    public void HoldItem(string itemID)
    {
      Item holdingItem = Game.Player.AddItem(itemID, false);
      this.HoldItem(holdingItem);
    }

    /// <summary>
    /// Sets the inventory's held item and attaches a non-interactive, highlighted ItemUI under this
    /// object as the cursor's held visual.
    /// </summary>
    public void HoldItem(Item item)
    {
      Game.UI.Inventory.HoldingItem = item;
      ItemUI itemUi = Game.UI.Inventory.CreateItem(item, this.transform);
      Game.UI.Cursor.SetHoldingItem(itemUi.gameObject, true);
      itemUi.SetSpriteOffset();
      itemUi.SetInteractive(false, 0.0f);
      itemUi.SetForcedHighlight(true, false);
    }

    /// <summary>
    /// Samples the broken count and reacts to changes. A drop reports parts fixed and plays a sound
    /// whose parts_left is clamped to 0..7 (9 left sends 7). A move from nonzero to zero calls
    /// JustFinished. The meter is redrawn only on a change or when forced.
    /// </summary>
    private void UpdatePartStatusCount(bool forceRedraw = false)
    {
      bool wasFixed = this.brokenPartCount == 0;
      int previousCount = this.brokenPartCount;
      this.brokenPartCount = this.PartsContainer.GetBrokenCount(true);
      bool partFixed = this.brokenPartCount < previousCount;
      if (this.brokenPartCount != previousCount && this.Fixable != null)
      {
        int partsFixed = this._brokenPartCountDefault - this.brokenPartCount;
        this.Fixable.SetPartsFixed(partsFixed);
      }
      if (partFixed)
      {
        int partsLeft = Mathf.Clamp(this.brokenPartCount, 0, 7);
        Game.Audio.PlaySound("event:/ui/fix_part", new Dictionary<string, float>()
        {
          {
            "parts_left",
            partsLeft
          }
        });
      }
      bool isFixed = this.brokenPartCount == 0;
      if (wasFixed != isFixed && isFixed)
        this.JustFinished(true);
      if (previousCount == this.brokenPartCount && !forceRedraw)
        return;
      this.UpdateFixMeter();
    }

    /// <summary>
    /// Shows one dot per broken part, reusing pooled dots by index, and passes the count to hideAll
    /// for the rest.
    /// </summary>
    private void UpdateFixMeter()
    {
      int brokenPartCount = this.brokenPartCount;
      for (int index = 0; index < brokenPartCount; ++index)
      {
        Animation dot = this.fixDotClips.getItem(index);
        dot.gameObject.SetActive(true);
        GuiSelectable selectable = dot.GetComponentInChildren<GuiSelectable>();
        selectable.dataIndex = index;
        selectable.m_Caption = "fn_fix_meter_hint";
        dot.Play("fixDotBroken");
        selectable.onClicked = new GuiSelectable.DelegateOnAction(this.OnFixDotBrokenClicked);
      }
      this.fixDotClips.hideAll(brokenPartCount);
    }

    private void OnFixDotBrokenClicked(GuiSelectable selectable)
    {
      Game.Trigger("inspect_fix_point_broken", null, false, null);
    }

    /// <summary>
    /// Clears the cursor only when the held item has this id; the item is removed from the player
    /// in either case.
    /// </summary>
    public void RemoveItem(string itemID)
    {
      if (this.HoldingItem != null && this.HoldingItem.id == itemID)
      {
        Game.UI.Inventory.HoldingItem = null;
        Game.UI.Cursor.ClearHoldingItem();
      }
      Game.Player.RemoveItem(itemID);
    }

    /// <summary>
    /// Same as the id overload but matches the held item by reference.
    /// </summary>
    public void RemoveItem(Item item)
    {
      if (this.HoldingItem != null && this.HoldingItem == item)
      {
        Game.UI.Inventory.HoldingItem = null;
        Game.UI.Cursor.ClearHoldingItem();
      }
      Game.Player.RemoveItem(item);
    }

    public Item HoldingItem
    {
      get
      {
        return Game.UI.Inventory.HoldingItem;
      }
    }

    public void BlockInput(float delay)
    {
      this.blockedInputTimer = delay;
    }

    /// <summary>
    /// False while the inventory, a message or a director sequence is up, while player controls are
    /// disabled, during FixHelp, or until blockedInputTimer reaches 0.
    /// </summary>
    public bool IsInputActive
    {
      get
      {
        if (!Game.UI.Inventory.Visible && !Game.UI.Message.Visible && !Game.Director.IsSequenceRunning && Game.Player.ControlsEnabled && !this._fixHelpInProgress)
          return this.blockedInputTimer <= 0.0;
        return false;
      }
    }

    /// <summary>
    /// The missing-mindcart case takes precedence over the fixed or broken status. The nick is
    /// passed to the trigger as variable "A".
    /// </summary>
    public void StatusClicked()
    {
      bool isFixed = this.brokenPartCount == 0;
      string trigger = "mindstatus_fixed";
      if (this.Fixable.WasMindcartMissing())
        trigger = "missing_mindcart";
      else if (!isFixed)
        trigger = "mindstatus_broken";
      List<List<string>> vars = new List<List<string>>()
      {
        new List<string>()
        {
          "A",
          this.Fixable.GetNick()
        }
      };
      Game.Trigger(trigger, vars, false, null);
    }

    /// <summary>
    /// Always fires the grade trigger. For levels above 2 it also fires the region message unless
    /// the region_R3 token is held.
    /// </summary>
    public void ToolgradeClicked()
    {
      Game.Trigger("toolgrade_mark_" + this.Fixable.Level.ToString(), null, false, null);
      if (this.Fixable.Level <= 2)
        return;
      if (Game.State.HasToken("region_R3"))
        return;
      Game.Trigger("region_not_yet_visited", null, true, null);
    }

    /// <summary>
    /// Ignored during a director sequence. A non-empty closingFixTrigger token replaces the exit
    /// with that trigger, so the screen stays open and nothing is saved.
    /// </summary>
    public void ExitClicked()
    {
      if (Game.Director.IsSequenceRunning)
        return;
      string token = Game.State.GetToken(TokenClosingFixTrigger);
      if (!string.IsNullOrEmpty(token))
      {
        Game.Trigger(token, null, false, null);
        return;
      }
      this.Fixable.SaveState();
      this.Hide();
    }

    /// <summary>
    /// Does nothing until the content is shown and the transition has finished. Debug keys come
    /// first, then hints, the status poll, the face animation, and held-item cancel and breakage.
    /// </summary>
    private void Update()
    {
      if (!this.IsContentVisible || Game.UI.Tooltips.IsTransitionRunning)
        return;
      if (this.blockedInputTimer > 0.0)
        this.blockedInputTimer = Mathf.MoveTowards(this.blockedInputTimer, 0.0f, Time.deltaTime);
      // Debug R alone regenerates at once with the next seed, and Shift+R starts RegenCoroutine
      // instead.
      if (DebugMenu.DEBUG_KEYS && Input.GetKeyDown(KeyCode.R) && !Input.GetKey(KeyCode.RightShift))
      {
        ++this.seedmod;
        this.Generate();
      }
      if (DebugMenu.DEBUG_KEYS && Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.RightShift))
      {
        this.StartCoroutine(this.RegenCoroutine());
      }
      // Debug K sets the first broken bit to its first working state.
      if (DebugMenu.DEBUG_KEYS && Input.GetKeyDown(KeyCode.K))
      {
        Transform broken = this.PartsContainer.GetBroken();
        if (broken != null)
        {
          FixBit bit = broken.GetComponent<FixBit>();
          if (bit != null)
          {
            string name = bit.m_States.Find(x => x.working).name;
            bit.setState(name, true);
            Debug.Log("AUTOFIXING " + bit + " TO " + name);
          }
        }
      }
      if (DebugMenu.DEBUG_KEYS && Input.GetKeyDown(KeyCode.G))
        this.debugInstaFix = true;
      if (this.IsInputActive)
      {
        if (this._orderHelp)
        {
          Game.UI.Captions.AddControlHint(T.Fn("fn_fix_callrepairhint", "Repair", ref this._callrepairHint));
          if (this.IsInputActive && GameInput.GetButtonDown("Repair"))
            this.CallRepair();
        }
        if (this.HoldingItem != null)
          Game.UI.Captions.AddControlHint(T.Fn("fn_fix_unequiphint", "Cancel", ref this._unequipHint));
        Game.UI.Captions.AddControlHint(T.Fn("fn_fix_toolbaghint", "Inventory", ref this._toolbagHint));
      }
      if (this.IsInputActive && !Game.UI.Inventory.Visible && GameInput.GetButtonDown("Inventory"))
        Game.UI.Inventory.Show();
      this.UpdatePartStatusCount(false);
      bool isFixed = this.brokenPartCount == 0;
      string anim = "statusFaceFixed";
      if (!isFixed)
        anim = "statusFaceBroken";
      if (this.currentFaceAnimation != anim)
      {
        this.currentFaceAnimation = anim;
        this.FixableFaceAnimation.Stop();
        this.FixableFaceAnimation.Play(anim);
      }
      if (this.debugInstaFix)
      {
        this.debugInstaFix = false;
        this.JustFinished(true);
      }
      if (this.IsInputActive)
        Game.UI.Cursor.HandOrItem = true;
      // Cancel puts the held item back into the player's items if it is not there already, then
      // empties the cursor.
      if (this.HoldingItem != null && this.IsInputActive && GameInput.GetButtonDown("Cancel"))
      {
        if (!Game.Player.HasItem(this.HoldingItem))
          Game.Player.AddItem(this.HoldingItem, false, false);
        Game.UI.Inventory.HoldingItem = null;
        Game.UI.Cursor.ClearHoldingItem();
        Game.Audio.PlaySound("items/put_down");
      }
      if (this.HoldingItem != null && this.IsInputActive)
      {
        Game.UI.Cursor.Crosshair = true;
        // A completely broken held item is dropped from the cursor and removed from the player,
        // and the screen shows a warning with the item caption substituted for _ITEM_.
        if (this.HoldingItem.IsCompletelyBroken)
        {
          Item holdingItem = this.HoldingItem;
          Debug.Log("BROKEN " + holdingItem.id);
          Game.UI.Inventory.HoldingItem = null;
          Game.UI.Cursor.ClearHoldingItem();
          Game.Player.RemoveItem(holdingItem);
          string message = T.Fn("fn_fix_itembroken").Replace("_ITEM_", holdingItem.data.Caption);
          Game.UI.Status.Show(message, UIStatus.StatusType.Warning, false);
          this.PlayItemBreak();
          Game.Trigger("item_destroyed", null, false, null);
        }
      }
    }

    /// <summary>
    /// Fires the per-fixable finished trigger and notifies the Fixable. manual is false only when
    /// FixHelp completes the repair.
    /// </summary>
    private void JustFinished(bool manual = true)
    {
      Game.Trigger("fix_" + this.Fixable.name + "_finished", null, false, null);
      this.Fixable.OnJustFixed(manual);
    }

    public void PlayItemBreak()
    {
      GameObject effect = Utils.duplicate(this.ItemBreakEffect, null, false);
      effect.transform.position = Game.UI.Cursor.Cursor.transform.position;
      Game.Audio.PlaySound("items/item_destroyed");
      UnityEngine.Object.Destroy(effect, 3f);
    }

    /// <summary>
    /// The factionsJoined token picks both the music and the trigger. Choosing fix-it starts
    /// FixHelp from the trigger's callback, and the other option only clears the music.
    /// </summary>
    private void CallRepair()
    {
      bool joined = Game.State.HasToken("factionsJoined");
      Game.Director.music(joined ? "order_pirates" : "order");
      List<UIMessage.Option> options = new List<UIMessage.Option>();
      options.Add(new UIMessage.Option()
      {
        text = T.Fn("fn_fix_repairmenu_fixit"),
        action = () =>
        {
          if (joined)
            Game.Trigger("repair_start_joined", null, false, () => this.StartCoroutine(this.FixHelp(true)));
          else
            Game.Trigger("repair_start", null, false, () => this.StartCoroutine(this.FixHelp(false)));
        }
      });
      options.Add(new UIMessage.Option()
      {
        text = T.Fn("fn_fix_repairmenu_nevermind"),
        action = () => Game.Director.music("")
      });
      Game.UI.Message.Show("Abbot bot: " + T.Fn("fn_fix_repairmenu_prompt"), null, null, null, false, options, true);
    }

    /// <summary>
    /// Blocks input through _fixHelpInProgress for about 3 seconds while spawning short-lived
    /// animations. Each random delay of 0.2 to 0.5 seconds is added before its spawn, so between 6
    /// (all 0.5) and 15 (all 0.2) spawns occur. It then clears the music and completes the repair
    /// as non-manual.
    /// </summary>
    private IEnumerator FixHelp(bool factionsJoined = false)
    {
      this._fixHelpInProgress = true;
      GameObject fixEffect = Utils.duplicate(this.FixHelpEffect, this.FixHelpContainer.transform, true);
      float timer = 0.0f;
      while (timer < 3.0)
      {
        float delay = UnityEngine.Random.Range(0.2f, 0.5f);
        timer += delay;
        GameObject go = Utils.duplicate(Utils.randomItem<GameObject>(this.FixHelpAnimations), fixEffect.transform, true);
        go.transform.eulerAngles = Vector3.forward * UnityEngine.Random.Range(0, 360);
        // Integer Range(-1, 2) yields -1, 0 or 1, so each axis shifts by -60, 0 or 60 units.
        Vector2 offset = new Vector2(UnityEngine.Random.Range(-1, 2), UnityEngine.Random.Range(-1, 2)) * 60f;
        ((RectTransform) go.transform).anchoredPosition += offset;
        UnityEngine.Object.Destroy(go, 1.2f);
        yield return new WaitForSeconds(delay);
      }
      Game.Director.music("");
      UnityEngine.Object.Destroy(fixEffect);
      this.JustFinished(false);
      this._fixHelpInProgress = false;
    }

    /// <summary>
    /// Activates only the child whose name equals state and leaves children whose names start with
    /// "_" untouched. With children "on", "off" and "_frame" and state "on", "on" is shown, "off"
    /// is hidden and "_frame" keeps its state.
    /// </summary>
    public void SetState(Transform parent, string state)
    {
      for (int index = 0; index < parent.childCount; ++index)
      {
        string name = parent.GetChild(index).name;
        if (!name.StartsWith("_"))
          parent.GetChild(index).gameObject.SetActive(name == state);
      }
    }

    /// <summary>
    /// Each entry is loaded in its own try block, so one entry that throws is logged and skipped
    /// without stopping the rest.
    /// </summary>
    private void LoadState()
    {
      foreach (KeyValuePair<string, string> keyValuePair in this.SaveDict)
      {
        try
        {
          this.LoadElementState(keyValuePair.Key, keyValuePair.Value);
        }
        catch (Exception ex)
        {
          Debug.Log("Fixable load exception: " + ex.ToString());
        }
      }
    }

    /// <summary>
    /// The path uses '/' and is resolved under PartsContainer, the same base that SaveBitState
    /// uses. A FixBit takes precedence over FixTurningSlots, and an element with neither is
    /// ignored.
    /// </summary>
    private void LoadElementState(string path, string state)
    {
      Debug.Log("LOAD " + path + " " + state);
      string[] names = path.Split('/');
      Transform byPath = Utils.GetByPath(names, this.PartsContainer.transform);
      FixBit bit = byPath.GetComponent<FixBit>();
      if (bit != null)
      {
        bit.loadState(state);
      }
      else
      {
        FixTurningSlots turningSlots = byPath.GetComponent<FixTurningSlots>();
        if (turningSlots == null)
          return;
        turningSlots.LoadState(state);
      }
    }

    /// <summary>
    /// Stores the state under the element's path relative to PartsContainer, replacing any earlier
    /// value. Nothing is stored before ShowContent has taken SaveDict from the Fixable.
    /// </summary>
    public void SaveBitState(GameObject element, string state)
    {
      string path = Utils.GetPath(element.transform, this.PartsContainer.transform);
      if (this.SaveDict == null)
        return;
      if (this.SaveDict.ContainsKey(path))
        this.SaveDict[path] = state;
      else
        this.SaveDict.Add(path, state);
    }

    /// <summary>
    /// Power is on when the part whose name contains "power" has no broken children under
    /// GetBrokenCount(false). Without such a part it is off.
    /// </summary>
    public bool IsPowerOn()
    {
      if (this.powerPart != null)
        return this.powerPart.GetBrokenCount(false) == 0;
      return false;
    }

    /// <summary>
    /// Clones the effect whose name matches effectName at the bit's position and destroys it after
    /// 6 seconds.
    /// </summary>
    public void ShowParticles(FixBit fixBit, string effectName)
    {
      GameObject go = Utils.duplicate(this.Effects.Find(x => x.name == effectName), this.transform, false);
      go.transform.position = fixBit.transform.position;
      go.SetActive(true);
      UnityEngine.Object.Destroy(go, 6f);
    }

    public void OnFixBlockerTouched()
    {
      Game.Trigger(this._fixTouchTrigger, null, false, null);
    }

    /// <summary>
    /// Debug path bound to Shift+R. Each pass raises seedmod before Generate, so every layout uses
    /// a new seed, and waits 0.12 seconds between passes.
    /// </summary>
    private IEnumerator RegenCoroutine()
    {
      do
      {
        ++this.seedmod;
        this.Generate();
        yield return new WaitForSeconds(0.12f);
      }
      while (this.brokenPartCount != 0);
      Debug.LogError("ERROR !!!! NO BROKEN");
    }

    /// <summary>
    /// One way to break a part: the part, the bit when the command belongs to a FixBit (null for
    /// part-level commands), the command string used by isBreakableAllowed and ApplyBreakable, and
    /// whether an item is needed.
    /// </summary>
    [Serializable]
    public class Breakable {
      public FixPart part;
      public FixBit bit;
      public string commands;
      public bool requiresItem;
    }

    /// <summary>
    /// Result of one BreakParts run. HighestBrokenTier stays -1 when no true breakable was broken.
    /// </summary>
    private class SolutionStats
    {
      public int HighestBrokenTier;
    }
  }
}
