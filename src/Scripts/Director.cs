/*
 * Loads Ink story sequences in Awake (quests, common inks, replays and tapes) and routes string
 * trigger ids to the first loaded sequence that has a matching knot. Trigger searches in a fixed
 * priority order: the playing tape or else the current quest, then the current room's sequence,
 * the room list's sequences, commons and replays. Update counts down the wait timer, times the
 * current sequence, and, only while no sequence is current, runs queued triggers one per frame or
 * fires the pending read callback. setStoryHandlers binds external functions on an Ink Story so
 * script can drive entities, animations, rooms, items and tokens. The set function sends some
 * tokens to game systems and stores the rest in Game.State, and Save persists every registered
 * sequence.
 */
using System;
using Ink.Runtime;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;
using Newtonsoft.Json;

namespace Melnelin
{
    public class Director : MonoBehaviour
    {
        /// <summary>
        /// Token names that setToken acts on directly instead of storing them in Game.State.
        /// </summary>
        private const string TokenInteractOff = "interactOff";
        private const string TokenInteractOn = "interactOn";
        private const string TokenMapMarker = "mapMarker";
        
        
		/// <summary>
		/// Each asset becomes a Sequence in Awake; Trigger searches these after every room sequence
		/// but before replays.
		/// </summary>
		public List<TextAsset> CommonInks;
        public Animation lastPlayedAnimation { get; set; }
		
		public InkRefsSO ReplayInkRefs;
		public InkRefsSO QuestInkRefs;
		public InkRefsSO TapeInkRefs;
		
        public Sequence debugCurrentSequence;
		/// <summary>
		/// Filled by RegisterSequence and walked by Save; being a set, registering the same
		/// sequence twice has no effect.
		/// </summary>
		private HashSet<Sequence> _sequences = new HashSet<Sequence>();
        private List<Sequence> Commons;
        private List<Sequence> Replays;
        private List<Sequence> Quests;
		private List<Sequence> Tapes;
		
		/// <summary>
		/// Ids from Trigger calls with queue set; Update takes them first-in first-out, one per
		/// frame, only while no sequence is current.
		/// </summary>
		private List<string> queuedTriggers = new List<string>();
		
		/// <summary>
		/// Matches text such as "_VAR_HP2_"; group 2 captures the name "HP2" (uppercase letters and
		/// digits only), which RegexReplaceInkVar looks up.
		/// </summary>
		Regex InkVarRE = new Regex(@"(_VAR_([A-Z0-9]+)_)");
		
        public Action<string> OnTokenSet { get; set; }
        public Action<string> OnTokenUpdated { get; set; }
        public string CurrentSequenceName { get; set; }
        public string SelectedOption { get; set; }
		public Sequence CurrentQuest { get; set; }
		public Sequence currentSequence => m_CurrentSequence;
		public float CurrentSequenceTimer => _sequenceTimer;
        
        /// <summary>
        /// Seconds left on a wait; Update subtracts frame time while it is positive, and isWaiting
        /// reports it.
        /// </summary>
        private float m_WaitTimer;
        /// <summary>
        /// Zeroed by SetSequence and increased each frame while a sequence is current.
        /// </summary>
        private float _sequenceTimer;
        private Sequence m_CurrentSequence;

		private string _currentTape;

		private bool _started;
		
		/// <summary>
		/// Callback fired once no sequence is running and the queue is empty; each Trigger call
		/// overwrites it, including calls that only queue.
		/// </summary>
		private Action onTriggerRead;
		/// <summary>
		/// Pairs of search text at index 0 and replacement at index 1, taken from the last Trigger
		/// call that was not queued.
		/// </summary>
		private List<List<string>> _replacements;

		/// <summary>
		/// Quests load first so the saved quest name can be found by startQuest at the end; that
		/// restart passes false so no analytics event is sent.
		/// </summary>
		void Awake ()
		{
			Quests = LoadInkRefs( QuestInkRefs );
			
			Commons = new List<Sequence>();
			for ( int i = 0; i < CommonInks.Count; i++ )
			{
				var c = Sequence.CreateFromInk( CommonInks[i], transform );
				Commons.Add( c );
			}

			Replays = LoadInkRefs( ReplayInkRefs );

			// Replays are marked non-persistent; ResetReplays can later reset each of them.
			Replays.ForEach( x =>
			{
				x.Persistent = false;
			});
			
			Tapes = LoadInkRefs( TapeInkRefs );
			
			if ( !string.IsNullOrEmpty( Game.State.CurrentQuestName ) )
				startQuest( Game.State.CurrentQuestName, false );
		}

		/// <summary>
		/// A null asset yields an empty list, so later Find, ForEach and AddRange calls just see no
		/// sequences.
		/// </summary>
		List<Sequence> LoadInkRefs( InkRefsSO refs )
		{
			var seqs = new List<Sequence>();
			if (refs != null)
			{
				for ( int i = 0; i < refs.Inks.Count; i++ )
				{
					var seq = Sequence.CreateFromInk( refs.Inks[i], transform );
					seqs.Add( seq );
				}
			}
			
			return seqs;
		}

		/// <summary>
		/// Trigger calls Start itself if it runs before Unity does, and the flag keeps the playing
		/// tape token from being read again.
		/// </summary>
		void Start()
		{
			if ( !_started )
			{
				_currentTape = Game.State.GetToken( "playingTape");
			}

			_started = true;
		}

		/// <summary>
		/// Looks the tape up by its GameObject name, the same way Trigger picks the playing tape.
		/// </summary>
		public void ClearTapeData( string tapeId )
		{
			var tape = Tapes.Find( x => x.name == tapeId );
			tape.ClearPersistence();
		}

		/// <summary>
		/// Pairs apply in list order, so later pairs see the output of earlier ones: pairs
		/// ("A","B") then ("B","C") turn "A" into "C".
		/// </summary>
		public string ApplyReplacements( string text )
		{
			if ( _replacements != null && _replacements.Count > 0 )
			{
				for ( int i = 0; i < _replacements.Count; i++ )
				{
					text = text.Replace( _replacements[i][0], _replacements[i][1] );
				}
			}

			return text;
		}

		
		/// <summary>
		/// Every match is replaced by the current sequence's value for the captured name, so a
		/// sequence must be current when this runs.
		/// </summary>
		public string ReplaceInkVars( string message )
		{
			message = InkVarRE.Replace(message, RegexReplaceInkVar );
			return message;
		}

		string RegexReplaceInkVar( System.Text.RegularExpressions.Match m )
		{
			var varName = m.Groups[2].Value;
			return currentSequence.GetVar( varName );
		}
		
		/// <summary>
		/// Returns true only when a sequence was started for the id; empty ids, queued calls and
		/// ids no loaded sequence knows all return false.
		/// </summary>
		public bool Trigger( string id, List<List<string>> variables = null, bool queue = false, Action onRead = null, List<List<string>> replacements = null )
		{
			if (string.IsNullOrEmpty(id))
				return false;
			
			// Stored before the queue check, so a queued call also replaces any callback still
			// pending from an earlier trigger.
			onTriggerRead = onRead;
				
			if ( queue )
			{
				queuedTriggers.Add( id );
				return false;
			}

			if ( !_started )
				Start();
				
			_replacements = replacements;
				
			Debug.Log( "TRIGGER " + id + " tape " + _currentTape);
			
			var list = new List<Sequence>();

			// While a tape is playing, the current quest is left out of the search entirely.
			if ( !string.IsNullOrEmpty( _currentTape ) )
			{
				var tape = Tapes.Find(x => x.name == _currentTape);
				Debug.Log( $"_currentTape {_currentTape} TRIGGER {id} tapeInk {tape}" );
				if (tape != null)
					list.Add(tape);
			}
			else if (CurrentQuest)
				list.Add( CurrentQuest );
			
			if (Game.CurrentRoom.Sequence)
				list.Add(Game.CurrentRoom.Sequence);
				
			list.AddRange(Game.RoomList.Sequences);
			
			list.AddRange(Commons);
			list.AddRange(Replays);
		
			// The first loaded sequence with a matching knot wins: if both the room sequence and a
			// common ink know the id, the room's runs. Null and unloaded entries are skipped.
			for ( int i = 0; i < list.Count; i++ )
			{
				if (list[i] == null || !list[i].loaded)
					continue;

				var targetKnot = list[i].GetEqualKnot(id);
				if (!string.IsNullOrEmpty(targetKnot))
				{
					list[i].StartSequence( targetKnot, variables );
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// True from a SetSequence call with a sequence until one with null.
		/// </summary>
		public bool IsSequenceRunning
		{
			get
			{
				return currentSequence != null;
			}
		}

		public void ResetReplays()
		{
			foreach( var replay in Replays )
				replay.Reset();
		}

		/// <summary>
		/// Called with null to clear the current sequence; the timer resets either way, and the
		/// name is only updated for a non-null sequence.
		/// </summary>
		public void SetSequence( Sequence sequence )
		{
			m_CurrentSequence = sequence;
			
			if ( sequence != null )
				Game.Director.CurrentSequenceName = sequence.m_InkJSONAsset.name;
			
			_sequenceTimer = 0;
		}
		
        void Update()
        {
            debugCurrentSequence = currentSequence;
			if (m_WaitTimer > 0)
                m_WaitTimer -= Time.deltaTime;
			
			if ( m_CurrentSequence != null )
				_sequenceTimer += Time.deltaTime;

			// Queued triggers take precedence, so the read callback waits until the queue has
			// drained and the last started sequence has ended.
			if ( currentSequence == null && queuedTriggers.Count > 0 )
			{
				var id = queuedTriggers[0];
				queuedTriggers.RemoveAt( 0 );
				Debug.Log( "running queued " + id );
				Trigger( id, null, false, onTriggerRead );
			}
			else if ( currentSequence == null && onTriggerRead != null )
			{
				// Cleared before the call so a callback that triggers again with a new callback
				// does not have it wiped afterwards.
				var onRead = onTriggerRead;
				onTriggerRead = null;
				onRead.Invoke();
			}
        }

        #region external functions

        /// <summary>
        /// Binds the script-side function names to the methods below; "set" also raises OnTokenSet
        /// after setToken, and "get" hands back getToken's string.
        /// </summary>
        public void setStoryHandlers(Story story)
        {
	        story.BindExternalFunction("fadeIn", () =>
	        {
		        fadeIn();
	        });
	        story.BindExternalFunction("fadeOut", () =>
	        {
		        fadeOut();
	        });
	        story.BindExternalFunction<string>("show", (entity) => { show(entity); });
	        story.BindExternalFunction<string>("hide", (entity) => { hide(entity); });
	        story.BindExternalFunction<string, string>("play", (entity, animation) => { play(entity, animation); });
	        story.BindExternalFunction<string,string>("move", (entity, pointName) => { move(entity, pointName ); });
	        story.BindExternalFunction<string,string>("parent", (entity, parentName) => { parent(entity, parentName ); });
	        story.BindExternalFunction<string, string>("goto", (roomName, entryName) => { gotoRoom(roomName, entryName); });
	        story.BindExternalFunction<string,string,string>("walk", (entity, target, anims ) => { walk(entity,target, anims); });
	        story.BindExternalFunction<string,string>("look", (entity, target) => { look(entity,target); });
	        story.BindExternalFunction<string,object>("set", (token, value) => { setToken(token, value); OnTokenSet?.Invoke(token); });
	        story.BindExternalFunction<string>("get", (token) => { return getToken(token); });
	        story.BindExternalFunction<float, string>("shake", (strength, param) => { shake(strength, param); });
	        story.BindExternalFunction<string>("hasItem", (item) => hasItem(item));
	        story.BindExternalFunction<string>("addItem", (item) => { addItem(item);});
	        story.BindExternalFunction<string>("removeItem", (item) => { removeItem(item);});
	        story.BindExternalFunction<string>("food", (name) =>
	        {
		        food(name);
	        });
	        story.BindExternalFunction<string>("startQuest", (name) =>
	        {
		        startQuest(name);
	        });
	        story.BindExternalFunction("getOff", () =>
	        {
		        getOff();
	        });
	        story.BindExternalFunction("getSelectedOption", () => getSelectedOption() );
        }
        public bool isWaiting { get { return m_WaitTimer > 0; } }

        /// <summary>
        /// fadeIn calls the UI's FadeBlackOut and fadeOut calls FadeBlackIn, each with 1 as the
        /// first argument.
        /// </summary>
        public void fadeIn()
        {
	        Debug.Log("FADE IN!");
	        Game.UI.FadeBlackOut( 1, null );
        }
        
        public void fadeOut()
        {
	        Debug.Log("FADE IN!");
	        Game.UI.FadeBlackIn( 1, null );
        }
        
        /// <summary>
        /// The two tab names open the game menu on that tab; any other name goes to
        /// setEntityVisible.
        /// </summary>
        public void show(string entity)
        {
	        switch ( entity )
	        {
		        case "tabTodo":
			        Game.UI.Menu.Show( UIGameMenu.Tab.Todo );
			        return;
		        
		        case "tabData":
			        Game.UI.Menu.Show( UIGameMenu.Tab.Data );
			        return;
	        }
	        setEntityVisible( entity, true );
        }

        /// <summary>
        /// A name with the prefix, such as "PERSISTENT_Crate", is recorded hidden in Game.State as
        /// "Crate" rather than deactivated now; Replace removes every occurrence of the prefix.
        /// </summary>
        public void hide(string entity)
        {
	        string prefix = "PERSISTENT_";
	        switch ( entity )
	        {
		        case "food":
			        Game.UI.Food.Hide();
			        return;
		        case "menu":
			        Game.UI.Menu.Hide();
			        return;
	        }

	        if ( entity.StartsWith(prefix) )
	        {
		        entity = entity.Replace(prefix, "");
		        Game.State.SetPersistentHidden( entity );
	        }
	        else
		        setEntityVisible(entity, false);
        }

        /// <summary>
        /// Some entity names are commands that take the second argument as data; other names play
        /// an animation on the named object or drive its door.
        /// </summary>
        public void play(string entityName, string animationName)
        {
	        switch( entityName )
	        {
		        case "fix":
			        Game.UI.Fix.Show( getEntity( animationName ).GetComponent<Fixable>() );
			        return;
		        case "popup":
			        Transform t = null;
			        // "name@Anchor" shows popup "name" at the transform of the entity Anchor;
			        // without "@" the transform stays null.
			        if ( animationName.Contains(  "@" ) )
			        {
				        var split = animationName.Split('@');
				        animationName = split[0];
				        t = getEntity( split[1] ).transform;
			        }
			        Game.UI.SceneHUD.ShowPopup( animationName, false, t );
			        return;
		        case "ambush":
			        Game.Ambushes.StartAmbush( animationName == "pirates" );
			        return;
		        case "stopDream":
			        Bed.StopDream();
			        return;
	        }

	        // Names starting with "door_" drive the first Door found on the object or its
	        // children; a "door_" name not listed does nothing.
	        if ( animationName.StartsWith( "door_" ) )
	        {
		        var go = getEntity(entityName);
		        var door = go.GetComponentInChildren<Door>();

		        switch (animationName)
		        {
			        case "door_open":
				        door.Automatic = false;
				        door.SetOpen( true, false, false, true );
				        break;
			        case "door_open_instant":
				        door.Automatic = false;
				        door.SetOpen( true, false, true, true );
				        break;
			        case "door_close":
				        door.Automatic = false;
				        door.SetOpen( false, false, false, true );
				        break;
			        case "door_auto":
				        door.Automatic = true;
				        break;
		        }
	        }
	        else
	        {
		        // Tries a legacy Animation, then an Animator (layer 0) in children, then an
		        // AnimatedSprite in children; lastPlayedAnimation stays null unless an Animation
		        // was found.
		        lastPlayedAnimation = null;
		        var go = getEntity(entityName);
		        var an = go.GetComponent<Animation>();

		        if (an != null)
		        {
			        lastPlayedAnimation = an;
			        // A clip with speed 0 counts as paused: every state on the component is set
			        // back to speed 1 instead of restarting the clip.
			        if ( an[ animationName ] && an[ animationName].speed == 0 )
			        {
				        // resume animation if it was paused
				        foreach( AnimationState a in an )
					        a.speed = 1;
			        }
			        else
				        an.Play(animationName);
		        }
		        else
		        {
			        var anim = go.GetComponentInChildren<Animator>();
			        if (anim != null)
			        {
				        anim.Play(animationName, 0);
			        }
			        else
			        {
				        var sprite = go.GetComponentInChildren<AnimatedSprite>();
				        if (sprite != null)
					        sprite.Play(animationName);
			        }
		        }
	        }
        }

        /// <summary>
        /// A point name ending in "_rot" also copies the point's rotation, for example "Seat_rot"
        /// uses the point "Seat". For the player the rotation goes to RotationPivot and the camera
        /// is told about the teleport.
        /// </summary>
        public void move( string entityName, string pointName )
        {
	        GameObject entity = getEntity( entityName );
	        bool rot = false;
	        if ( pointName.EndsWith( "_rot" ) )
	        {
		        pointName = pointName.Replace( "_rot", "" );
		        rot = true;
	        }

	        var point = getEntity( pointName );
	        
	        entity.transform.position = point.transform.position;
	        if ( entityName == "Player" )
		        Game.Camera.AfterPlayerTeleported();
	        
	        if ( rot )
	        {
		        if ( entityName == "Player" )
			        Game.Player.RotationPivot.rotation = point.transform.rotation;		        
		        else
			        entity.transform.rotation = point.transform.rotation;
	        }
        }
       
        public void parent(string entityName, string parentName)
        {
	        GameObject entity = getEntity( entityName );
	        // An empty parent name detaches to the scene root; worldPositionStays true keeps the
	        // object's world position and rotation in both cases.
	        if ( string.IsNullOrEmpty( parentName ) )
	        {
		        entity.transform.SetParent( null, true );
	        }
	        else
	        {
		        var parent = getEntity( parentName );
		        entity.transform.SetParent( parent.transform, true );
	        }
        }

        /// <summary>
        /// Stops the current sequence, then "reload" reloads the room, "MainMenu" loads the menu,
        /// an empty map loads the room list entry locally with player controls off, and anything
        /// else loads remotely.
        /// </summary>
        public void gotoRoom(string map, string entry)
        {
	        if ( currentSequence != null )
	        {
		        currentSequence.Stop();
	        }
	        
	        if ( map == "reload" )
		        Loading.ReloadCurrentRoom();
	        else if ( map == "MainMenu" )
		        Loading.LoadRemote( Loading.Menu, null, Loading.Purpose.Normal, null);
	        else
	        {
		        if ( string.IsNullOrEmpty( map ) )
		        {
			        Room r;
			        var t = Game.RoomList.FindRoomEntry( entry, out r );
			        Game.Player.ControlsEnabled = false;
			        Loading.LoadLocal( t );
		        }
		        else
			        Loading.LoadRemote( map, entry, Loading.Purpose.Normal, null );
	        }
        }

        /// <summary>
        /// An object with Steering only gets its AutoTarget set or cleared. Otherwise any
        /// MoveObject is destroyed and, for non-empty targets, a new one is added, so empty targets
        /// just stop the walk.
        /// </summary>
        public void walk(string entityName, string targets, string anims)
        {
	        GameObject entity = getEntity( entityName );
	        if ( entity == null )
	        {
		        Debug.LogError("MISSING WALK ENTITY " + entityName + " tgt " + targets + " anims " + anims );
		        return;
	        }
	        
	        var steer = entity.GetComponent<Steering>();
	        if ( steer != null )
	        {
		        if ( string.IsNullOrEmpty( targets ) )
			        steer.AutoTarget = null;
		        else
		        {
			        var t = getEntity(targets);
			        steer.AutoTarget = t.transform;
		        }
		        return;
	        }
	        
	        var moveObj = entity.GetComponent<MoveObject>();
	        if ( moveObj != null )
		        Destroy( moveObj );
	        
	        if ( !string.IsNullOrEmpty( targets) )
	        {
		        moveObj = entity.AddComponent<MoveObject>();
		        moveObj.walk( targets, anims );
	        }
        }
        /// <summary>
        /// Replaces any running MoveObject, as walk does; an empty target only stops it.
        /// </summary>
        public void look(string entityName, string targetName)
        {
	        Debug.Log( entityName + " AT " + targetName );
	        GameObject entity = getEntity( entityName );
	        var moveObj = entity.GetComponent<MoveObject>();
	        if ( moveObj != null )
		        Destroy( moveObj );
	        
	        if ( !string.IsNullOrEmpty( targetName ) )
	        {
		        moveObj = entity.AddComponent<MoveObject>();
		        moveObj.LookAt( targetName );
	        }
        }

        /// <summary>
        /// param reads "length" or "length,delay": "0.5,1" gives length 0.5 and delay 1, and delay
        /// defaults to 0.
        /// </summary>
        public void shake( float strength, string param )
        {
	        var split = param.Split(',');
	        var length = Game.FloatParse( split[0] );
	        float delay = 0;
	        if ( split.Length > 1 ) delay = Game.FloatParse( split[1] );
	        Game.Camera.Shake( strength, length, delay );
        }
        
        /// <summary>
        /// Not bound to script; sets the timer that Update counts down and isWaiting reports.
        /// </summary>
        public void wait(float time)
        {
	        Debug.Log( "WAIT " + time.ToString() );
	        m_WaitTimer = time;
        }
        
        /// <summary>
        /// GameObject.Find only finds active objects; a miss is logged and returns null.
        /// </summary>
        public GameObject getEntity(string entityName)
        {
	        GameObject entity = GameObject.Find(entityName);
	        
	        if (entity == null) {
		        Debug.LogError( "Missing entity " + entityName );
		        return null;
	        }
	        return entity;	        
        }

        /// <summary>
        /// An object with children keeps itself active and toggles only its children, so
        /// GameObject.Find can still locate it later to show them again.
        /// </summary>
        void setEntityVisible(string entityName, bool visible)
        {
	        GameObject entity = getEntity(entityName);
	        if ( entity.transform.childCount == 0 )
		        entity.SetActive(visible);
	        else {
		        for ( int i = 0; i < entity.transform.childCount; i++ ) 
			        entity.transform.GetChild( i ).gameObject.SetActive(visible);
	        }
        }
        
        /// <summary>
        /// The value is turned into a string first; the listed names are consumed with no effect
        /// and are not stored, and unknown names go to Game.State.
        /// </summary>
        public void setToken( string token, object objValue )
        {
	        var value = objValue.ToString();
	        switch ( token )
	        {
		        case "radar":
		        case "scan":
		        case "playerSkin":
		        case "map_close_disabled":
		        case "sleepDone":
		        case "zoom":
		        case "fix":
		        case "fixClose":
		        case "discover_radar_tag":
		        case "vignette":
		        case "sidequest_complete":
		        case "note":
			        break;
		        
		        // The raw value is cast to string, so these two tokens need a string entity name.
		        case TokenInteractOn:
			        getEntity((string)objValue).GetComponent<Interactive>().enabled = true;
			        break;
			        
		        case TokenInteractOff:
			        getEntity((string)objValue).GetComponent<Interactive>().enabled = false;
			        break;
		        
		        // Value "strength,duration"-style pair; both parts are parsed as floats and both
		        // must be present.
		        case "vibrate":
			        var split = value.Split(',');
			        GameInput.Vibrate( Game.FloatParse(split[0]), Game.FloatParse(split[1]) );
			        break;
				
		        case "zone":
			        Game.UI.SceneHUD.ShowZone(value);
			        break;
		        
		        // SUCCESS_ is checked before WARNING_; "WARNING_Low power" shows "Low power" as a
		        // warning, and unprefixed text shows as info.
		        case "status":
			        var type = UIStatus.StatusType.Info;
			        if ( value.StartsWith("SUCCESS_") )
			        {
				        type = UIStatus.StatusType.Success;
				        value = value.Replace("SUCCESS_", "");
			        }
			        if ( value.StartsWith("WARNING_") )
			        {
				        type = UIStatus.StatusType.Warning;
				        value = value.Replace("WARNING_", "");
			        }
			        Game.UI.Status.Show(value, type, false);
			        break;
		        
		        // Only the exact value "1" counts as true; every other value turns the control or
		        // skin off.
		        case "controls":
			        Game.Player.ControlsEnabled = value == "1";
			        break;
		        
		        case "playerVisible":
			        Game.Player.SkinTransform.gameObject.SetActive(value == "1");
			        break;
		        
		        case "daytime":
			        Game.Time.jumpToHours( Game.FloatParse(value) );
			        break;
		        
		        case "passTime":
			        Game.Time.addTime( Game.FloatParse(value) );
			        break;
		        
		        case "time":
			        Game.Time.SetTime(Game.FloatParse(value));
			        break;

		        case "caption":
			        var captionSplit = value.Split(',');
				        break;
		        
		        case "component":
			        var compSplit = value.Split(',');
			        break;

		        case "action":
			        var actionSplit = value.Split(',');
			        break;
		        
		        // Value "Name,1" opens the Door on Name and any other second field closes it.
		        case "open":
			        var openSplit = value.Split(',');
			        getEntity(openSplit[0]).GetComponent<Door>().SetOpen(openSplit[1] == "1", false, false, true);
			        break;
		        
		        case TokenMapMarker:
			        Game.CurrentRoom.Map.DiscoverTaggedPoints( value );
			        break;
		        
		        default:
			        Game.State.SetToken(token, value );
			        break;
	        }
        }
        
        /// <summary>
        /// Takes the text after the first "_in_" as an entity name, so "key_in_Shelf" checks
        /// "Shelf". Returns whether it exists; the output value is always empty.
        /// </summary>
        private bool testItemCount( string token, out string value )
        {
	        var tag = token.Substring( token.IndexOf("_in_") + "_in_".Length );
	        var itemCountRoot = getEntity( tag );
	        value = string.Empty;
	        return itemCountRoot != null;
        }

        /// <summary>
        /// Checks special names first, then the "_in_" form, then Game.State; a null or empty
        /// stored value comes back as an empty string.
        /// </summary>
        private string getToken(string token)
        {
	        switch ( token )
	        {
		        case "DEMO":
			        return "0";
		        
		        case "EVENTDEMO":
			        if ( !DebugMenu.EVENTDEMO )
				        return "0";
			        return "1";
		        
		        // The pronoun setting's name, lowercased.
		        case "gender":
			        var pronoun = Game.Settings.Pronoun;
			        return pronoun.ToString().ToLowerInvariant();
		        
		        case "controlled":
			        return Game.Player.Controlled.name;
	        }

	        if ( token.Contains("_in_") && testItemCount(token, out var value) )
	        {
		        return value;
	        }
	        
	        var result = Game.State.GetToken( token );
	        if ( !string.IsNullOrEmpty( result ) )
		        return result;
	        
	        return string.Empty;
        }

        void portrait(string animation)
        {
        }

        bool hasItem(string item)
        {
	        return Game.Player.HasItem( item );
        }
        
        void addItem(string item)
        {
	        Game.Player.AddItem( item, true );
        }
        
        void removeItem(string item)
        {
	        Game.Player.RemoveItem( item );
        }
        
        void food(string foodname)
        {
	        Game.UI.Food.Show( foodname, null );
        }

        /// <summary>
        /// Null or empty clears the cutscene music; otherwise the name gets a "music/" prefix.
        /// </summary>
        public void music(string musicName)
        {
	        if ( string.IsNullOrEmpty( musicName ) )
		        Game.State.CutsceneMusic = null;
	        else
		        Game.State.CutsceneMusic = "music/" + musicName;
        }

        /// <summary>
        /// The one-argument overload used by script; it sends the analytics event.
        /// </summary>
        public void startQuest( string questName )
        {
	        startQuest(questName, true);
        }
        
        /// <summary>
        /// Stops the running sequence and the current quest before switching. "Quest/Knot" starts
        /// Quest at Knot; only "Quest" is saved as the current quest name, so the restart in Awake
        /// passes no knot.
        /// </summary>
        public void startQuest( string questName, bool sendEvent = false )
        {
	        if ( sendEvent )
		        Game.Analytics.QuestStarted();
		        
	        if ( currentSequence )
		        currentSequence.Stop();
	        
	        if ( CurrentQuest )
		        CurrentQuest.Stop();
	        
	        String entryKnot = null;
	        if ( questName.Contains("/") )
	        {
		        var split = questName.Split('/');
		        questName = split[0];
		        entryKnot = split[1];
	        }
	        
	        var quest = Quests.Find(x => x.gameObject.name == questName);
	        Debug.Log( quest.name + " START");
	        CurrentQuest = quest;
	        Game.State.CurrentQuestName = questName;
	        quest.StartSequence( entryKnot );
        }

		/// <summary>
		/// Adds the sequence to the set that Save walks.
		/// </summary>
		public void RegisterSequence(Sequence sequence)
		{
			_sequences.Add( sequence );
		}

		/// <summary>
		/// Entries that compare null, such as destroyed Unity objects, are skipped.
		/// </summary>
		public void Save()
		{
			foreach ( var sequence in _sequences )
			{
				if ( sequence != null )
					sequence.TrySavePersistence();
			}
		}
		
        string getTalkingNick()
        {
	        return null;
        }

        /// <summary>
        /// Dismounts whatever the player's Controllable is on.
        /// </summary>
        void getOff()
        {
	        Game.Player.Controllable.Dismount();
        }
        
        /// <summary>
        /// Returns whatever was last written to SelectedOption.
        /// </summary>
        string getSelectedOption()
        {
	        return SelectedOption;
        }
        #endregion
    }
}
