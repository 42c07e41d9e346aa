// Stand-in for MelnoTix's DuplicateKeySortedList, which cannot run here: a real list of key/value pairs kept in key order, equal keys allowed (a later one after the earlier ones).
using System.Collections.Generic;

namespace MelnoTix.Core.Collections
{
	public class DuplicateKeySortedList<TKey, TValue>
	{
		readonly List<TKey> mKeys = new List<TKey>();
		readonly List<TValue> mValues = new List<TValue>();

		public int Count
		{
			get { return mKeys.Count; }
		}

		public void Add(TKey key, TValue value)
		{
			// 同じキーの最後の後ろへ
			Comparer<TKey> cmp = Comparer<TKey>.Default;
			int lo = 0;
			int hi = mKeys.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (cmp.Compare(mKeys[mid], key) <= 0)
				{
					lo = mid + 1;
				}
				else
				{
					hi = mid;
				}
			}
			mKeys.Insert(lo, key);
			mValues.Insert(lo, value);
		}

		public TKey GetKey(int index)
		{
			return mKeys[index];
		}

		public TValue GetByIndex(int index)
		{
			return mValues[index];
		}

		public void RemoveAt(int index)
		{
			mKeys.RemoveAt(index);
			mValues.RemoveAt(index);
		}

		public bool ContainsValue(TValue value)
		{
			return mValues.Contains(value);
		}

		public int IndexOfValue(TValue value)
		{
			return mValues.IndexOf(value);
		}
	}
}
