/*
 * Builds the in-game data browser from the player's progress: discovered items are grouped into
 * fixed categories, unlocked data points are attached to their own categories, and the result is
 * drawn as pooled category views. SetFilter is the single entry point that stores the active tag
 * filter, updates the filter buttons and calls UpdateNodes, which rebuilds every category and
 * selects the first point. Clicking a point builds a PointDetail on demand and hands it to
 * DataRenderer. Update then clears that point's notification after a short dwell and keeps the
 * selection marker on the marked view. The filter popup offers only tags the player has already
 * revealed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class UIData : UIGameMenuTab
	{
		public enum TextSize { Small, Medium, Large }

		/// <summary>
		/// View model for one tile in a category; ClickHandler and ClearNotificationHandler are
		/// closures bound when the category is built.
		/// </summary>
		public class Point
		{
			public Sprite Icon;
			public string Name;
			public string HoverName;
			public Color BackgroundColor;
			public bool ShowFrame;
			/// <summary>
			/// Left null when the point has no pending notification, so the detail dwell in Update
			/// has nothing to clear.
			/// </summary>
			public Action ClearNotificationHandler;
			public DataPointView View;
			public bool ShowTextAlways;
			
			public Action ClickHandler;
			public Action CloseClickHandler;
			/// <summary>
			/// -1 is the initial value; nothing in this class assigns it.
			/// </summary>
			public int Count = -1;
		}

		/// <summary>
		/// Id is matched against the "data_category_" text keys to decide display order and whether
		/// the category appears at all.
		/// </summary>
		public class Category
		{
			public string Id;
			public string DisplayName;
			public List<Point> Points;
		}

		/// <summary>
		/// Built fresh on each click; Paragraphs may contain plain text lines or strings prefixed
		/// with "play:" or "tags:".
		/// </summary>
		public class PointDetail
		{
			public string Name;
			public Sprite Sprite;
			public List<string> Paragraphs;
			public DataPointView PointView;
			public Action ClearNotificationHandler;
		}

		/// <summary>
		/// Global override: when set, every item, data point, stash and reward list is treated as
		/// discovered or identified.
		/// </summary>
		public static bool AllData;
		
		/// <summary>
		/// A data point counts as unlocked when the state holds this prefix followed by the point's
		/// guid.
		/// </summary>
		public const string TokenPrefixData = "data";
		public const string TokenPrefixFilter = "set_filter_";
		
	    [SerializeField] private GameObject CategoryTemplate;
	    
	    [SerializeField] private RectTransform MarkerContainer;
	    [SerializeField] private RectTransform Marker;
	    [SerializeField] private Image ExternalPlayFade;
		[SerializeField] private DataTextRenderer DataRenderer;
	    
	    [SerializeField] private GameObject DataContainer;
	    [SerializeField] private GameObject FilterButton;
	    [SerializeField] private GameObject AddFilterButton;
	    [SerializeField] private GameObject ClearFilterButton;
	    [SerializeField] private GameObject AddFilterPopup;
	    [SerializeField] private Button AddFilterTemplate;
	    [SerializeField] private TMP_Text FilterMessage;
	    
	    /// <summary>
	    /// Category views are reused across rebuilds: slot i of the pool shows the i-th category in
	    /// display order.
	    /// </summary>
	    private PoolGameObjects<DataCategoryView> _categories;

	    /// <summary>
	    /// Negative means no dwell is running; ShowPointDetail sets it to 0 to start timing.
	    /// </summary>
	    private float _detailTimer = -1f;
	    private PointDetail _detailData;
	    private List<DataCategoryView> _displayedCategories = new List<DataCategoryView>();
	    private DataPointView _markedPoint;
	    /// <summary>
	    /// Null or empty means no filter; IsPointDisplayed and GetItemsCategory both test it.
	    /// </summary>
	    private string _currentFilter;

	    private PoolGameObjects<Button> _filterSelectionButtons;
	    
	    /// <summary>
	    /// A filter requested by other code before Show runs; it is applied once and then reset to
	    /// null.
	    /// </summary>
	    public string ForceFilter { get; set; }

		/// <summary>
		/// Connects the renderer's "play" callback to PlayKnot and creates both pools from their
		/// templates before any SetFilter call needs them.
		/// </summary>
		private void Awake()
	    {
		    DataRenderer.PlayKnotCallback = PlayKnot;
		    _filterSelectionButtons = new PoolGameObjects<Button>(AddFilterTemplate);
		    _categories = new PoolGameObjects<DataCategoryView>(CategoryTemplate.GetComponent<DataCategoryView>());
	    }
	    
		private void Start()
		{
			Game.Director.OnTokenSet += OnTokenSet;
		}

		/// <summary>
		/// For the "selectToolsCategory" token, selects the first tile of the displayed "tools"
		/// category if one exists. Empty categories are removed before drawing, so a displayed
		/// category always has a Points[0].
		/// </summary>
		private void OnTokenSet(string token)
		{
			if (token != null && token == "selectToolsCategory")
			{
				_displayedCategories.Find((DataCategoryView x) => {
						return x.Data.Id == "tools";
					})?.Points[0].Select();
			}
		}
		
	    /// <summary>
	    /// Each opening closes the popup and rebuilds the whole view through SetFilter; the forced
	    /// filter therefore lasts for this opening only.
	    /// </summary>
	    public override void Show()
	    {
		    base.Show();
		    HideFilterPopup();
		    SetFilter(this.ForceFilter);
		    this.ForceFilter = null;
	    }
	    
	    /// <summary>
	    /// Each item lands in exactly one category, because every group is removed from allItems
	    /// before the next group is picked. Order of preference: tools, drop tiers 1 to 5, mindcart
	    /// tag, dreamtape tag, then misc.
	    /// </summary>
	    private void UpdateNodes()
	    {
		    List<Category> categories = new List<Category>();

		    // An item is eligible if it was ever obtained (a "got" token), is currently held, or
		    // AllData is on.
		    List<GameData.Item> allItems = Game.Data.Data.Items.FindAll((GameData.Item x) =>
		    {
			    return Game.State.HasToken("got" + x.id) || Game.Player.HasItem(x.id) || AllData;
		    });

		    // Tools are taken from the full item list, not from the discovered ones, so all three
		    // appear even when never obtained.
		    List<string> toolIDs = new List<string>() {"hammer", "screwdriver", "tape" };
		    List<GameData.Item> toolItems = Game.Data.Data.Items.FindAll((GameData.Item x) => toolIDs.Contains(x.id));
		    allItems.RemoveAll((GameData.Item x) => toolItems.Contains(x));
		    categories.Add(GetItemsCategory("tools", toolItems));

		    // An item with DropTier 3, for example, goes into "items_t3"; tiers outside 1 to 5
		    // continue to the tag checks.
		    for(int i = 1; i <= 5; i++)
		    {
			    List<GameData.Item> tierItems = allItems.FindAll((GameData.Item x) => x.DropTier == i);
			    allItems.RemoveAll((GameData.Item x) => tierItems.Contains(x));
			    categories.Add(GetItemsCategory($"items_t{i}", tierItems));
		    }

		    List<GameData.Item> mindcartItems = allItems.FindAll((GameData.Item x) => x.TagList.Contains("mindcart"));
		    allItems.RemoveAll((GameData.Item x) => mindcartItems.Contains(x));
		    categories.Add(GetItemsCategory("mindcarts", mindcartItems));

		    List<GameData.Item> dreamtapeItems = allItems.FindAll((GameData.Item x) => x.TagList.Contains("dreamtape"));
		    allItems.RemoveAll((GameData.Item x) => dreamtapeItems.Contains(x));
		    categories.Add(GetItemsCategory("dreamtapes", dreamtapeItems));
		    
		    // Whatever is left, including untagged and tier-0 items, falls into misc.
		    categories.Add(GetItemsCategory("misc", allItems));
		    
		    Category currentCategory = null;
		    // Only named points with an unlock token (or AllData) are considered; child points
		    // without a name are reached later through GetDataPoints.
		    List<GameData.DataPoint> points = Game.Data.Data.Points.FindAll((GameData.DataPoint x) => x.HasName && (Game.State.HasToken(TokenPrefixData + x.guid) || AllData));
		    foreach (GameData.DataPoint pointLine in points)
		    {
			    if (this.IsPointDisplayed(pointLine))
			    {
				    // A point whose category id matches no item category gets a new category that
				    // is created on first use and shared by later points with the same id.
				    currentCategory = categories.Find((Category x) => x.Id == pointLine.category);
				    if (currentCategory == null)
				    {
					    currentCategory = new Category()
					    {
						    Id = pointLine.category,
						    Points = new List<Point>()
					    };
					    categories.Add(currentCategory);
				    }
				    
				    Sprite icon = GetPointSprite(pointLine.guid);
				    Point point = null;
				    currentCategory.Points.Add(point = new Point()
				    {
					    Name = pointLine.DisplayName, 
					    HoverName = pointLine.DisplayName,
					    Icon = icon,
					    BackgroundColor = Color.gray,
				    });
				    
				    // The detail is fetched inside the click, so the text reflects the state at
				    // click time rather than at build time.
				    point.ClickHandler = delegate
				    {
					    this.OnDataPointClicked(point, () => this.GetDataDetail(pointLine.guid));
				    };
				    
				    // A pending notification for a point is the "*data" token; clearing it sets
				    // the same token with a leading "!".
				    string notificationToken = "*data" + pointLine.guid;
				    if (Game.State.HasToken(notificationToken))
				    {
					    point.ClearNotificationHandler = delegate()
					    {
						    Game.State.SetToken("!" + notificationToken);
						    this.AfterNotificationCleared();
					    };
				    }
			    }
		    }
		    
		    // Dropping empty categories matters here because a filter can empty every item
		    // category.
		    categories.RemoveAll((Category x) => x.Points.Count == 0);
		    
		    List<Category> orderedCategories = new List<Category>();
		    // Display order comes from the text entries. A category with no "data_category_" entry
		    // is not shown, even if it has points. For example, the key "data_category_tools"
		    // yields the id "tools".
		    IEnumerable<TextStrings.Entry> entries = Game.Text.GetAll("data_category_", TextStrings.Category.DataPoints);
		    foreach (TextStrings.Entry entry in entries)
		    {
			    string categoryId = entry.key.Replace("data_category_", "");
			    Category category = categories.Find((Category x) => x.Id == categoryId);
			    if (category != null)
			    {
				    orderedCategories.Add(category);
			    }
		    }
		    categories = orderedCategories;

		    // Reset before drawing, so an empty result leaves no marker on a view the pool may
		    // have hidden.
		    this._markedPoint = null;
		    this.DataContainer.SetActive(false);

		    this.DrawCategories(categories);

		    // The first tile of the first category becomes both the selected tile and the marked
		    // tile.
		    if (this._displayedCategories.Count > 0)
		    {
			    this.DataContainer.SetActive(true);
			    DataPointView firstPointView = this._displayedCategories[0].Points[0];
			    firstPointView.Select();
			    this._markedPoint = firstPointView;
		    }
		    
		    this.SetMarker(this._markedPoint);

		    // The no-match message only appears when a filter is active; SetFilter hides it before
		    // each rebuild.
		    if (!string.IsNullOrEmpty(_currentFilter) && categories.Count == 0)
		    {
			    FilterMessage.gameObject.SetActive(true);
			    string message = T.Fn("fn_data_nomatches");
			    // The text source writes line breaks as the two characters "/n", which are turned
			    // into real newlines here.
			    message = message.Replace("/n", "\n");
			    message = TextType.GetRichText(message);
			    FilterMessage.SetText(message);
		    }
	    }
	    
	    /// <summary>
	    /// Counts displayed tiles that still show an active notification and clears every
	    /// notification once that count, started at -1, reaches 0. For example, with exactly one
	    /// tile still active, remaining is -1 + 1 = 0.
	    /// </summary>
	    private void AfterNotificationCleared()
	    {
		    int remaining = -1;
		    for (int i = 0; i < this._displayedCategories.Count; i++)
		    {
			    int count = _displayedCategories[i].Points.FindAll((DataPointView x) => x.Notification.Active).Count;
			    remaining += count;
		    }
		    
		    if(remaining == 0)
		    {
			    Game.State.ClearAllNotifications();
		    }
	    }

	    /// <summary>
	    /// With a filter set, only region data points can pass, and only through tags the player
	    /// has revealed for that region. Non-region points are always hidden.
	    /// </summary>
	    private bool IsPointDisplayed(GameData.DataPoint p)
	    {
		    if (string.IsNullOrEmpty(_currentFilter))
			    return true;

		    if (GameData.RegionGuids.Contains(p.guid))
		    {
			    // A guid's position in RegionGuids gives the region, so index 0 is region 1.
			    int region = GameData.RegionGuids.IndexOf(p.guid) + 1;

			    if (Game.State.HasToken($"stashesRegion{region}") || UIData.AllData)
			    {
				    int stashTier = GameData.GetRegionStashTier(region);
				    if (Game.Data.GetItemsTags(stashTier).Contains(_currentFilter))
					    return true;
			    }
			    
			    if (Game.State.HasToken($"rewardsRegion{region}") || UIData.AllData)
			    {
				    int rewardTier = GameData.GetRegionRewardTier(region);
				    if (Game.Data.GetItemsTags(rewardTier).Contains(_currentFilter))
					    return true;
			    }

			    // RegionEffectSourceTags is indexed from 0 and only consulted for regions 1 to 3.
			    if (region < 4 && GameData.RegionEffectSourceTags[region - 1].Contains(_currentFilter))
				    return true;
		    }

		    return false;
	    }

	    /// <summary>
	    /// Runs the detail dwell. After 0.7 s on the same detail, the point's notification handler
	    /// runs and its forced notification flag is turned off, so a quick click-through leaves
	    /// notifications pending.
	    /// </summary>
	    private void Update()
	    {
		    if (_detailTimer >= 0)
		    {
			    _detailTimer += Time.deltaTime;

			    if (_detailTimer >= 0.7f)
			    {
				    _detailTimer = -1;

				    if (_detailData.ClearNotificationHandler != null)
				    {
					    _detailData.ClearNotificationHandler();
				    }

				    if (_detailData.PointView.Notification.Active)
				    {
					    _detailData.PointView.Notification.ForceActive = false;
				    }
			    }
		    }

		    // Scrolling is blocked while the filter popup is open.
		    this.ScrollingDisabled = AddFilterPopup.gameObject.activeSelf;
		    // Repositioning every frame keeps the marker on the marked tile as layout or scrolling
		    // moves it.
		    this.SetMarker(_markedPoint);
		}

	    /// <summary>
	    /// Returns null when the guid matches no data point.
	    /// </summary>
	    public static Sprite GetPointSprite(string point)
	    {
		    Sprite pointSprite = null;
		    GameData.DataPoint dataPoint = Game.Data.Data.Points.Find(x => x.guid == point);
		    if (dataPoint != null)
		    {
			    pointSprite = dataPoint.Icon;
		    }

		    // For this one point, the icon stays hidden until the state holds data for the second
		    // id.
		    if (point == "b66ea400" && !Game.State.HasData("74dbb3ef"))
		    {
			    pointSprite = null;
		    }

		    return pointSprite;
	    }
	    
		/// <summary>
		/// Builds one category from a pre-sorted item list. Under a filter, an item needs the tag
		/// and must be identified, unless AllData is on. The category may come back empty, and
		/// UpdateNodes then removes it.
		/// </summary>
		private Category GetItemsCategory(string categoryID, List<GameData.Item> items)
		{
			Category category = new Category()
			{
				Id = categoryID,
				Points = new List<Point>()
			};
			foreach (GameData.Item item in items)
			{
				if (string.IsNullOrEmpty(_currentFilter) || (item.TagList.Contains(_currentFilter) && (!item.IsMissingIdentification() || AllData)))
				{
					Action clearNotification = null;
					// The notification handler exists only while the "*item" token is pending;
					// when it runs, it sets the same token with a leading "!".
					if (Game.State.HasToken($"*item{item.id}"))
					{
						clearNotification = delegate
						{
							Game.State.SetToken($"!*item{item.id}");
							this.AfterNotificationCleared();
						};
					}
					
					Point point = null;
					category.Points.Add(point = new Point()
					{
						Name = Utils.Capitalize(item.Caption), 
						HoverName = Utils.Capitalize(item.Caption),
						Icon = item.FirstSprite,
						ShowFrame = false,
						BackgroundColor = new Color(1, 1, 1, 0.3f),
						ClearNotificationHandler = clearNotification
					});
					
					point.ClickHandler = delegate()
					{
						this.OnDataPointClicked(point, () => this.GetItemDetail(item.id));
					};
				}
			}
			return category;
		}

		/// <summary>
		/// Fills pool slots 0 to Count-1 in order and records them in _displayedCategories, which
		/// the selection code and notification counts read. hideAll is then given the number of
		/// slots in use.
		/// </summary>
		private void DrawCategories(List<Category> categories)
	    {
		    this._displayedCategories.Clear();
		    for (int i = 0; i < categories.Count; i++)
		    {
			    Category category = categories[i];
			    DataCategoryView view = this._categories.getItem(i);
			    view.gameObject.SetActive(true);
			    view.SetContent(category);
			    this._displayedCategories.Add(view);
		    }
		    this._categories.hideAll(categories.Count);
	    }

	    /// <summary>
	    /// Connects a clicked tile to the renderer. It builds the detail through the supplied
	    /// factory, then attaches the tile's view and notification handler so Update can clear them
	    /// after the dwell.
	    /// </summary>
	    private void OnDataPointClicked(Point pointData, Func<PointDetail> getDetailHandler)
	    {
		    Game.Audio.PlayUIHover();
		    DataPointView view = pointData.View;
		    PointDetail detail = getDetailHandler();
		    detail.ClearNotificationHandler = pointData.ClearNotificationHandler;
		    detail.PointView = view;
		    this.ShowPointDetail(view, detail);
	    }

	    /// <summary>
	    /// The paragraphs always start with the description and a stock line. For a count of 3,
	    /// "_COUNT_" in the stock text becomes "3".
	    /// </summary>
	    private PointDetail GetItemDetail(string itemId)
	    {
		    GameData.Item item = Game.Data.GetItemData(itemId);
		    int itemCount = Game.State.GetItemCount(itemId);
		    
		    PointDetail detail = new PointDetail
		    {
			    Name = Utils.Capitalize(item.Caption),
			    Sprite = item.FirstSprite,
			    Paragraphs = new List<string> { item.Description, T.Fn("fn_data_item_stock").Replace("_COUNT_", itemCount.ToString())}
		    };

		    // The "identifyOff" token suppresses both the unidentified note and the region lists.
		    bool isIdentificationSkillRemoved = Game.State.HasToken("identifyOff");
		    
		    bool isClassified = item.DropTier > 0 && !isIdentificationSkillRemoved;
		    bool isCurrentRegionClassified = item.DropTier > 0 && !isIdentificationSkillRemoved;

		    // Identified items show a "tags:" paragraph; unidentified items with a drop tier show
		    // the unidentified text; tier-0 items show neither.
		    if (Game.State.IsItemIdentified(itemId) || AllData) 
		    {
			    // Add tags
			    if (item.TagList.Count > 0)
				    detail.Paragraphs.Add("tags:" + string.Join(",", item.TagList));
			}
		    else if (isClassified)
		    {
			    detail.Paragraphs.Add(T.Fn("fn_data_props_unidentified"));
		    }

		    // Region lists are only added for items with a drop tier, and the list for each is
		    // masked by GetRegionList.
		    if (isCurrentRegionClassified)
		    {
			    List<int> stashRegions = item.GetStashRegions();
			    if (stashRegions.Count > 0)
			    {
				    string regionList = this.GetRegionList(stashRegions, "stashesRegion");
				    detail.Paragraphs.Add(T.Fn("fn_data_stashedin").Replace("_REGION_LIST_", regionList));
			    }

			    List<int> rewardRegions = item.GetRewardRegions();
			    if (rewardRegions.Count > 0)
			    {
				    string regionList = this.GetRegionList(rewardRegions, "rewardsRegion");
				    detail.Paragraphs.Add(T.Fn("fn_data_rewardin").Replace("_REGION_LIST_", regionList));
			    }
		    }
			   
		    return detail;
	    }

		/// <summary>
		/// Combines a named point with its unlocked children into one detail, then adds stash and
		/// reward sections when the guid is a region.
		/// </summary>
		private PointDetail GetDataDetail(string guid)
	    {
		    List<GameData.DataPoint> dataPoints = GetDataPoints(guid);
		    // The first named entry supplies the title and icon; children only add paragraphs.
		    GameData.DataPoint mainDataPoint = dataPoints.Find((GameData.DataPoint x) => x.HasName);
		    
		    PointDetail detail = new PointDetail
		    {
			    Name = mainDataPoint.DisplayName,
			    Sprite = GetPointSprite(mainDataPoint.guid)
		    };

		    detail.Paragraphs = GetPointsParagraphs(dataPoints);
			    
		    if (GameData.RegionGuids.Contains(guid))
		    {
			    int region = GameData.RegionGuids.IndexOf(guid) + 1;
			    AddRegionDetails(region, detail.Paragraphs);
		    }

		    return detail;
	    }

		/// <summary>
		/// Returns the point with this guid plus every point whose parent is this guid, keeping
		/// only unlocked ones unless allData is set.
		/// </summary>
		public static List<GameData.DataPoint> GetDataPoints(string guid, bool allData = false)
	    {
		    // The global AllData overrides the caller's argument.
		    if (AllData)
			    allData = true;

		    return Game.Data.Data.Points.FindAll(
			    (GameData.DataPoint x) => 
				    (
					    (x.guid == guid) || 
					    (x.parent == guid)
				    ) && 
				    (
					    Game.State.HasToken($"{TokenPrefixData}{x.guid}") ||
					    allData)
			    );
	    }

	    /// <summary>
	    /// Order of pointLines is kept. Points with a knot become one paragraph, "play:" + knot +
	    /// "|" + content, so the renderer can offer playback. Other content is split into one
	    /// paragraph per line.
	    /// </summary>
	    public static List<string> GetPointsParagraphs(List<GameData.DataPoint> pointLines)
	    {
		    List<string> paragraphs = new();
		    
		    foreach (GameData.DataPoint point in pointLines)
		    {
			    string content = point.GetContent();
			    if (!string.IsNullOrEmpty(point.knot))
			    {
				    paragraphs.Add("play:" + point.knot + "|" + content);
			    }
			    else
			    {
				    List<string> parts = new(content.Split('\n'));
				    paragraphs.AddRange(parts);
			    }
		    }
		    return paragraphs;
	    }

	    /// <summary>
	    /// Shared by GetDataDetail and other callers. Adds effect-source tags for regions 1 to 3,
	    /// then a stash section and a reward section, each either a formatted item list with its
	    /// tags or an "unknown" line if the region's token is missing.
	    /// </summary>
	    public static void AddRegionDetails(int region, List<string> paragraphs)
		{
			if (region < 4)
		    {
			    var tags = GameData.RegionEffectSourceTags[region - 1];
			    paragraphs.Add("tags:" + string.Join(",", tags));
		    }
		    
		    if (Game.State.HasToken($"stashesRegion{region}") || UIData.AllData)
		    {
			    int stashTier = GameData.GetRegionStashTier(region);
			    string itemList = Game.Data.GetFormattedItemList(stashTier);
			    paragraphs.Add(T.Fn("fn_data_stashes") +" \n" + itemList);

			    var tags = Game.Data.GetItemsTags(stashTier);
			    paragraphs.Add("tags:" + string.Join(",", tags));
		    }
		    else
		    {
			    paragraphs.Add(T.Fn("fn_data_stashesunknown"));
		    }

		    if (Game.State.HasToken($"rewardsRegion{region}") || UIData.AllData)
		    {
			    int rewardTier = GameData.GetRegionRewardTier(region);
			    string itemList = Game.Data.GetFormattedItemList(rewardTier);
			    paragraphs.Add(T.Fn("fn_data_rewards") + " \n " + itemList);

			    var tags = Game.Data.GetItemsTags(rewardTier);
			    paragraphs.Add("tags:" + string.Join(",", tags));
		    }
		    else
		    {
			    paragraphs.Add(T.Fn("fn_data_rewardsunknown"));
		    }
		}

	    /// <summary>
	    /// Formats region names, hiding the ones the player has no token for. Example: regions [1,
	    /// 3] with only "stashesRegion1" set gives "*Region1Name*, *???*" followed by the
	    /// ask-locals text.
	    /// </summary>
	    private string GetRegionList(List<int> regions, string tokenPrefix)
		{
			List<int> allowedRegions = regions.FindAll((int x) =>
				Game.State.HasToken(string.Format("{0}{1}", tokenPrefix, x)) || UIData.AllData);

			List<string> regionLine = regions.ConvertAll((int x) =>
				allowedRegions.Contains(x) ? "*" + RoomList.GetRegionName(x) + "*" : "*???*");

			string result = string.Join(", ", regionLine);
			// The hint is added when at least one region was masked.
			if (allowedRegions.Count < regions.Count)
			{
				result += " " + T.Fn("fn_data_asklocals");
			}
			return result;
		}

	    /// <summary>
	    /// A null view hides the marker. Otherwise the marker container is moved to the last
	    /// sibling so it draws above the category views.
	    /// </summary>
	    private void SetMarker(DataPointView pointView)
	    {
		    this._markedPoint = pointView;
		    this.MarkerContainer.gameObject.SetActive(this._markedPoint != null);
		    if (this._markedPoint != null)
		    {
			    this.Marker.transform.position = pointView.transform.position;
			    this.MarkerContainer.SetAsLastSibling();
		    }
	    }
	    
	    /// <summary>
	    /// Restarting the timer at 0 means a new click begins a fresh 0.7 s dwell for the new
	    /// detail.
	    /// </summary>
	    private void ShowPointDetail(DataPointView pointView, PointDetail data)
	    {
		    this.SetMarker(pointView);
		    this._detailTimer = 0;
		    this._detailData = data;
		    this.DataRenderer.ShowText(data.Name, data.Sprite, data.Paragraphs);
	    }

	    private void PlayKnot(string knot)
	    {
		    StartCoroutine(PlayKnotCoroutine(knot));
	    }

	    /// <summary>
	    /// Fades the overlay in over 1 s, triggers the knot and waits frame by frame until the
	    /// director's sequence finishes, then fades out over 0.5 s and deactivates the overlay.
	    /// </summary>
	    IEnumerator PlayKnotCoroutine(string knot)
	    {
		    Game.Audio.PlaySound("ui/boop");
		    this.ExternalPlayFade.gameObject.SetActive(true);
		    ExternalPlayFade.DOFade(1, 1);
		    Debug.Log("Play knot: "+ knot);

		    // Replays are reset before triggering, so the knot can play again after it has already
		    // run.
		    Game.Director.ResetReplays();// Allow replay for interactive objects 
		    Game.Trigger(knot);
		    while (Game.Director.IsSequenceRunning)
		    {
			    yield return new WaitForEndOfFrame();
		    }

		    this.ExternalPlayFade.DOFade(0, 0.5f).OnComplete(() => this.ExternalPlayFade.gameObject.SetActive(false));
	    }

	    #region Filters

	    public void OnAddFilterClicked()
	    {
		    Game.Audio.PlayUIHover();
		    ShowFilterPopup();
	    }
	    
	    public void OnClearFilterClicked()
	    {
		    Game.Audio.PlayUIHover();
		    this.SetFilter(null);
	    }

	    /// <summary>
	    /// The single place where the filter changes. It stores the filter, switches the buttons
	    /// between the add state and the filtered state, and rebuilds the nodes.
	    /// </summary>
	    private void SetFilter(string filter)
	    {
		    _currentFilter = filter;
		    
		    Debug.Log("FILTER " + filter);

		    FilterMessage.gameObject.SetActive(false);

		    if (string.IsNullOrEmpty(_currentFilter))
		    {
			    FilterButton.SetActive(false);
			    ClearFilterButton.SetActive(false);
			    AddFilterButton.SetActive(true);
		    }
		    else
		    {
			    FilterButton.SetActive(true);
			    FilterButton.GetComponentInChildren<TMP_Text>().SetText(Game.Data.GetTagCaption(filter));
			    ClearFilterButton.SetActive(true);
			    AddFilterButton.SetActive(false);
		    }
		    
		    UpdateNodes();

		    // The "set_filter_" trigger fires after the nodes are rebuilt, and only for a
		    // non-empty filter.
		    if(!string.IsNullOrEmpty(filter))
				Game.Trigger(TokenPrefixFilter + filter);
	    }

	    public void OnCloseFiltersClicked()
	    {
		    Game.Audio.PlayUIHover();
		    HideFilterPopup();
	    }
	    
	    private void HideFilterPopup()
	    {
		    AddFilterPopup.gameObject.SetActive(false);
		   
	    }

	    /// <summary>
	    /// Offers only tags the player can already know about: effect tags of regions 1 to 3 whose
	    /// data point is unlocked, plus the tags of items that are identified or belong to a
	    /// revealed stash or reward tier.
	    /// </summary>
	    private void ShowFilterPopup()
	    {
		    AddFilterPopup.gameObject.SetActive(true);
		    // Passing 0 resets the button pool before the buttons are refilled from index 0.
		    _filterSelectionButtons.hideAll(0);

		    HashSet<string> allTags = new HashSet<string>();
		    
		    List<int> allRevealedDropTiers = new List<int>();
		    
		    // Regions 1 to 4 are checked for stash and reward tiers; only regions 1 to 3 also have
		    // a guid and effect tags.
		    for(int region = 1; region < 5; region++)
		    {
			    if (Game.State.HasToken($"stashesRegion{region}") || UIData.AllData)
			    {
				    int stashTier = GameData.GetRegionStashTier(region);
				    allRevealedDropTiers.Add(stashTier);
			    }

			    if (Game.State.HasToken($"rewardsRegion{region}") || UIData.AllData)
			    {
				    int rewardTier = GameData.GetRegionRewardTier(region);
				    allRevealedDropTiers.Add(rewardTier);
			    }

			    if (region < 4)
			    {
				    var regionGuid = GameData.RegionGuids[region - 1];
				    if (Game.State.HasToken(TokenPrefixData + regionGuid) || UIData.AllData)
				    {
					    var regionTags = GameData.RegionEffectSourceTags[region - 1];
					    for (int i = 0; i < regionTags.Count; i++)
					    {
						    allTags.Add(regionTags[i]);
					    }
				    }
			    }
		    }
		    
		    for (int i = 0; i < Game.Data.Data.Items.Count; i++)
		    {
			    GameData.Item item = Game.Data.Data.Items[i];
			    if (!item.IsMissingIdentification() || allRevealedDropTiers.Contains(item.DropTier) || UIData.AllData)
			    {
				    for (int j = 0; j < item.TagList.Count; j++)
				    {
					    allTags.Add(item.TagList[j]);
				    }
			    }
		    }
		    
		    // The HashSet removes duplicate tags; sorting gives the buttons a stable order.
		    List<string> tags = new List<string>(allTags);
		    tags.Sort();

		    for (int i = 0; i < tags.Count; i++)
		    {
			    string tag = tags[i];
			    Button filterButton = _filterSelectionButtons.getItem(i);
			    filterButton.gameObject.SetActive(true);
			    // The caption drops "#", but the click handler passes the original tag to
			    // SetFilter.
			    filterButton.GetComponentInChildren<TMP_Text>().SetText(Game.Data.GetTagCaption(tag.Replace("#","")));
			    // Pooled buttons keep their old listeners, so these are cleared first to avoid one
			    // click setting several filters.
			    filterButton.onClick.RemoveAllListeners();
			    filterButton.onClick.AddListener(() =>
			    {
				    Game.Audio.PlayUIClick();
				    this.HideFilterPopup();
				    this.SetFilter(tag);
			    });
		    }
	    }

	    #endregion
    }
}
