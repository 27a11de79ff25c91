// Stand-in for UnityEngine.Events: UnityEvent and UnityAction with real invocation lists: the persistent calls
// that the inspector saves with a scene or prefab (copied by Instantiate, a target inside the copied tree pointing
// at its copy), then the listeners added at run time (which Instantiate does not copy, as in Unity).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call joined in the inspector: a method of an engine object by name, with a fixed argument when it takes one.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public object argument;

		internal void Invoke()
		{
			if (target == null)
				return;
			Type[] types = argument == null ? Type.EmptyTypes : new[] { argument.GetType() };
			MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
			try { method.Invoke(target, argument == null ? null : new[] { argument }); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		/// <summary>Stand-in only: what joining <paramref name="call"/>'s method in the inspector saves (the host builds scenes with it);
		/// a static method is joined through the object <paramref name="target"/> of its class.</summary>
		public void AddPersistentListener(UnityAction call, Object target = null) => Join(call, null, target);

		/// <summary>Stand-in only: as AddPersistentListener, for a method that takes the fixed <paramref name="argument"/>.</summary>
		public void AddPersistentListener<T>(UnityAction<T> call, T argument) => Join(call, argument);

		private void Join(Delegate call, object argument = null, Object target = null) =>
			m_PersistentCalls.Add(new PersistentCall { target = target ?? (Object)call.Target, methodName = call.Method.Name, argument = argument });

		protected void InvokePersistent()
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
				call.Invoke();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] private List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => m_Listeners.Add(call);
		public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
		public void RemoveAllListeners() => m_Listeners.Clear();

		public void Invoke()
		{
			InvokePersistent();
			foreach (UnityAction call in m_Listeners.ToArray())
				call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] private List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
		public void RemoveAllListeners() => m_Listeners.Clear();

		public void Invoke(T0 arg0)
		{
			InvokePersistent();
			foreach (UnityAction<T0> call in m_Listeners.ToArray())
				call(arg0);
		}
	}
}
