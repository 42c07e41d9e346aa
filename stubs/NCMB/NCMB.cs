// Stand-in for the NCMB cloud backend, which cannot run here: a small in-memory store; SaveAsync keeps a copy under the class name (replacing the object's earlier save) and a query answers at once from what was saved. Nothing is seeded.
using System;
using System.Collections.Generic;

namespace NCMB
{
	public class NCMBObject
	{
		// クラス名 → 保存 ID → 保存された値
		internal static readonly Dictionary<string, Dictionary<int, Dictionary<string, object>>> sSaved = new Dictionary<string, Dictionary<int, Dictionary<string, object>>>();
		static int sNextId;

		internal readonly string mClassName;
		internal Dictionary<string, object> mFields = new Dictionary<string, object>();
		internal int mId = -1;

		public NCMBObject(string className)
		{
			mClassName = className;
		}

		public object this[string key]
		{
			get { return mFields[key]; }
			set { mFields[key] = value; }
		}

		public void SaveAsync()
		{
			if (mId < 0)
			{
				mId = ++sNextId;
			}
			Dictionary<int, Dictionary<string, object>> table;
			if (!sSaved.TryGetValue(mClassName, out table))
			{
				table = new Dictionary<int, Dictionary<string, object>>();
				sSaved[mClassName] = table;
			}
			table[mId] = new Dictionary<string, object>(mFields);
		}
	}

	public class NCMBQuery<T> where T : NCMBObject
	{
		readonly string mClassName;
		readonly Dictionary<string, object> mEquals = new Dictionary<string, object>();

		public NCMBQuery(string className)
		{
			mClassName = className;
		}

		public void WhereEqualTo(string key, object value)
		{
			mEquals[key] = value;
		}

		public void Find(Action<List<T>, NCMBException> callback)
		{
			var found = new List<T>();
			Dictionary<int, Dictionary<string, object>> table;
			if (NCMBObject.sSaved.TryGetValue(mClassName, out table))
			{
				foreach (var row in table)
				{
					if (IsMatch(row.Value))
					{
						var obj = new NCMBObject(mClassName);
						obj.mId = row.Key;
						obj.mFields = new Dictionary<string, object>(row.Value);
						found.Add((T)obj);
					}
				}
			}
			callback(found, null);
		}

		bool IsMatch(Dictionary<string, object> fields)
		{
			foreach (var cond in mEquals)
			{
				object v;
				if (!fields.TryGetValue(cond.Key, out v) || !Equals(v, cond.Value))
				{
					return false;
				}
			}
			return true;
		}
	}

	public class NCMBException : Exception
	{
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}
}
