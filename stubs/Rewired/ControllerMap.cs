// Stand-in for Rewired's ControllerMap and ActionElementMap: which controller element drives which action.
// A map saves to JSON of its own shape (category, layout and element maps, enums by name) and reads back.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// Gives each element map a new id from one shared counter; ids are not saved in the JSON, so
	/// Copy and FromJson give every element map a new id. FromJson then sets the map's type and
	/// controller and links each element map back to its map, because the JSON leaves these out. A
	/// map read from JSON starts enabled, since enabled is not saved.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ActionElementMap
	{
		private static int s_NextId;

		private ActionElementMap() { id = ++s_NextId; }

		internal ActionElementMap(int actionId, Pole axisContribution, string elementIdentifierName, KeyCode keyCode, int elementIdentifierId) : this()
		{
			Set(actionId, axisContribution, elementIdentifierName, keyCode, elementIdentifierId);
		}

		public int id { get; }
		[JsonProperty] public int actionId { get; private set; }
		[JsonProperty] public Pole axisContribution { get; private set; }
		[JsonProperty] public string elementIdentifierName { get; private set; }
		[JsonProperty] public KeyCode keyCode { get; private set; }
		[JsonProperty] internal int elementIdentifierId { get; private set; } = -1;
		public ControllerMap controllerMap { get; internal set; }

		internal void Set(int actionId, Pole axisContribution, string elementIdentifierName, KeyCode keyCode, int elementIdentifierId)
		{
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.elementIdentifierName = elementIdentifierName;
			this.keyCode = keyCode;
			this.elementIdentifierId = elementIdentifierId;
		}

		internal bool SameElement(string name, KeyCode key) => (key != KeyCode.None && keyCode == key) || elementIdentifierName == name;
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class ControllerMap
	{
		private static readonly JsonSerializerSettings s_Json = new JsonSerializerSettings
		{
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			Converters = { new StringEnumConverter() }
		};

		[JsonProperty("elementMaps")] internal List<ActionElementMap> m_ElementMaps = new List<ActionElementMap>();
		internal ControllerType m_Type;

		private ControllerMap() { }

		internal ControllerMap(ControllerType type, int categoryId, int layoutId, Controller controller)
		{
			m_Type = type;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
			this.controller = controller;
		}

		[JsonProperty] public int categoryId { get; private set; }
		[JsonProperty] public int layoutId { get; private set; }
		public Controller controller { get; private set; }
		public bool enabled { get; set; } = true;
		public IEnumerable<ActionElementMap> AllMaps => m_ElementMaps.ToArray();

		public ActionElementMap GetElementMap(int actionElementMapId) => m_ElementMaps.Find(a => a.id == actionElementMapId);

		public bool ContainsElementMap(int actionElementMapId) => GetElementMap(actionElementMapId) != null;

		public bool DeleteElementMap(int actionElementMapId) => m_ElementMaps.RemoveAll(a => a.id == actionElementMapId) > 0;

		public string ToJsonString() => JsonConvert.SerializeObject(this, s_Json);

		/// <summary>Stand-in only: maps an element (a key, or a named button/axis; elementId: its gamepad template id) to an action.</summary>
		public ActionElementMap AddElementMap(string action, string elementName, KeyCode keyCode = KeyCode.None, Pole pole = Pole.Positive, int elementId = -1)
		{
			int actionId = ReInput.mapping.ActionId(action);
			if (actionId < 0)
				throw new System.ArgumentException("Rewired stand-in: no action named " + action);
			return Add(new ActionElementMap(actionId, pole, elementName ?? keyCode.ToString(), keyCode, elementId));
		}

		internal ActionElementMap Add(ActionElementMap aem)
		{
			aem.controllerMap = this;
			m_ElementMaps.Add(aem);
			return aem;
		}

		internal ControllerMap Copy(Controller controller)
		{
			var copy = new ControllerMap(m_Type, categoryId, layoutId, controller);
			foreach (ActionElementMap a in m_ElementMaps)
				copy.Add(new ActionElementMap(a.actionId, a.axisContribution, a.elementIdentifierName, a.keyCode, a.elementIdentifierId));
			return copy;
		}

		internal static ControllerMap FromJson(string json, ControllerType type, Controller controller)
		{
			ControllerMap map = JsonConvert.DeserializeObject<ControllerMap>(json, s_Json);
			map.m_Type = type;
			map.controller = controller;
			foreach (ActionElementMap a in map.m_ElementMaps)
				a.controllerMap = map;
			return map;
		}
	}
}
