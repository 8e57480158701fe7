/*
 * Compares objects by type rather than by value. One helper matches whole interface sets, and the
 * other matches raster renderer kinds.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Carto;

namespace XMLStructDockable
{
	internal static class RasterUtils
	{
		public static bool ImplementSameInterfaces(object ob1, object ob2)
		{
			System.Type[] interfaces1 = ob1.GetType().GetInterfaces();
			System.Type[] interfaces2 = ob2.GetType().GetInterfaces();
			// Equal counts, plus each interface of the first found in the second, means the two
			// sets are equal. Both arguments must be non-null, since GetType is called on them.
			if (interfaces1.Length != interfaces2.Length)
				return false;
			foreach (System.Type interf in interfaces1)
			{
				if (!interfaces2.Contains(interf))
					return false;
			}
			return true;
		}

		public static bool SameRenderers(IRasterRenderer r1, IRasterRenderer r2)
		{
			if (r1 is IRasterRGBRenderer && r2 is IRasterRGBRenderer)
				return true;
			if (r1 is IRasterUniqueValueRenderer && r2 is IRasterUniqueValueRenderer)
				return true;
			if (r1 is IRasterStretchColorRampRenderer && r2 is IRasterStretchColorRampRenderer)
				return true;
			if (r1 is IRasterClassifyColorRampRenderer && r2 is IRasterClassifyColorRampRenderer)
				return true;
			if (r1 is IRasterDiscreteColorRenderer && r2 is IRasterDiscreteColorRenderer)
				return true;
			// Two renderers that expose class info, but neither of which is one of the three
			// class-based kinds above, count as the same kind. Null arguments end at false because
			// is fails on null.
			if (r1 is IRasterRendererClassInfo && r2 is IRasterRendererClassInfo && !(r1 is IRasterClassifyColorRampRenderer)
				&& !(r1 is IRasterStretchColorRampRenderer) && !(r1 is IRasterUniqueValueRenderer) && !(r2 is IRasterClassifyColorRampRenderer)
				&& !(r2 is IRasterStretchColorRampRenderer) && !(r2 is IRasterUniqueValueRenderer))
				return true;
			return false;
		}
	}
}
