/*
 * Plain data holders for layers and their sources. Layer carries a layer name, a title and a
 * visibility flag, and PGdbSource adds four descriptive strings on top of LayerSource. The three
 * collection types are named List subclasses for themes and layers. Every string field starts as
 * an empty string rather than null, and Visible starts as false.
 */
using System.Collections.Generic;

namespace XMLStructDockable
{
/// <summary>
/// Gemeinsame Basis der Layer eines Themas (TbPlusLayer, TbimsLayer).
/// </summary>
public class Layer
{
   private string layerName;
   private string title;
   private bool visible;

   public Layer()
   {
      layerName = "";
      title = "";
   }
   public string LayerName
   {
      get { return layerName; }
      set { layerName = value; }
   }
   public string Title
   {
      get { return title; }
      set { title = value; }
   }
   public bool Visible
   {
      get { return visible; }
      set { visible = value; }
   }
}

/// <summary>
/// Quelle aus einer Personal-Geodatabase (Feature-Klasse oder Tabelle eines Datasets).
/// </summary>
public class PGdbSource : LayerSource
{
   private string itemName;
   private string itemType;
   private string dataSetName;
   private string featureType;

   public PGdbSource()
   {
      itemName = "";
      itemType = "";
      dataSetName = "";
      featureType = "";
   }
   public string ItemName
   {
      get { return itemName; }
      set { itemName = value; }
   }
   public string ItemType
   {
      get { return itemType; }
      set { itemType = value; }
   }
   public string DataSetName
   {
      get { return dataSetName; }
      set { dataSetName = value; }
   }
   public string FeatureType
   {
      get { return featureType; }
      set { featureType = value; }
   }
}

/// <summary>
/// These list types add no members of their own; they only give List&lt;Thema&gt; and the two layer
/// lists a distinct type name.
/// </summary>
public class ThemaCollection : List<Thema>
{
}

public class TbPlusLayerCollection : List<TbPlusLayer>
{
}

public class TbimsLayerCollection : List<TbimsLayer>
{
}
}
