// Stand-in for ESRI.ArcGIS.ADF.Identity (ESRI ADF core): part 001 only passes it through, so it has no members.
using System;

namespace ESRI.ArcGIS.ADF
{
	[Serializable]
	public class Identity
	{
	}
}
