using System;
using ESRI.ArcGIS.Display;

namespace XMLStructDockable
{
	///<summary>RendererClass holds a category with a break value, a label and a symbol</summary>
    class RendererClass : ICloneable
    {
		public double Break;
		public string Label;
		public ISymbol Symb;
		
        #region ICloneable Members

        /// <summary>
        /// A shallow copy: the clone shares the same ISymbol instance, so changing the symbol
        /// through one object affects both.
        /// </summary>
        public object Clone()
        {
			RendererClass tempClass = new RendererClass();
			tempClass.Break = this.Break;
			tempClass.Label = this.Label;
			tempClass.Symb = this.Symb;
			return tempClass;
        }

        #endregion
    }
}
