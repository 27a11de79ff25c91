using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	/// <summary>
	/// Reuses clones of a hidden template: items are made on demand as the template's siblings
	/// and hidden again rather than destroyed. Callers show the items they use.
	/// </summary>
	public class PoolGameObjects<T> where T : Component
	{
		private readonly T _template;
		private int _cursor;

		public List<T> items = new List<T>();

		public PoolGameObjects(T template)
		{
			_template = template;
			_template.gameObject.SetActive(false);
		}

		public T getItem(int index)
		{
			while (items.Count <= index)
				items.Add(Object.Instantiate(_template, _template.transform.parent, false));
			return items[index];
		}

		public T GetNextItem() => getItem(_cursor++);

		public void hideAll(int from = 0)
		{
			for (int i = from; i < items.Count; i++)
				items[i].gameObject.SetActive(false);
			_cursor = from;
		}
	}
}
