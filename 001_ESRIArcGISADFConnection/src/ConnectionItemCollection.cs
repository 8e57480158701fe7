using System;
using System.Resources;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.ADF.Connection
{
	/// <summary>
	/// Keeps alternate names unique by exact, case-sensitive string comparison.
	/// </summary>
	[Serializable]
	public class ConnectionItemCollection : ThreadSafeCollection
	{
		public ConnectionItemCollection(){
		}
		

		/// <summary>
		/// Adds a ConnectionItem to the ConnectionItemCollection.
		/// </summary>
		/// <param name="newItem"></param>
		public void Add(ConnectionItem newItem)
		{	
			if(newItem == null)
				throw new ArgumentNullException(ResourceUtility.GetResourceString("ConnectionCollectionExceptionNewItem"), ResourceUtility.GetResourceString("ConnectionCollectionExceptionArgumentCannotBeNull"));
			// A duplicate name throws instead of being ignored, so loading a configuration with
			// repeated Alternate names fails.
			if(	NameExists(newItem.Name) )
				throw new ArgumentException(ResourceUtility.GetResourceString("ConnectionCollectionExceptionConnectionItemAlreadyExists"), ResourceUtility.GetResourceString("ConnectionCollectionExceptionConnectionItem") );
			this.m_array.Add(newItem);
		}

		/// <summary>
		/// Removes a ConnectionItem from the ConnectionItemCollection.
		/// </summary>
		/// <param name="item"></param>
		public void Remove(ConnectionItem item)
		{
			// Removes by reference, so a different instance that holds the same name is not
			// removed.
			this.m_array.Remove(item);
		}

		/// <summary>
		/// Finds a ConnectionItem in the ConnectionItemCollection.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public ConnectionItem Find(string name)
		{				
			foreach(ConnectionItem con in this.m_array)
			{
				if(con.Name == name)
					return con;
			}
			return null;
		}

		/// <summary>
		/// The ConnectionItemCollection indexer.
		/// </summary>
		public ConnectionItem this[int index]{
			get{ 
				// An index past the end returns null. A negative index is passed through to the
				// underlying list.
				if(this.m_array.Count>index)
					return this.m_array[index] as ConnectionItem;
				return null;
			}
		}
		protected override bool NameExists(string name)
		{
			if( Find(name) != null )
				return true;
			return false;
		}
	}
}
