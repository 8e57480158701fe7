// Stand-in for ESRI.ArcGIS.ADF.ThreadSafeCollection (ESRI ADF core), members called by part 001 only.
using System;
using System.Collections;

namespace ESRI.ArcGIS.ADF
{
	[Serializable]
	public abstract class ThreadSafeCollection
	{
		protected ArrayList m_array = ArrayList.Synchronized(new ArrayList());

		public int Count
		{
			get { return m_array.Count; }
		}

		protected abstract bool NameExists(string name);

		protected string generateName(string name)
		{
			string baseName = string.IsNullOrEmpty(name) ? "Connection" : name;
			int i = 1;
			while (NameExists(baseName + i))
				i++;
			return baseName + i;
		}
	}
}
