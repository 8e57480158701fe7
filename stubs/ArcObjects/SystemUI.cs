// Plain stand-in for ArcObjects' SystemUI: the command, tool and toolbar definition interfaces the host calls.
namespace ESRI.ArcGIS.SystemUI
{
    /// <summary>
    /// ArcObjects' ICommand also declares HelpContextID and HelpFile, which are left out here.
    /// </summary>
    public interface ICommand
    {
        int Bitmap { get; }
        string Caption { get; }
        string Category { get; }
        bool Checked { get; }
        bool Enabled { get; }
        string Message { get; }
        string Name { get; }
        string Tooltip { get; }
        void OnClick();
        void OnCreate(object hook);
    }

    public interface ITool
    {
        int Cursor { get; }
        bool Deactivate();
        void OnMouseDown(int button, int shift, int x, int y);
        void OnMouseMove(int button, int shift, int x, int y);
        void OnMouseUp(int button, int shift, int x, int y);
        void Refresh(int hdc);
    }

    public interface IItemDef { string ID { get; set; } bool Group { get; set; } }
    public class ItemDefClass : IItemDef { public string ID { get; set; } public bool Group { get; set; } }

    public interface IToolBarDef { int ItemCount { get; } string Caption { get; } string Name { get; } void GetItemInfo(int pos, IItemDef itemDef); }
}
