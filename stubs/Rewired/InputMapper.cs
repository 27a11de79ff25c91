// Stand-in for Rewired's InputMapper (remapping): while listening, the next element the host or a test
// supplies is mapped into the context's controller map. An element already used in that map raises
// ConflictFoundEvent and the mapper waits for its handler's response (Replace: its element maps are replaced;
// Add: kept; Cancel: the mapper stops; Ignore: it listens on); with no handler they are replaced. Once mapped,
// InputMappedEvent, then the mapper stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class InputMapper
	{
		internal static readonly List<InputMapper> s_Listening = new List<InputMapper>();

		private Context m_Context;
		private float m_StartTime;

		static InputMapper()
		{
			EngineLoop.s_EndOfFrameHooks.Add(() =>
			{
				foreach (InputMapper m in s_Listening.ToArray())
					if (m.options.timeout > 0f && Time.unscaledTime - m.m_StartTime >= m.options.timeout)
						m.Stop();
			});
		}

		public Options options { get; set; } = new Options();

		public event Action<InputMappedEventData> InputMappedEvent;
		public event Action<StoppedEventData> StoppedEvent;
		public event Action<ConflictFoundEventData> ConflictFoundEvent;

		public void Start(Context context)
		{
			Stop();
			m_Context = context;
			m_StartTime = Time.unscaledTime;
			s_Listening.Add(this);
		}

		public void Stop()
		{
			if (!s_Listening.Remove(this))
				return;
			m_Context = null;
			StoppedEvent?.Invoke(new StoppedEventData());
		}

		/// <summary>Stand-in only: an element of a controller of <paramref name="type"/> is pressed; the first listening mapper whose
		/// context map is of that type maps it (name: as displayed, the key's name if null; elementId: its gamepad template id).</summary>
		public static void SupplyElement(ControllerType type, string elementName, KeyCode keyCode = KeyCode.None, int elementId = -1)
		{
			InputMapper mapper = s_Listening.FirstOrDefault(m => m.m_Context.controllerMap?.m_Type == type);
			mapper?.Map(elementName ?? keyCode.ToString(), keyCode, elementId);
		}

		private void Map(string name, KeyCode key, int elementId)
		{
			Context c = m_Context;
			ControllerMap map = c.controllerMap;
			ActionElementMap aem = c.actionElementMapToReplace?.controllerMap == map ? c.actionElementMapToReplace : null;
			List<ActionElementMap> conflicts = map.m_ElementMaps.Where(a => a != aem && a.SameElement(name, key)).ToList();
			if (conflicts.Count > 0 && ConflictFoundEvent != null)
			{
				bool answered = false;
				ConflictFoundEvent(new ConflictFoundEventData(conflicts, response =>
				{
					if (answered || m_Context != c)
						return;
					answered = true;
					if (response == ConflictResponse.Cancel)
						Stop();
					else if (response != ConflictResponse.Ignore)
						Assign(c, aem, response == ConflictResponse.Replace ? conflicts : new List<ActionElementMap>(), name, key, elementId);
				}));
				return;
			}
			Assign(c, aem, conflicts, name, key, elementId);
		}

		private void Assign(Context c, ActionElementMap aem, List<ActionElementMap> replaced, string name, KeyCode key, int elementId)
		{
			ControllerMap map = c.controllerMap;
			map.m_ElementMaps.RemoveAll(replaced.Contains);
			Pole pole = c.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
			if (aem == null)
				aem = map.Add(new ActionElementMap(c.actionId, pole, name, key, elementId));
			else
				aem.Set(c.actionId, pole, name, key, elementId);
			InputMappedEvent?.Invoke(new InputMappedEventData(aem));
			if (m_Context == c)
				Stop();
		}

		/// <summary>Only timeout acts (seconds of listening, unscaled, after which the mapper stops; 0: none); the rest is recorded.</summary>
		public class Options
		{
			public float timeout { get; set; } = 5f;
			public bool ignoreMouseXAxis { get; set; }
			public bool ignoreMouseYAxis { get; set; }
			public bool allowButtonsOnFullAxisAssignment { get; set; }
			public bool allowKeyboardKeysWithModifiers { get; set; }
			public bool allowKeyboardModifierKeyAsPrimary { get; set; }
		}

		public class Context
		{
			public int actionId { get; set; }
			public ControllerMap controllerMap { get; set; }
			public AxisRange actionRange { get; set; }
			public ActionElementMap actionElementMapToReplace { get; set; }
		}

		public class InputMappedEventData
		{
			internal InputMappedEventData(ActionElementMap aem) { actionElementMap = aem; }

			public ActionElementMap actionElementMap { get; }
		}

		public class StoppedEventData { }

		public enum ConflictResponse
		{
			Cancel,
			Replace,
			Add,
			Ignore
		}

		public class ConflictFoundEventData
		{
			internal ConflictFoundEventData(List<ActionElementMap> conflicts, Action<ConflictResponse> responseCallback)
			{
				this.conflicts = conflicts.Select(a => new ElementAssignmentConflictInfo(a)).ToArray();
				this.responseCallback = responseCallback;
			}

			public bool isProtected => false;
			public Action<ConflictResponse> responseCallback { get; }
			public IList<ElementAssignmentConflictInfo> conflicts { get; }
		}
	}

	public struct ElementAssignmentConflictInfo
	{
		internal ElementAssignmentConflictInfo(ActionElementMap aem)
		{
			elementDisplayName = aem.elementIdentifierName;
			controllerMap = aem.controllerMap;
		}

		public bool isConflict => true;
		public string elementDisplayName { get; }
		public ControllerMap controllerMap { get; }
	}
}
