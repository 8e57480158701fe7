/*
 * Declares two short-based flag enums whose single-bit members combine by bitwise OR, plus a plain
 * enum of item actions.
 */
using System;

namespace XMLStructDockable
{
    [Flags]
    public enum ThemaChangeType : short
    {
        tcNothing = 0,
        tcName = 1,
        tcFachbereich = 2,
        tcGruppe = 4,
        tcPosGruppe = 8,
        tcPosThema = 16,
        tcIsLayer = 32,
        tcGISData = 64,
        tcCopyFiles = 128,
    }

    [Flags]
    public enum LayerSaveState : short
    {
        TB_LAYER_UNKNOWN = 0,
        lssNoGIS = 1,
        lssNoProject = 2,
        lssNoActView = 4,
        lssNoActLayer = 8,
        lssOneActLayer = 16,
        lssMultipleActLayer = 32,
        lssGroupLayer = 64,
        lssActWMSMapLayer = 128,
        /// <summary>
        /// Composite value 352 also sets the bits of lssGroupLayer and lssMultipleActLayer, so a
        /// mask test for it succeeds only if all three bits are present.
        /// </summary>
        lssActWMSLayer = 256 + 64 + 32,
        lssObjectsSelected = 512 + 256 + 32,
    }

    public enum ActionType
    {
        atFBRename,  //0
        atFBDelete,  //1
        atEtrgRename, //2
        atEtrgDelete, //3
        atEtrgSave, //4
        atEtrgMove, //5
        atEtrgCopy, //6
    }
}
