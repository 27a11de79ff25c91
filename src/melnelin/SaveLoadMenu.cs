/*
 * Drives the cassette-rack save and load screen. Show builds one tape per save slot under
 * duplicated slot objects, the player picks a tape up by clicking it, and moving it to the top
 * edge of the screen saves into or loads from that slot. Picking up and putting back go through
 * SetHolding, which owns _holdingTape and _activeSlot and keeps the cursor and ClickBlocker in
 * step with them. ManualSave and Load run as coroutines that set _processing, which stops Update
 * from reading input until it is cleared. Slots are laid out in pages that UpdatePageScroll slides
 * toward _pageIndex every frame.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class SaveLoadMenu : MonoBehaviour
    {
        /// <summary>
        /// Holds the single autosave tape as its first child; Show destroys and rebuilds that child
        /// on every call.
        /// </summary>
        public GameObject AutoSaveSlot;
        /// <summary>
        /// Inactive template duplicated once per manual slot.
        /// </summary>
        public GameObject ManualSlotTemplate;
        public GameObject CassetteDefaultPrefab;
        public GameObject ClickBlocker;
        [SerializeField]
        GameObject PageLeft, PageRight;
        [SerializeField]
        RectTransform PageScroll, RackScalable;

        public bool Visible { get { return gameObject.activeSelf; } }
        /// <summary>
        /// Width of one page in UI units, equal to three rack columns of 260 as sized in Show.
        /// </summary>
        const float PageStride = 780;
        /// <summary>
        /// True when opened for saving, false for loading; decides which slots are read-only and
        /// what dropping a tape does.
        /// </summary>
        bool _save;
        /// <summary>
        /// Manual slot objects only; the autosave slot is handled separately through AutoSaveSlot.
        /// </summary>
        List<GameObject> _slots = new List<GameObject>();
        /// <summary>
        /// First child of _activeSlot while a tape is picked up, otherwise null; most of Update
        /// branches on it.
        /// </summary>
        GameObject _holdingTape = null;
        GameObject _activeSlot = null;
        /// <summary>
        /// Set by ManualSave and Load so Update ignores input while a save or load is running.
        /// </summary>
        bool _processing = false;
        /// <summary>
        /// _pageCount is recomputed in Show; StepPage clamps _pageIndex to 0 through _pageCount -
        /// 1.
        /// </summary>
        int _pageIndex = 0, _pageCount = 2;

        void Awake()
        {
            // Keeps the template itself off screen; CreateSlot activates each copy.
            ManualSlotTemplate.SetActive(false);
        }

        public void Show(bool save)
        {
            // Activates first so the menu's Update resumes; the hint strings are rebuilt on every
            // Show.
            gameObject.SetActive(true);
            _save = save;
            _activeSlot = null;
            _hintPickup = T.UI("ui_saveload_pickup") + " _INPUT_CursorClick_";
            _hintDrop = T.UI("ui_saveload_drop") + " _INPUT_SaveTapeDrop_";
            _hintSelectSave = T.UI("ui_saveload_selectsave");
            _hintSave = T.UI("ui_saveload_savegame");
            _hintSelectLoad = T.UI("ui_saveload_selectload");
            _hintLoad = T.UI("ui_saveload_loadgame");
            _hintScroll = T.UI("ui_scroll") + " _INPUT_UI Scroll_";
            _hintClose = T.UI("ui_saveload_close") + " _INPUT_UI Screen Close_";
            _hintLoadFailed = T.UI("ui_saveload_loadfailed");

            //AutoSaveSlot
            bool hasAutosave = !string.IsNullOrEmpty(SaveGame.Autosave.NextScene);
            // The autosave slot only appears once the autosave has a scene to continue to.
            AutoSaveSlot.SetActive(hasAutosave);
            if (hasAutosave)
            {
                if (AutoSaveSlot.transform.childCount > 0)
                {
                    GameObject tape = AutoSaveSlot.transform.GetChild(0).gameObject;
                    // Deactivated before Destroy, which only takes effect at the end of the frame,
                    // so the old tape never shows next to the new one.
                    tape.SetActive(false);
                    Destroy(tape);
                }

                // In save mode the autosave is read-only: it gets no click listener and is shown
                // disabled; in load mode it can be picked up.
                bool disableAutosave = _save;
                Cassette cassette = CreateTape(SaveGame.Autosave, AutoSaveSlot, !disableAutosave, disableAutosave);
                string caption = SaveGame.GetAgoString(SaveGame.Autosave.Date);
                if (disableAutosave) { caption += "\n" + T.UI("ui_saveload_readonly"); }
                AutoSaveSlot.GetComponentInChildren<GuiSelectable>().m_Caption = caption;
            }
            UpdateSlots();
            // Adds 5 to the manual slot count and divides by 24 per page, rounding up: 10 slots
            // give ceil(15 / 24) = 1 page, 20 slots give ceil(25 / 24) = 2.
            _pageCount = Mathf.CeilToInt((5 + _slots.Count) / 24f);

            //Adjust scrollable container width
            Vector2 size = RackScalable.sizeDelta;
            // Width is three columns of 260 per page, never fewer than three columns: 2 pages give
            // 6 * 260 = 1560.
            size.x = _pageCount * 3;
            size.x = Mathf.Max(size.x, 3);
            size.x *= 260;
            RackScalable.sizeDelta = size;
        }

        void ClearSlots()
        {
            // Returns any held tape to its slot first, so _holdingTape never points into a slot
            // that is about to be destroyed.
            SetHolding();
            foreach (GameObject i in _slots)
            {
                // Hidden at once because Destroy is deferred to the end of the frame.
                i.SetActive(false);
                Destroy(i);
            }
            _slots.Clear();
        }

        void UpdateSlots()
        {
            ClearSlots();
            // Rebuilds from SaveGame.Slots in order, so slot names and page positions follow that
            // list.
            for (int i = 0; i < SaveGame.Slots.Count; i++)
            {
                SaveSlotData slot = SaveGame.Slots[i];
                if (slot == SaveGame.Autosave) { continue; } //This slot has a special position
                // Builtin saves are listed only when DebugMenu.BUILTIN_SAVES is set.
                if (slot.Builtin && !DebugMenu.BUILTIN_SAVES) { continue; }
                CreateSlot(slot);
            }
            if (_save)
            {
                // Save mode ends the list with an empty slot whose null data means saving to a new
                // slot.
                CreateSlot(null);
            }
        }

        void CreateSlot(SaveSlotData saveData)
        {
            GameObject slot = Utils.duplicate(ManualSlotTemplate, null);
            slot.SetActive(true);
            _slots.Add(slot);
            // Names are 1-based, matching the slot's position among the manual slots.
            slot.name = string.Format("Slot_{0}", _slots.Count);
            // The value goes to CreateTape's disabled argument: in save mode a slot holding a
            // builtin or titled save is shown disabled and read-only, while in load mode, and for
            // the empty new slot, it is false.
            bool clickable = _save && saveData != null && (saveData.Builtin || !string.IsNullOrEmpty(saveData.Title));
            CreateTape(saveData, slot, true, clickable);
        }

        Cassette CreateTape(SaveSlotData saveData, GameObject slot, bool allowClick, bool disabled)
        {
            GameObject prefab = null;
            // Null save data marks the empty new-save slot, which uses the first case in the
            // cassette data.
            bool newSlot = (saveData == null);

            CassetteCaseData caseData = null;
            if (newSlot)
            {
                caseData = Game.Assets.CassetteData.Data[0];
            }
            else
            {
                // Existing saves use the case whose SceneFileName matches the save's NextScene.
                caseData = Game.Assets.CassetteData.Data.Find(x => (x.SceneFileName == saveData.NextScene));
            }
            prefab = caseData.CasePrefab;
            // Falls back to CassetteDefaultPrefab when the chosen case defines no prefab.
            if (prefab == null) { prefab = CassetteDefaultPrefab; }

            // The tape becomes a child of the slot; SetHolding later finds it as the slot's first
            // child.
            GameObject cassetteObject = Utils.duplicate(prefab, slot.transform);
            Cassette cassette = cassetteObject.GetComponentInChildren<Cassette>();
            cassette.SetData(caseData, saveData);

            // Cleared first so a tape created without allowClick cannot be picked up.
            cassette.OnClickedListener = null;
            if (allowClick)
            {
                // Copied into a local so the listener keeps this slot.
                GameObject clickableSlot = slot;
                cassette.OnClickedListener = () => OnTapeSlotClicked(clickableSlot);
            }
            // Only real saves get a caption: how long ago they were saved, plus a read-only line
            // when disabled.
            if (saveData != null)
            {
                string caption = SaveGame.GetAgoString(saveData.Date);
                if (disabled)
                {
                    cassette.SetDisabled();
                    caption += "\n" + T.UI("ui_saveload_readonly");
                }
                slot.GetComponentInChildren<GuiSelectable>().m_Caption = caption;
            }
            return cassette;
        }

        void OnTapeSlotClicked(GameObject slot)
        {
            Game.Audio.PlaySound("items/cassette/tape_pick");
            SetHolding(slot);
        }

        /// <summary>
        /// Returns any held tape to the slot it came from, then picks up the tape in slot, or
        /// nothing when slot is null. putbackAnimate animates the return, and updateAfterPutback
        /// rebuilds all slots once that animation ends, which ManualSave uses so the list reflects
        /// the new save.
        /// </summary>
        void SetHolding(GameObject slot = null, bool putbackAnimate = false, bool updateAfterPutback = false)
        {
            if (_holdingTape != null)
            {
                GameObject holdingTape = _holdingTape;
                GameObject holdingSlot = _activeSlot;
                // Stops tweens still moving the tape before it is returned.
                holdingTape.transform.DOKill();
                Cassette cassette = holdingTape.GetComponent<Cassette>();
                if (putbackAnimate)
                {
                    DG.Tweening.Sequence seq = DOTween.Sequence();
                    System.Action callback = updateAfterPutback ? new System.Action(UpdateSlots) : null;
                    cassette.ReturnToSlot(holdingSlot, true, callback);
                }
                else
                {
                    // Without animation the tape snaps back to its slot's origin at once.
                    holdingTape.transform.localPosition = Vector3.zero;
                    cassette.ReturnToSlot(holdingSlot);
                }
                _holdingTape = null;
            }
            _activeSlot = slot;
            // ClickBlocker stays up while a tape is held.
            ClickBlocker.SetActive(_activeSlot != null);
            if (slot != null)
            {
                // Takes the slot's first child as the tape, as CreateTape arranges.
                _holdingTape = slot.transform.GetChild(0).gameObject;
                _holdingTape.GetComponentInChildren<Cassette>().ShowFull();
            }
            // The second argument is true only when nothing is held.
            Game.UI.Cursor.SetHoldingItem(_holdingTape, _holdingTape == null);
        }

        void UpdateScrollTooltips()
        {
            // Page arrows are hidden while a director sequence runs or a tape is held; left shows
            // only past the first page, right only before the last.
            bool allowed = !Game.Director.IsSequenceRunning && _holdingTape == null;
            bool showLeft = allowed && _pageIndex > 0;
            bool showRight = allowed && _pageIndex < _pageCount - 1;

            PageLeft.SetActive(showLeft);
            PageRight.SetActive(showRight);
        }

        /// <summary>
        /// Filled in Show; the pickup, drop, scroll and close hints carry an input token after
        /// their text, and _hintLoadFailed has _FILENAME_ replaced in Load.
        /// </summary>
        string _hintPickup, _hintDrop, _hintSelectSave, _hintSave, _hintSelectLoad, _hintLoad, _hintScroll, _hintClose, _hintLoadFailed;
        void Update()
        {
            // Page sliding and arrows update every frame, even while _processing blocks the input
            // below.
            UpdatePageScroll();
            UpdateScrollTooltips();
            //Navigation
            if (!_processing)
            {
                Game.UI.Cursor.HandOrItem = true;
                Game.UI.Cursor.SetNoSnap();
                //Left-right scroll
                if (_holdingTape == null)
                {
                    // Page keys only work with empty hands, so the rack cannot move under a held
                    // tape.
                    if (GameInput.GetButtonDown("TabPrevious"))
                    {
                        StepPage(-1);
                    }
                    if (GameInput.GetButtonDown("TabNext"))
                    {
                        StepPage(1);
                    }
                }
                //Show captions
                if (_holdingTape == null)
                {
                    Game.UI.Captions.AddControlHint(_hintPickup);
                }
                else
                {
                    Game.UI.Captions.AddControlHint(_hintDrop);
                }


                if (_save)
                {
                    if (_holdingTape == null)
                    {
                        Game.UI.Captions.SetEdgeLabel(_hintSelectSave, EdgeLabelType.Caption);
                    }
                    else
                    {
                        Game.UI.Captions.SetEdgeLabel(_hintSave, EdgeLabelType.Insert);
                    }
                }
                else
                {
                    if (_holdingTape == null)
                    {
                        Game.UI.Captions.SetEdgeLabel(_hintSelectLoad, EdgeLabelType.Caption);
                    }
                    else
                    {
                        Game.UI.Captions.SetEdgeLabel(_hintLoad, EdgeLabelType.Insert);
                    }
                }
                //Drop tape action
                float hoveringThreshold = 10;
                //See of mouse is hovering above ejectable area
                if (_holdingTape != null && Game.UI.Cursor.ScreenPosition.y > (Screen.height - hoveringThreshold))
                {
                    Game.Audio.PlaySound("items/cassette/tape_insert");
                    if (_save)
                    {
                        StartCoroutine(ManualSave());
                    }
                    else
                    {
                        StartCoroutine(Load());
                    }
                }
                // Mouse wheel paging applies only without a gamepad and with empty hands.
                if (_holdingTape == null && GameInput.IsUsingGamepad == false)
                {
                    UpdateMouseScroll();
                    Game.UI.Captions.AddControlHint(_hintScroll);
                }
                
                // Closing is offered only when no sequence or report form is up, the menu is
                // visible and no tape is held.
                if (!Game.Director.IsSequenceRunning && !Game.IsReportFormShown && Visible && _holdingTape == null)
                {
                    Game.UI.Captions.AddControlHint(_hintClose);
                    if (GameInput.GetButtonDown("UICancel"))
                    {
                        Hide();
                    }
                }

                // SaveTapeDrop puts the tape back in its slot with animation instead of using it.
                if (_holdingTape != null && GameInput.GetButtonDown("SaveTapeDrop"))
                {
                    Game.Audio.PlaySound("items/cassette/tape_put");
                    SetHolding(null, true);
                }
            }
        }

        public void Hide()
        {
            // Clears the cursor item before deactivating; a tape still held is then returned
            // without animation.
            Game.UI.Cursor.ClearHoldingItem();
            gameObject.SetActive(false);
            if (_holdingTape != null)
            {
                SetHolding();
            }
        }

        #region Actions
        /// <summary>
        /// Saves into the held tape's slot. Uses real-time waits, so it keeps running with the time
        /// scale at zero, and holds _processing for about two seconds in total.
        /// </summary>
        public IEnumerator ManualSave()
        {
            _processing = true;
            //First, we remove the inserted tape so it positions above the target slot
            Cassette holdingCassette = _holdingTape.GetComponentInChildren<Cassette>();
            // Hiding the tape shows it going into the deck during the one-second wait.
            _holdingTape.SetActive(false);
            yield return new WaitForSecondsRealtime(1);
            //Now save the game
            Game.Player.SaveTransform(true);
            Game.Director.Save();
            Game.State.SaveRoomData();
            // A tape with no Slot is the empty new-save slot, so it becomes a new save.
            if (holdingCassette.Slot != null)
            {
                Game.SaveGame.SaveToSlot(holdingCassette.Slot);
            }
            else
            {
                Game.SaveGame.SaveToNewSlot();
            }
            //Now put the tape back in the deck
            _holdingTape.SetActive(true);
            // Returns the tape with animation and rebuilds the slots afterwards so the list shows
            // the save just written.
            SetHolding(null, true, true);
            yield return new WaitForSecondsRealtime(0.5f);
            Game.UI.Status.Show(T.UI("ui_saveload_gamesaved"));
            yield return new WaitForSecondsRealtime(0.5f);
            _processing = false;
        }

        /// <summary>
        /// Fades to black over one second, then loads the held tape's slot. Unlike ManualSave it
        /// waits in scaled time, and the catch path clears _processing through CancelLoading.
        /// </summary>
        public IEnumerator Load()
        {
            _processing = true;
            //First, we remove the inserted tape so it positions above the target slot
            Cassette holdingCassette = _holdingTape.GetComponentInChildren<Cassette>();
            _holdingTape.SetActive(false);
            Game.UI.FadeBlackIn(1, null);
            yield return new WaitForSeconds(1);
            try
            {
                Game.SaveGame.LoadSlot(holdingCassette.Slot, true);
            }
            catch(System.Exception e)
            {
                // The failure text gets the slot's file name in place of _FILENAME_.
                string errorCaption = _hintLoadFailed.Replace("_FILENAME_", holdingCassette.Slot.FileName);
                Game.UI.Status.Show(errorCaption, UIStatus.StatusType.Warning);
                Debug.LogWarning("LOADING " + holdingCassette.Slot.FileName + " failed " + e);
                CancelLoading();
            }
        }

        /// <summary>
        /// Undoes the start of Load: input resumes, the tape reappears still held, and the black
        /// fades out in 0.1 seconds.
        /// </summary>
        void CancelLoading()
        {
            _processing = false;
            _holdingTape.SetActive(true);
            Game.UI.FadeBlackOut(0.1f, null);
        }

        /// <summary>
        /// Moves by step pages and clamps; with the default 0 it only re-clamps. With 2 pages,
        /// index 1 and step 1 gives 2, clamped to 1.
        /// </summary>
        public void StepPage(int step = 0)
        {
            _pageIndex += step;
            _pageIndex = Mathf.Clamp(_pageIndex, 0, _pageCount - 1);
        }

        void UpdatePageScroll()
        {
            // The target x is one PageStride further left per page; the move runs at five strides
            // per unscaled second, so one page takes 0.2 seconds.
            float pageRef = -_pageIndex * PageStride;
            Vector2 pos = PageScroll.anchoredPosition;
            pos.x = Mathf.MoveTowards(pos.x, pageRef, Time.unscaledDeltaTime * PageStride * 5);
            PageScroll.anchoredPosition = pos;
        }

        void UpdateMouseScroll()
        {
            float scroll = GameInput.GetScroll();
            const float threshold = 0.5f;
            // Mathf.RoundToInt rounds halves to even, so a scroll of 1 gives round(0.5) = 0 and no
            // step, 2 gives -1, one page back, and 3 gives -2, clamped to -1. Positive scroll
            // pages backward.
            int step = -Mathf.RoundToInt(scroll * threshold);
            step = Mathf.Clamp(step, -1, 1);
            if (step != 0)
            {
                StepPage(step);
            }
        }
        #endregion
    }
}
