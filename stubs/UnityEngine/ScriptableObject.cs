// Stand-in for UnityEngine.ScriptableObject and TextAsset: data assets. CreateInstance sends Awake and OnEnable.
using System;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloning.InitSerialized(so);
			so.name = "";
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
			return so;
		}
	}

	public class TextAsset : Object
	{
		private readonly byte[] m_Bytes;

		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }

		/// <summary>Stand-in only: an asset of raw bytes (a file read by Resources.Load).</summary>
		public TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text => Encoding.UTF8.GetString(m_Bytes);
		public byte[] bytes => m_Bytes;

		public override string ToString() => text;
	}
}
