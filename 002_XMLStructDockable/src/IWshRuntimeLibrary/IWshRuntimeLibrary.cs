/*
 * Declares a COM interface for a shell shortcut object, exposing its full path read-only and its
 * target path read-write; calls go to the COM object through the runtime, with strings marshalled
 * as BSTRs.
 */
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The GUID must match the COM interface identifier, since ComImport and TypeIdentifier make
    /// the runtime bind and match this type by that identity rather than by its .NET name.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Reflection.DefaultMemberAttribute("FullName")]
    public interface IWshShortcut
    {

        /// <summary>
        /// Dispatch ID 0 marks the default property, consistent with the DefaultMember attribute
        /// above.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        string FullName
        {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        [System.Runtime.InteropServices.DispIdAttribute(1005)]
        string TargetPath
        {
            [System.Runtime.InteropServices.DispIdAttribute(1005)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1005)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
}
