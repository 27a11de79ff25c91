/*
 * Runs a food minigame screen: Show(string, FoodPoint) resets state and starts a transition that
 * calls the parameterless Show, which clones the named puzzle under Content and fires a start
 * event. Update then drives dragging, the cursor look and the bites. Dropping a consumable item
 * below the bottom edge of the screen runs the Consume coroutine, which counts the bite, refreshes
 * the pooled hunger clips and may show a secret line. Once no mandatory steps remain, Update
 * closes the screen after two seconds and HideContent fires the done event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace Melnelin
{
	public class UIFood: MonoBehaviour
	{
		public RectTransform m_ConsumableHint = null;
		public Image m_FoodTitleBackground;
		public Animation m_FoodTitleAnimation;
		public TMP_Text m_FoodTitle;

		public string FoodName { get; private set; }
		public GameObject Content = null;
		public Animation HungerPointTemplate = null;
		public bool pendingConsumed { get; set; } = false;
		public Item HoldingItem { get; set; } = null;
		public Sequence FoodSequence { get; set; } = null;


		private FoodItem m_Dragged = null;
		private Vector2 m_PendingTarget;
		private bool m_PickedConsumable = false;
		private bool m_Consumed = false;
		private bool visible = false;
		private bool consuming = false;
		private FoodPuzzle m_CurrentFood = null;
		public bool Visible { get { return visible; } }
		private FoodPoint foodPoint = null;
		private bool pendingStart = false;
		private bool pendingClose = false;
		private PoolGameObjects<Animation> hungerClips;
		private bool eatenAll = false;
		private int _foodStepsTotal = 0;
		private int _foodStepsCurrent = 0;
		private int pendingSecretSteps = -1;

		void Awake()
		{
			// Every hunger clip is taken from this pool, so HungerPointTemplate must be assigned
			// before Awake runs.
			hungerClips = new PoolGameObjects<Animation>(HungerPointTemplate);
		}

		public void Show(string foodName, FoodPoint foodPoint = null)
		{
			this.foodPoint = foodPoint;
			Game.UI.Cursor.ClearHoldingItem();
			this.Content.SetActive(false);
			this.FoodName = foodName;
			this.visible = true;
			eatenAll = false;
			// A value of -1 turns off the secret-line countdown until SetPendingSecretInterval is
			// called.
			pendingSecretSteps = -1;
			hungerClips.hideAll(0);
			HoldingItem = null;
			Debug.Log("FOOD "+name);
			// The parameterless Show overload is handed to the transition as its callback, so the
			// puzzle is built there rather than here.
			Game.UI.Tooltips.ShowTransition(Show, null, true);
		}


		public void Show()
		{
			Debug.Log("SHOW FOOD "+FoodName);
			Content.SetActive(true);

			// Each Show destroys the clone left by the previous meal, so only one puzzle copy
			// exists at a time.
			if(m_CurrentFood != null)
			{
				UnityEngine.Object.Destroy(m_CurrentFood.gameObject);
			}

            string botName = string.Empty;
            if(foodPoint != null)
            {
                if(foodPoint.Bot)
                {
                    botName = foodPoint.Bot.name;
                }else{
                    botName = foodPoint.BotName;
                }
            }
			// For example, FoodName "soup" fires "food_soup_start" with the single argument row
			// ["A", botName]. The name is empty when there is no food point.
			string eventStartName = "food_" + FoodName + "_start";
			List<List<string>> arg = new List<List<string>>(){
                new List<string>(){"A", botName}
            };
			Game.Trigger(eventStartName, arg);

			// This is read right after the trigger, so it captures the sequence current once the
			// start event has fired. Update later ignores frames while a different sequence runs.
			FoodSequence = Game.Director.currentSequence;
			Debug.Log("STARTED FOOD SEQUENCE "+FoodSequence);
			pendingClose = false;
			Game.UI.Food.HoldingItem = null;
			m_ConsumableHint.gameObject.SetActive(false);

			// Content needs a child named exactly FoodName to act as the template. The template is
			// cloned so the original stays unchanged for later meals.
			GameObject originalFoodPuz = Content.transform.Find(FoodName).gameObject;
			GameObject copyGoPuz = Instantiate(originalFoodPuz);
			copyGoPuz.transform.SetParent(Content.transform);
			copyGoPuz.transform.SetSiblingIndex(1);
			copyGoPuz.transform.position = originalFoodPuz.transform.position;
			copyGoPuz.transform.localScale = originalFoodPuz.transform.localScale;
			copyGoPuz.SetActive(true);

			m_CurrentFood = copyGoPuz.GetComponent<FoodPuzzle>();
			if(m_CurrentFood.m_DropMark != null)
			{
				m_CurrentFood.m_DropMark.gameObject.SetActive(false);
			}

			pendingConsumed = false;
			pendingStart = false;
			if(m_CurrentFood.m_AllowIntro)
			{
				m_FoodTitleAnimation.gameObject.SetActive(true);
				string title = T.Obj(m_CurrentFood.m_Title);
				string subtitle = T.Obj(m_CurrentFood.m_SubTitle);
				// The subtitle goes on a second line at half size using TMP rich-text tags.
				m_FoodTitle.SetText(title.ToUpper()+"\n<size=50%>"+subtitle.ToUpper()+"</size>");
				Color bgColor = m_CurrentFood.m_Color;
				// The background takes the puzzle's color but keeps its own alpha: a red (1,0,0,1)
				// over an alpha of 0.6 becomes (1,0,0,0.6).
				bgColor.a = m_FoodTitleBackground.color.a;
				m_FoodTitleBackground.color = bgColor;
				m_FoodTitleAnimation.Play();
				// OnFoodStarted is postponed until Update sees that the title animation has
				// stopped.
				pendingStart = true;
				return;
			}
			m_FoodTitleAnimation.gameObject.SetActive(false);
			OnFoodStarted();
		}

		public bool IsVisibleFullscreen
		{
			get
			{
				if(Visible && !Game.UI.Tooltips.IsTransitionRunning)
				{
					return true;
				}
				return false;
			}
		}

		private RectTransform dragContainer
		{
			get
			{
				return m_CurrentFood.m_DragContainer;
			}
		}

		public void startDrag(FoodItem item, bool template)
		{	
			if(template)
			{
				// A template is cloned and the copy is dragged, so the template stays in place.
				GameObject newItem = GameObject.Instantiate(item.gameObject);
				
				newItem.name = item.name;
				item = newItem.GetComponent<FoodItem>();
				newItem.SetActive(true);
			}

			item.transform.SetParent(dragContainer);
			item.rectTransform.anchoredPosition = Utils.screenToLocalUI(dragContainer, Game.UI.Cursor.ScreenPosition);
			item.rectTransform.localScale = new Vector3(1.0f,1.0f,1.0f);
			m_Dragged = item;

			// An index past the end puts the item last among its siblings, so it draws on top.
			m_Dragged.transform.SetSiblingIndex(10000);

			Collider2D itemCollider = m_Dragged.GetComponent<Collider2D>();
			Image itemImage = item.GetComponent<Image>();
			if(itemImage != null)
			{
				// Raycasts and the collider are turned off so the held item does not block picks
				// on what lies under the cursor.
				itemImage.raycastTarget = false;
			}
			if(itemCollider != null)
			{
				itemCollider.enabled = false;
			}

			if(m_CurrentFood.m_DropMark != null)
			{
				if(!template)
				{
					// Only an existing item gets a drop mark at its starting point.
					// stopDrag(false) sends the item back to that mark.
					m_CurrentFood.m_DropMark.transform.position = m_Dragged.transform.position;
					m_CurrentFood.m_DropMark.gameObject.SetActive(true);
				}else{
					m_CurrentFood.m_DropMark.gameObject.SetActive(false);
				}
			}
		}

		public void stopDrag(bool destroy)
		{
			if(destroy)
			{
				Debug.Log("DESTROY "+m_Dragged);
				UnityEngine.Object.Destroy(m_Dragged.gameObject);
			}else{
				// Without destroy, this branch relies on a drop mark existing and on the item
				// carrying a Collider2D.
				m_Dragged.transform.position = m_CurrentFood.m_DropMark.transform.position;
				m_Dragged.GetComponent<Collider2D>().enabled = true;
				Image itemImage = m_Dragged.GetComponent<Image>();
				if(itemImage != null)
				{
					itemImage.raycastTarget = true;
				}
			}
			m_Dragged = null;

			if(m_CurrentFood.m_DropMark != null)
			{
				m_CurrentFood.m_DropMark.gameObject.SetActive(false);
			}
		}

		public bool isDraggingFoodOrItem
		{
			get
			{
				return isDraggingFood || Game.UI.Food.HoldingItem != null;
			}
		}


		public bool isDraggingFood
		{
			get
			{
				return m_Dragged != null;
			}
		}

		public FoodItem dragged
		{
			get
			{
				return m_Dragged ;
			}
		}

		/// <summary>
		/// Adds up m_Steps over the enabled mandatory FoodContainer components below this object.
		/// Containers with Mandatory false never count.
		/// </summary>
		private int GetHungerMeter()
		{
			int total = 0;
			FoodContainer[] containers = this.gameObject.GetComponentsInChildren<FoodContainer>();
			for(int i = 0; i < containers.Length; i++)
			{
				if(containers[i].Mandatory)
				{
					total += containers[i].m_Steps;
				}
			}
			return total;
		}

		public bool interactionEnabled
		{
			get
			{	
				return true;
			}
		}

		void Update()
		{
			if(!Content.activeSelf)
			{
				return;
			}

			// The whole screen freezes while the inventory is open or while a sequence other than
			// the food's own is running.
			if(Game.UI.Inventory.Visible || (Game.Director.IsSequenceRunning && Game.Director.currentSequence != FoodSequence))
			{
				return;
			}

			if(!m_FoodTitleAnimation.isPlaying && !consuming && !Game.UI.Inventory.Visible)
			{
				if(dragged != null)
				{
					Game.UI.Cursor.Crosshair = true;
				}else{
					Game.UI.Cursor.HandOrItem = true;
					if(Game.UI.Food.HoldingItem != null)
					{
						Game.UI.Cursor.Crosshair = true;
					}
				}
			}

			if(m_FoodTitleAnimation.isPlaying)
			{
				return;
			}

			// This runs the intro step postponed by Show once the title animation is over.
			if(pendingStart)
			{
				OnFoodStarted();
				pendingStart = false;
			}

			if(!pendingClose && !consuming && m_Dragged != null)
			{
				Vector2 target = Vector2.zero;
				Vector2 pos = Game.UI.Cursor.ScreenPosition;
	
				target = Utils.screenToLocalUI(dragContainer, pos);

				float startY = 10.0f;
				// The bite zone is the bottom 10 pixels of the screen. Consume sets consuming
				// before its first yield, so the !consuming guard keeps it from starting twice.
				if(pos.y < startY && m_Dragged.m_Consumable)
				{
					if(!m_Consumed)
					{
						m_Consumed = true;
						m_ConsumableHint.gameObject.SetActive(false);
					}
					StartCoroutine(Consume());
				}
					
				if(m_Dragged != null)
				{
					m_Dragged.rectTransform.anchoredPosition = target;
				}
			}

			// The hint is shown the first time a consumable is picked up and hidden on the first
			// bite. Show resets neither flag.
			if(!m_PickedConsumable && dragged != null && dragged.m_Consumable)
			{
				m_PickedConsumable = true;
				m_ConsumableHint.gameObject.SetActive(true);
			}

			if(eatenAll)
			{
				if(!isDraggingFood || !dragged.m_Consumable)
				{
					// The close waits until the player is no longer holding a consumable.
					// pendingClose makes sure only one DelayedClose starts.
					if(!pendingClose)
					{
						pendingClose = true;
						StartCoroutine(DelayedClose());
					}
				}
			}
		}

		IEnumerator DelayedClose()
		{
			yield return new WaitForSeconds(2);
			this.Hide();
		}

		public void SetPendingSecretInterval(int interval)
		{
			// The integer Random.Range leaves out the upper bound, so an interval of 3 gives 0, 1
			// or 2.
			pendingSecretSteps = Random.Range(0, interval);
		}

		void OnFoodStarted()
		{
			UpdateHungerMeter();
			// The total is fixed at the start, so bite progress is measured against the amount of
			// food at the start.
			_foodStepsTotal = GetHungerMeter();
			_foodStepsCurrent = 0;
		}

		void UpdateHungerMeter()
		{
			int steps = GetHungerMeter();
			// When no mandatory steps are left, the meal counts as finished and Update closes the
			// screen.
			eatenAll = steps == 0;
			for(int i = 0; i < steps; i++)
			{
				Animation clip = hungerClips.getItem(i);
				clip.gameObject.SetActive(true);
				GuiSelectable selectable = clip.GetComponentInChildren<GuiSelectable>();
				selectable.dataIndex = i;
				selectable.onClicked = OnHungerClicked;
			}
			// The clips in use are counted from index 0, so clip i always stands for step i.
			hungerClips.hideAll(steps);
		}

		void OnHungerClicked(GuiSelectable selectable)
		{
			if(Game.UI.Message.Visible)
			{
				Game.UI.Message.SetRead();
			}

			if(Game.State.HasToken("hungerPointDeny"))
			{
				Game.Trigger("inspect_hunger_point_deny");
				return;
			}

			Game.Trigger("inspect_hunger_point");
		}

		IEnumerator Consume()
		{
			consuming = true;
			pendingConsumed = false;
			// The eaten item is pulled toward a point centred horizontally and 130 pixels below
			// the bottom of the screen, at 200 units per second.
			Vector2 target = Utils.screenToLocalUI(dragContainer, new Vector2(Screen.width/2.0f, -130f));
			Vector2 pos;
			while(true)
			{
				pos = Vector2.MoveTowards(m_Dragged.rectTransform.anchoredPosition, target, Time.deltaTime*200);
				m_Dragged.rectTransform.anchoredPosition  = pos;
				Game.UI.Cursor.ViewportMinY = 0.2f;
				// The loop ends only when the item is within 5 units and the cursor has moved back
				// above the 10-pixel bite zone.
				if(Vector2.Distance(m_Dragged.rectTransform.anchoredPosition, target) < (5.0) && Game.UI.Cursor.ScreenPosition.y > 10)
				{
					break;
				}
				yield return new WaitForEndOfFrame();
			}

			// Since && binds tighter than ||, particles play when there is no container or when
			// the container's consume() returns true.
			if(m_Dragged.m_Container != null && m_Dragged.m_Container.consume() || m_Dragged.m_Container == null)
			{
				m_Dragged.m_EatParticles.Stop();
				m_Dragged.m_EatParticles.Play();
			}
			_foodStepsCurrent++;
			// For example, with 4 total steps the second bite plays the eat sound at pitch 0.5.
			float progress =  (float)_foodStepsCurrent / _foodStepsTotal;
			Game.Audio.PlaySound(m_Dragged.m_EatSound, new Dictionary<string, float>(){{"Pitch", progress}});
			UpdateHungerMeter();

			if(m_Dragged.m_DestroyOnConsumed)
			{
				FoodItem item = m_Dragged.m_AfterEatItem;
				Vector2 itemPos = m_Dragged.rectTransform.anchoredPosition;

				// The eaten item is destroyed. Its m_AfterEatItem, if any, is cloned and dragged
				// from the same spot, as with a half-eaten leftover.
				stopDrag(true);
				if(item != null)
				{
					startDrag(item, true);
					m_Dragged.rectTransform.anchoredPosition = itemPos;
				}
			}

			if(Game.UI.Message.Visible)
			{
				Game.UI.Message.SetRead();
			}

			if(isDraggingFood)
			{
				// The leftover item glides back to the cursor at 800 units per second until it is
				// within 5 units.
				while(true)
				{
					target = Utils.screenToLocalUI(dragContainer, Game.UI.Cursor.ScreenPosition);
					pos = Vector2.MoveTowards(m_Dragged.rectTransform.anchoredPosition, target, Time.deltaTime*800);
					m_Dragged.rectTransform.anchoredPosition = pos;
					Game.UI.Cursor.ViewportMinY = 0.2f;
					if(Vector2.Distance(m_Dragged.rectTransform.anchoredPosition, target) < (5.0))
					{
						break;
					}
					yield return new WaitForEndOfFrame();
				}
				Game.UI.Cursor.ViewportMinY = 0.2f;
			}

			if(pendingSecretSteps > 0)
			{
				pendingSecretSteps--;
			}

			// A countdown of 0 or 1 fires on the first bite, and 2 fires on the second. Showing
			// the line leaves pendingConsumed false for that bite.
			if(foodPoint != null && pendingSecretSteps == 0)
			{
				pendingSecretSteps = -1;
				string line = foodPoint.GetSecretLine();
				Game.UI.Message.Show(line, null, null, null, true, null, true);
			}else{
				pendingConsumed = true;
			}

			consuming = false;
		}

		public void Hide()
		{
			Game.UI.Tooltips.ShowTransition(HideContent, null, false);
		}

		void HideContent()
		{
			Game.UI.Cursor.ClearHoldingItem();
			Content.SetActive(false);
			visible = false;
			// This event mirrors the start event fired in Show, for example "food_soup_done".
			Game.Trigger("food_" + FoodName + "_done");
		}
	}
}
