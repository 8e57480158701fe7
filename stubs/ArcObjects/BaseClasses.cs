// Plain stand-in for ESRI.ArcGIS.ADF.BaseClasses: BaseCommand, BaseTool and BaseToolbar.
using System.Collections.Generic;
using System.Drawing;
using ESRI.ArcGIS.SystemUI;

namespace ESRI.ArcGIS.ADF.BaseClasses
{
    public abstract class BaseCommand : ICommand
    {
        protected string m_category, m_caption, m_message, m_toolTip, m_name;
        protected Bitmap m_bitmap;
        protected bool m_enabled = true, m_checked;

        public virtual string Caption { get { return m_caption; } }
        public virtual string Category { get { return m_category; } }
        public virtual bool Checked { get { return m_checked; } }
        public virtual bool Enabled { get { return m_enabled; } }
        public virtual string Message { get { return m_message; } }
        public virtual string Name { get { return m_name; } }
        public virtual string Tooltip { get { return m_toolTip; } }
        public virtual int Bitmap { get { return m_bitmap == null ? 0 : m_bitmap.GetHbitmap().ToInt32(); } }
        public abstract void OnCreate(object hook);
        public abstract void OnClick();
    }

    public abstract class BaseTool : BaseCommand, ITool
    {
        protected System.Windows.Forms.Cursor m_cursor;

        public virtual int Cursor { get { return m_cursor == null ? 0 : m_cursor.Handle.ToInt32(); } }
        public override void OnClick() { }
        public virtual void OnMouseDown(int Button, int Shift, int X, int Y) { }
        public virtual void OnMouseMove(int Button, int Shift, int X, int Y) { }
        public virtual void OnMouseUp(int Button, int Shift, int X, int Y) { }
        public virtual void Refresh(int hDC) { }
        public virtual bool Deactivate() { return true; }
    }

    public abstract class BaseToolbar : IToolBarDef
    {
        readonly List<KeyValuePair<string, bool>> items = new List<KeyValuePair<string, bool>>();
        bool group;

        protected void AddItem(string itemID) { items.Add(new KeyValuePair<string, bool>(itemID, group)); group = false; }
        protected void BeginGroup() { group = true; }

        public abstract string Caption { get; }
        public abstract string Name { get; }
        public int ItemCount { get { return items.Count; } }
        public void GetItemInfo(int pos, IItemDef itemDef)
        {
            itemDef.ID = items[pos].Key;
            itemDef.Group = items[pos].Value;
        }
    }
}
