// Plain stand-in for ArcObjects' Display: colours, symbols that keep their properties (no drawing), the screen display and its display transformation.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public interface IColor { int RGB { get; set; } bool UseWindowsDithering { get; set; } bool NullColor { get; set; } byte Transparency { get; set; } }
    public interface IRgbColor : IColor { int Red { get; set; } int Green { get; set; } int Blue { get; set; } }
    // RGB is packed as R + 256*G + 65536*B (red in the low byte).
    public class RgbColorClass : IRgbColor
    {
        public int RGB { get; set; }
        public bool UseWindowsDithering { get; set; }
        public bool NullColor { get; set; }
        public byte Transparency { get; set; } = 255;
        public int Red { get { return RGB & 0xFF; } set { RGB = (RGB & ~0xFF) | (value & 0xFF); } }
        public int Green { get { return (RGB >> 8) & 0xFF; } set { RGB = (RGB & ~0xFF00) | ((value & 0xFF) << 8); } }
        public int Blue { get { return (RGB >> 16) & 0xFF; } set { RGB = (RGB & ~0xFF0000) | ((value & 0xFF) << 16); } }
    }

    public interface IColorRamp { IColor get_Color(int index); }
    // A ramp between two colours, linear in R, G and B.
    public class AlgorithmicColorRampClass : IColorRamp
    {
        public int Size { get; set; }
        public IColor FromColor { get; set; }
        public IColor ToColor { get; set; }
        /// <summary>
        /// Colours are computed on each call from FromColor, ToColor and Size, with no CreateRamp
        /// step first as ArcObjects' colour ramps need.
        /// </summary>
        public IColor get_Color(int index)
        {
            IRgbColor a = (FromColor as IRgbColor) ?? new RgbColorClass(), b = (ToColor as IRgbColor) ?? new RgbColorClass { RGB = 0xFFFFFF };
            double t = Size > 1 ? (double)index / (Size - 1) : 0;
            return new RgbColorClass { Red = (int)(a.Red + t * (b.Red - a.Red)), Green = (int)(a.Green + t * (b.Green - a.Green)), Blue = (int)(a.Blue + t * (b.Blue - a.Blue)) };
        }
    }

    /// <summary>
    /// These style enums declare no members, unlike ArcObjects, which names every style; here only
    /// the default 0 can be given without a cast.
    /// </summary>
    public enum esriSimpleFillStyle { }
    public enum esriSimpleLineStyle { }
    public enum esriSimpleMarkerStyle { }

    public interface ISymbol { }
    public interface IFillSymbol : ISymbol { IColor Color { get; set; } ILineSymbol Outline { get; set; } }
    public interface ISimpleFillSymbol : IFillSymbol { esriSimpleFillStyle Style { get; set; } }
    public interface ILineSymbol : ISymbol { IColor Color { get; set; } double Width { get; set; } }
    public interface ISimpleLineSymbol : ILineSymbol { esriSimpleLineStyle Style { get; set; } }
    public interface IMarkerSymbol : ISymbol { IColor Color { get; set; } double Size { get; set; } double Angle { get; set; } double XOffset { get; set; } double YOffset { get; set; } }
    public interface ISimpleMarkerSymbol : IMarkerSymbol { esriSimpleMarkerStyle Style { get; set; } bool Outline { get; set; } double OutlineSize { get; set; } IColor OutlineColor { get; set; } }
    public class SimpleLineSymbolClass : ISimpleLineSymbol { public IColor Color { get; set; } = new RgbColorClass(); public double Width { get; set; } = 1; public esriSimpleLineStyle Style { get; set; } }
    public class SimpleFillSymbolClass : ISimpleFillSymbol { public IColor Color { get; set; } = new RgbColorClass(); public ILineSymbol Outline { get; set; } = new SimpleLineSymbolClass(); public esriSimpleFillStyle Style { get; set; } }
    public class SimpleMarkerSymbolClass : ISimpleMarkerSymbol, IMask
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public double Size { get; set; } = 8;
        public double Angle { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public esriSimpleMarkerStyle Style { get; set; }
        public bool Outline { get; set; }
        public double OutlineSize { get; set; } = 1;
        public IColor OutlineColor { get; set; } = new RgbColorClass();
        public IFillSymbol MaskSymbol { get; set; }
        public double MaskSize { get; set; }
        public esriMaskStyle MaskStyle { get; set; }
    }

    public interface ILayerVisible { bool get_LayerVisible(int index); void set_LayerVisible(int index, bool visible); }
    public interface ILayerColorLock { bool get_LayerColorLock(int index); void set_LayerColorLock(int index, bool locked); }
    public interface IMultiLayerMarkerSymbol : IMarkerSymbol { int LayerCount { get; } IMarkerSymbol get_Layer(int index); void AddLayer(IMarkerSymbol layer); }
    public interface IMultiLayerLineSymbol : ILineSymbol { int LayerCount { get; } ILineSymbol get_Layer(int index); void AddLayer(ILineSymbol layer); }
    public interface IMultiLayerFillSymbol : IFillSymbol { int LayerCount { get; } IFillSymbol get_Layer(int index); void AddLayer(IFillSymbol layer); }
    // Symbol layers: AddLayer puts the new layer on top (index 0), as ArcObjects does.
    public abstract class MultiLayerSymbol<T> : ILayerVisible, ILayerColorLock, IMask where T : class
    {
        protected readonly List<T> layers = new List<T>();
        readonly List<bool> visible = new List<bool>(), locked = new List<bool>();
        public int LayerCount { get { return layers.Count; } }
        public T get_Layer(int index) { return layers[index]; }
        public void AddLayer(T layer) { layers.Insert(0, layer); visible.Insert(0, true); locked.Insert(0, false); }
        public bool get_LayerVisible(int index) { return visible[index]; }
        public void set_LayerVisible(int index, bool v) { visible[index] = v; }
        public bool get_LayerColorLock(int index) { return locked[index]; }
        public void set_LayerColorLock(int index, bool v) { locked[index] = v; }
        public IFillSymbol MaskSymbol { get; set; }
        public double MaskSize { get; set; }
        public esriMaskStyle MaskStyle { get; set; }
    }
    public class MultiLayerMarkerSymbolClass : MultiLayerSymbol<IMarkerSymbol>, IMultiLayerMarkerSymbol
    {
        /// <summary>
        /// The setter gives the colour to every layer and ignores the locks kept by
        /// set_LayerColorLock, whereas ArcObjects leaves the colour of a locked layer unchanged.
        /// </summary>
        public IColor Color { get { return layers.Count > 0 ? layers[0].Color : null; } set { foreach (var l in layers) l.Color = value; } }
        /// <summary>
        /// Size only stores a number here and neither reads nor resizes the layers; in ArcObjects
        /// it is the size of the largest layer, and setting it scales the layers.
        /// </summary>
        public double Size { get; set; }
        public double Angle { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
    }
    public class MultiLayerLineSymbolClass : MultiLayerSymbol<ILineSymbol>, IMultiLayerLineSymbol
    {
        public IColor Color { get { return layers.Count > 0 ? layers[0].Color : null; } set { foreach (var l in layers) l.Color = value; } }
        public double Width { get; set; }
    }
    public class MultiLayerFillSymbolClass : MultiLayerSymbol<IFillSymbol>, IMultiLayerFillSymbol
    {
        public IColor Color { get { return layers.Count > 0 ? layers[0].Color : null; } set { foreach (var l in layers) l.Color = value; } }
        public ILineSymbol Outline { get; set; }
    }

    public enum esriMaskStyle { esriMSNone, esriMSHalo }
    public interface IMask { IFillSymbol MaskSymbol { get; set; } double MaskSize { get; set; } esriMaskStyle MaskStyle { get; set; } }

    public enum esriTextHorizontalAlignment { esriTHALeft, esriTHACenter, esriTHARight, esriTHAFull }
    public enum esriTextVerticalAlignment { esriTVATop, esriTVACenter, esriTVABaseline, esriTVABottom }
    public enum esriTextPosition { esriTPNormal, esriTPSuperscript, esriTPSubscript }
    public enum esriTextCase { esriTCNormal, esriTCLowercase, esriTCAllCaps, esriTCSmallCaps }

    public interface ITextSymbol : ISymbol
    {
        double Angle { get; set; }
        IColor Color { get; set; }
        double Size { get; set; }
        esriTextHorizontalAlignment HorizontalAlignment { get; set; }
        esriTextVerticalAlignment VerticalAlignment { get; set; }
        stdole.IFontDisp Font { get; set; }
        string Text { get; set; }
    }
    public interface ISimpleTextSymbol : ITextSymbol { double XOffset { get; set; } double YOffset { get; set; } }
    public interface IFormattedTextSymbol : ITextSymbol
    {
        double CharacterSpacing { get; set; }
        double Leading { get; set; }
        double CharacterWidth { get; set; }
        double WordSpacing { get; set; }
        esriTextPosition Position { get; set; }
        esriTextCase Case { get; set; }
        IFillSymbol FillSymbol { get; set; }
        IColor ShadowColor { get; set; }
        double ShadowXOffset { get; set; }
        double ShadowYOffset { get; set; }
    }
    public class TextSymbolClass : ISimpleTextSymbol, IFormattedTextSymbol, IMask
    {
        public double Angle { get; set; }
        public IColor Color { get; set; } = new RgbColorClass();
        public double Size { get; set; } = 8;
        public esriTextHorizontalAlignment HorizontalAlignment { get; set; } = esriTextHorizontalAlignment.esriTHACenter;
        public esriTextVerticalAlignment VerticalAlignment { get; set; } = esriTextVerticalAlignment.esriTVABaseline;
        public stdole.IFontDisp Font { get; set; } = new stdole.StdFontClass();
        public string Text { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public double CharacterSpacing { get; set; }
        public double Leading { get; set; }
        public double CharacterWidth { get; set; } = 100;
        public double WordSpacing { get; set; } = 100;
        public esriTextPosition Position { get; set; }
        public esriTextCase Case { get; set; }
        public IFillSymbol FillSymbol { get; set; }
        public IColor ShadowColor { get; set; } = new RgbColorClass();
        public double ShadowXOffset { get; set; }
        public double ShadowYOffset { get; set; }
        public IFillSymbol MaskSymbol { get; set; }
        public double MaskSize { get; set; } = 2;
        public esriMaskStyle MaskStyle { get; set; }
    }

    public struct tagRECT { public int left, top, right, bottom; }

    public interface IDisplayTransformation { double Resolution { get; set; } IPoint ToMapPoint(int x, int y); void FromMapPoint(IPoint mapPoint, out int x, out int y); }
    // Maps a fixed device frame of Width x Height pixels linearly onto the view's current extent (y grows downwards on the device).
    public class DisplayTransformationClass : IDisplayTransformation
    {
        public const int Width = 800, Height = 600;
        readonly Func<IEnvelope> getExtent;
        public DisplayTransformationClass(Func<IEnvelope> getExtent) { this.getExtent = getExtent; }
        public double Resolution { get; set; } = 96;
        public IPoint ToMapPoint(int x, int y)
        {
            IEnvelope e = getExtent();
            return new PointClass(e.XMin + x * e.Width / Width, e.YMax - y * e.Height / Height) { SpatialReference = e.SpatialReference };
        }
        public void FromMapPoint(IPoint p, out int x, out int y)
        {
            IEnvelope e = getExtent();
            x = (int)Math.Round((p.X - e.XMin) * Width / e.Width);
            y = (int)Math.Round((e.YMax - p.Y) * Height / e.Height);
        }
    }

    public interface IScreenDisplay { IDisplayTransformation DisplayTransformation { get; } void UpdateWindow(); }
    public interface IScreenDisplay2 : IScreenDisplay { int BackgroundRGB { get; set; } }
    public class ScreenDisplayClass : IScreenDisplay2
    {
        public ScreenDisplayClass(IDisplayTransformation transformation) { DisplayTransformation = transformation; }
        public IDisplayTransformation DisplayTransformation { get; private set; }
        public int BackgroundRGB { get; set; } = 0xFFFFFF;
        /// <summary>
        /// UpdateWindow has an empty body, so nothing is drawn, while ArcObjects redraws the
        /// invalid parts of the display's window.
        /// </summary>
        public void UpdateWindow() { }
    }

    public class CancelTrackerClass : ITrackCancel { }
}
