/*
 * Draws the on-screen cursor each frame from requests made during that frame. Other code sets
 * HandOrItem, Crosshair, HoldCircle, HoldAnim and the viewport bounds, and LateUpdate consumes
 * them and then resets them, so each request must be renewed every frame. LateUpdate reads the
 * Rewired mouse position, clamps it, finds the hovered object through the input module's pointer
 * data and shows its caption. It also drives a hold-to-confirm circle that raises PendingHoldDone.
 * Update fires the hovered selectable's click callback, and SetHoldingItem attaches an item that
 * then follows the cursor.
 */
using System;
using Rewired;
using Rewired.Integration.UnityUI;
using Rewired.PlayerController;
using Rewired.UI;
using Rewired.Utils.Classes.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
public class UICursor : MonoBehaviour
{

    public Image          HandPointImage;
    public AnimatedSprite HandPointAnimation;
    [SerializeField] private RectTransform itemContainer;

    public RectTransform  Cursor;
    public RectTransform  Container;
    public TMP_Text       Label;
    public RectTransform  LabelPositionAbove;
    public RectTransform  LabelPositionBelow;
    public RectTransform  CursorCrosshair;
    public RectTransform  ContainerHoldCircle;
    public Image          FillHoldCircle;
    [SerializeField] private Material DataVixMaterial;

    public ItemUI HoldingItemUI => _holdingItemUI;
    /// <summary>
    /// Per-frame request that shows the hand, or the held item when one is set; LateUpdate resets
    /// it to false at the end of every frame.
    /// </summary>
    public bool                          HandOrItem                    { get; set; }
    public bool                          Crosshair                     { get; set; }
    /// <summary>
    /// Normalised bounds for the mouse movement area, 0 to 1 by default; LateUpdate writes them
    /// into PlayerMouse.movementArea and then restores the full range.
    /// </summary>
    public float                         ViewportMinX                  { get; set; }
    public float                         ViewportMaxX                  { get; set; }
    public float                         ViewportMinY                  { get; set; }
    public float                         ViewportMaxY                  { get; set; }
    /// <summary>
    /// Set each frame by callers that want the hold circle; LateUpdate clears it after use, and a
    /// change from DisplayedHoldingCircle restarts the hold state.
    /// </summary>
    public Transform                     HoldCircle                    { get; set; }
    public string                        HoldAnim                      { get; set; }

    /// <summary>
    /// Cursor position in screen pixels, read from the mouse source and clamped in LateUpdate.
    /// </summary>
    public Vector2       ScreenPosition;
    public bool          WasVisible     { get; set; }

    public GuiSelectable HoveredSelectable  { get; private set; }
    public GameObject    HoveredGameObject  { get; private set; }
    
    /// <summary>
    /// Fill level of the hold circle, from 0 to 1; it restarts at 0.1, so a visible circle is never
    /// completely empty.
    /// </summary>
    private float _holdTimer;
    /// <summary>
    /// Becomes true only on an Action press while a circle is shown, so a button that was already
    /// down when the circle appeared does not start filling it.
    /// </summary>
    private bool _holding;
    private GameObject _holdingItem;
    private ItemUI _holdingItemUI;
    private Transform _snapContainer;
    public  Transform    DisplayedHoldingCircle { get; private set; }
    /// <summary>
    /// Raised on the frame the timer first reaches 1; here it is cleared only when the displayed
    /// circle changes.
    /// </summary>
    public  bool         PendingHoldDone        { get; set; }

    
    /// <summary>
    /// Base Rewired absolute-to-relative sensitivity, multiplied by the user's cursor sensitivity
    /// each frame.
    /// </summary>
    private readonly float MouseAbsoluteToRelativeSensitivityDefault = 600;

    private void Awake()
    {
        // Gives the first LateUpdate a full 0..1 area instead of a zero-width one.
        ViewportMaxX = 1;
        ViewportMaxY = 1;
    }

    private void LateUpdate()
    {
        //Update cursor position
        bool showCursor = HandOrItem || Crosshair;
        if (showCursor != Cursor.gameObject.activeSelf)
        {
            Cursor.gameObject.SetActive(showCursor);
        }

        bool showHand = HandOrItem && _holdingItem == null;
        bool showCrosshair = Crosshair;
        HandPointImage.gameObject.SetActive(showHand);
        if (showHand)
        {
            bool needsDataVixMaterial = false;
            if (Game.Instance != null && Game.State != null && Game.State.GetToken("dress") == "datavix")
            {
                needsDataVixMaterial = true;
            }
            
            HandPointImage.material = needsDataVixMaterial ? DataVixMaterial : null;
            // With the dominant-hand setting off, the hand is mirrored by flipping the sign of its
            // x scale while keeping the magnitude, e.g. 1.2 becomes -1.2.
            float newScaleXsign = (!Game.Settings.GetSettingBool(Settings.Id.DominantHand)) ? -1f : 1f;
            if (newScaleXsign != Mathf.Sign(HandPointImage.transform.localScale.x))
            {
                var localScale = HandPointImage.transform.localScale;
                localScale.x = Mathf.Abs(localScale.x) * newScaleXsign;
                HandPointImage.transform.localScale = localScale;
            }

            if (GameInput.GetButtonDown("CursorClick"))
            {
                HandPointAnimation.Play("press");
            }
            if (GameInput.GetButtonUp("CursorClick"))
            {
                HandPointAnimation.Play("release");
            }
        }
        CursorCrosshair.gameObject.SetActive(showCrosshair);

        // The cast requires the active input module to be Rewired's standalone module; mouse
        // source 0 of player 0 supplies the position.
        var screenMouseSource = ((RewiredStandaloneInputModule)GameInput.Instance.eventSystem.currentInputModule)
            .GetMouseInputSource(0, 0);
        ScreenPosition = screenMouseSource.screenPosition;
        
        // The mouse stays enabled while the report form is shown, even when no cursor was
        // requested.
        bool enableMouse = showCursor || Game.IsReportFormShown;
        GameInput.Instance.PlayerMouse.enabled = enableMouse;
        if (enableMouse)
        {
            GameInput.Instance.PlayerMouse.xAxis.absoluteToRelativeSensitivity =
                MouseAbsoluteToRelativeSensitivityDefault * GameInput.Instance.CursorSensitivity;
            GameInput.Instance.PlayerMouse.yAxis.absoluteToRelativeSensitivity =
                MouseAbsoluteToRelativeSensitivityDefault * GameInput.Instance.CursorSensitivity;
        }

        ScreenPosition.x = Mathf.Clamp(ScreenPosition.x, 0, Screen.width);
        // Y is clamped from 5 rather than 0, so a reading of -20 becomes 5.
        ScreenPosition.y = Mathf.Clamp(ScreenPosition.y, 5, Screen.height);

        // Runs after clamping, so the held item follows the clamped position.
        if (_holdingItemUI != null)
        {
            UpdateHoldingItemPosition();
        }

        if (showCursor)
        {
            var captionString = string.Empty;

            var go = GetHoveredGameObject();
            HoveredGameObject = go;
            HoveredSelectable = null;
            if (go != null)
            {
                var hoveredSelectable = go.GetComponentInParent<GuiSelectable>();
                if (hoveredSelectable != null && hoveredSelectable.enabled)
                {
                    captionString    = hoveredSelectable.getCaptionString();
                    HoveredSelectable = hoveredSelectable;
                }
            }

            Cursor.anchoredPosition = Utils.screenToLocalUI(Container, ScreenPosition);
            if (!string.IsNullOrEmpty(captionString) && Game.SHOW_GUI)
            {
                Label.gameObject.SetActive(true);
                Label.text = captionString;
                // When the cursor's anchored y is below -35 (e.g. -50), the label moves to the
                // anchor above. It is reparented only when the side changes, and its offset is
                // then zeroed.
                bool labelAboveCursor = Cursor.anchoredPosition.y < -35f;
                if (labelAboveCursor != (Label.transform.parent == LabelPositionAbove.transform))
                {
                    Label.transform.SetParent(labelAboveCursor ? LabelPositionAbove.transform : LabelPositionBelow.transform);
                    Label.rectTransform.anchoredPosition = Vector2.zero;
                }
            }
            else
            {
                Label.gameObject.SetActive(false);
            }
        }
        else
        {
            HoveredSelectable = null;
        }

        //Logic for the hold circle
        if (HoldCircle != DisplayedHoldingCircle)
        {
            // A new circle target, or its removal, resets the hold state: a new target starts at
            // 0.1 fill, and removal clears both the timer and _holding.
            DisplayedHoldingCircle = HoldCircle;
            ContainerHoldCircle.gameObject.SetActive(HoldCircle != null);
            PendingHoldDone        = false;
            if (HoldCircle != null)
            {
                _holdTimer = 0.1f;
            }
            else
            {
                _holdTimer = 0f;
                _holding   = false;
            }
        }

        string holdAnim = null;
        if (HoldCircle != null)
        {
            if (GameInput.GetButtonDown("Action"))
                _holding = true;

            if (_holding && GameInput.GetButton("Action"))
            {
                float holdTime      = 0.8f;
                bool  wasCompleted = _holdTimer >= 1;
                // The timer advances by deltaTime/0.8 per frame, so from 0.1 it reaches 1 after
                // about 0.72 s of holding.
                _holdTimer = Mathf.MoveTowards(_holdTimer, 1f, Time.deltaTime / holdTime);
                holdAnim    = HoldAnim;
                // Checking wasCompleted makes PendingHoldDone rise only on the frame the timer
                // crosses 1, not on every frame it stays there.
                if (!wasCompleted && _holdTimer >= 1f)
                {
                    PendingHoldDone = true;
                }
            }
            else
            {
                // Releasing Action drops progress back to 0.1.
                _holding = false;
                _holdTimer = 0.1f;
            }

            FillHoldCircle.fillAmount = _holdTimer;
        }

        if (_holdingItemUI != null)
        {
            // holdAnim stays null unless Action is being held over a circle, so the item's hold
            // animation stops otherwise.
            _holdingItemUI.SetHoldAnim(holdAnim);
        }

        // Per-frame requests are cleared here, so callers must set them again next frame.
        HoldCircle = null;
        HoldAnim = null;
        
        // Rect is a struct, so the area is copied, edited and assigned back. For example,
        // ViewportMinX 0.2 and ViewportMaxX 0.8 give xMin 0.2 and width 0.6.
        var movementArea = GameInput.Instance.PlayerMouse.movementArea;
        movementArea.xMin = ViewportMinX;
        movementArea.width = ViewportMaxX - ViewportMinX;
        movementArea.yMin = ViewportMinY;
        movementArea.height = ViewportMaxY - ViewportMinY;
        GameInput.Instance.PlayerMouse.movementArea = movementArea;
        
        ViewportMinX      = 0;
        ViewportMinY      = 0;
        ViewportMaxX      = 1;
        ViewportMaxY      = 1;
        HandOrItem = false;
        Crosshair  = false;
        
        // Keeps last frame's visibility available after the request flags have been reset.
        WasVisible = showCursor;
    }

    /// <summary>
    /// Walks every player's pointer data in the Rewired module, looking for pointer id -1. Returns
    /// the first pointerEnter found, or null when nothing is hovered.
    /// </summary>
    private GameObject GetHoveredGameObject()
    {
        RewiredStandaloneInputModule standaloneInputModule =
            (RewiredStandaloneInputModule)GameInput.Instance.eventSystem.currentInputModule;

        var pointerId =-1;
        foreach (var kvp in standaloneInputModule.m_PlayerPointerData)
        {
            foreach (var d in kvp.Value)
            {
                if (d.TryGetValue(pointerId, out var pointerEventData))
                {
                    if (pointerEventData.pointerEnter != null)
                    {
                        return pointerEventData.pointerEnter;
                    }
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Writes the position both to the cached field and to PlayerMouse.
    /// </summary>
    public void SetScreenPosition(Vector2 position)
    {
        ScreenPosition                     = position;
        GameInput.Instance.PlayerMouse.screenPosition = ScreenPosition;
    }

    public void ClearHoldingItem()
    {
        SetHoldingItem(null);
    }

    /// <summary>
    /// Passing null without changeParent deactivates and destroys the current item; with
    /// changeParent the old item is left alive. A non-null item with changeParent is reparented
    /// under itemContainer.
    /// </summary>
    public void SetHoldingItem(GameObject item, bool changeParent = false)
    {
        if (_holdingItem != null && item == null && !changeParent)
        {
            _holdingItem.SetActive(false);
            Destroy(_holdingItem);
        }
        _holdingItem = item;
        _holdingItemUI = null;
        if (item != null)
        {
            _holdingItemUI = item.GetComponent<ItemUI>();
        }
        if (item != null && changeParent)
        {
            item.transform.SetParent(itemContainer);
        }
    }

    private void UpdateHoldingItemPosition()
    {
        // Items already parented under this cursor are left alone. Others are placed at
        // ScreenPosition in their parent's local space through the UI camera.
        if (!_holdingItem.transform.IsChildOf(transform))
        {
            var holding = (RectTransform)_holdingItemUI.transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)holding.parent, ScreenPosition,
                Game.Camera.UICamera, out var localPosition);
            holding.anchoredPosition = localPosition;
        }
    }
    
    /// <summary>
    /// With a gamepad, selects the hovered object in the event system; with the mouse, clears any
    /// selection.
    /// </summary>
    public void UpdateSelection()
    {
        GameObject currentHoveredObject = Game.UI.Cursor.HoveredGameObject;
        GameObject currentSelectedObject = GameInput.Instance.eventSystem.currentSelectedGameObject;

        // Update the selection based on the current state
        if (GameInput.IsUsingGamepad && currentHoveredObject != null && currentHoveredObject != currentSelectedObject)
        {
            GameInput.Instance.eventSystem.SetSelectedGameObject(
                currentHoveredObject); // Select the hovered object if using gamepad
        }

        if (!GameInput.IsUsingGamepad && currentSelectedObject != null)
        {
            GameInput.Instance.eventSystem.SetSelectedGameObject(null); // Clear selection if using mouse
        }
    }

    /// <summary>
    /// Update runs before LateUpdate, so the click goes to the HoveredSelectable found in the
    /// previous frame.
    /// </summary>
    private void Update()
    {
        //run click event
        if (HoveredSelectable != null && GameInput.GetButtonDown("CursorClick"))
        {
            if (HoveredSelectable.onClicked != null)
            {
                HoveredSelectable.onClicked(HoveredSelectable);
            }
        }
    }

    public void SetSnapContainer(Transform transform)
    {
        _snapContainer = transform;
    }

    public void SetNoSnap()
    {
        // Limits snapping to selectables beneath this cursor's own transform while it is active.
        _snapContainer = transform;
    }

    /// <summary>
    /// Finds the nearest snapping selectable whose SnapPoint lies within 60 units of the cursor in
    /// Container space. Unless Action is held, it moves from ScreenPosition toward that point at
    /// 300 units per second of unscaled time. This happens when movement is under 5 or points
    /// within 45 degrees of the target; otherwise the input position is returned.
    /// </summary>
    private Vector2 snapToSelectables(Vector2 screenPosition, Vector2 moveDirection)
    {
        float moveDirAngle = Utils.Vector2Angle(moveDirection);

        GuiSelectable[] selectables;
        if (_snapContainer != null && _snapContainer.gameObject.activeInHierarchy)
        {
            selectables = _snapContainer.GetComponentsInChildren<GuiSelectable>();
        }
        else
        {
            // Falls back to every selectable under Game.UI when no container is set or the
            // container is inactive.
            selectables = Game.UI.GetComponentsInChildren<GuiSelectable>();
        }
        GuiSelectable closest            = null;
        float         closestDist        = float.PositiveInfinity;
        float         snapSpeedUIPerSec  = 300;
        Vector2       closestPositionUI  = Vector2.zero;
        float         isFlickDistancePix = 60;

        var positionUI = Utils.screenToLocalUI(Container, screenPosition);
        for (int i = 0; i < selectables.Length; i++)
        {
            var selectable = selectables[i];
            if (selectable.m_Snap)
            {
                Vector2 selectablePositionUI = Utils.WorldToUIposition(selectable.SnapPoint.position, Container, Game.Camera.UICamera);
                float   dist                 = Vector2.Distance(selectablePositionUI, positionUI);
                if (dist < isFlickDistancePix && dist < closestDist)
                {
                    closestDist        = dist;
                    closest            = selectables[i];
                    closestPositionUI  = selectablePositionUI;
                }
            }
        }

        bool snapping = closest != null;

        if (snapping)
        {
            if (!GameInput.GetButton("Action"))
            {
                float dirToSelectableAngle = Utils.Vector2Angle(closestPositionUI - positionUI);
                float angleThreshold       = 45;
                if (moveDirection.magnitude < 5f || Mathf.Abs(Mathf.DeltaAngle(moveDirAngle, dirToSelectableAngle)) < angleThreshold)
                {
                    var   worldClosestPosition  = Utils.UItoScreen(closestPositionUI, Container);
                    float snapSpeed             = snapSpeedUIPerSec;
                    screenPosition = Vector2.MoveTowards(ScreenPosition, worldClosestPosition,
                        Time.unscaledDeltaTime * snapSpeed);
                }
            }
        }
        
        return screenPosition;
    }
}
}
