using System.Runtime.InteropServices;

namespace NativeInterop
{
    // Win32 types. Module1 uses each only as a pointer type.
    internal struct HWND__ { }
    internal struct HICON__ { }
    internal struct _SECURITY_ATTRIBUTES { }

    // MFC types. Module1 reaches their fields only through its offsets; a size is given where a
    // caller allocates one, taken from those offsets (x86 layout).
    internal struct CObject { }
    internal struct CDumpContext { }
    internal struct CArchive { }
    internal struct CDataExchange { }
    [StructLayout(LayoutKind.Sequential, Size = 84)]
    internal struct CWnd { }
    internal struct CDialog { }
    [StructLayout(LayoutKind.Sequential, Size = 84)]
    internal struct CButton { }
    [StructLayout(LayoutKind.Sequential, Size = 84)]
    internal struct CProgressCtrl { }
    // vtable, data, size, max size, grow-by
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    internal struct CStringArray { }
    // A CString: the 32-bit address of its text
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CString { }
    internal struct SimpleStringBase { }

    // The program's own types
    internal struct CAboutDlg { }
    // Last control member at 1240, plus 84
    [StructLayout(LayoutKind.Sequential, Size = 1324)]
    internal struct CMigrationUtilityDlg { }
    internal struct CMUException { }
    internal struct CDataExporter { }
    internal struct CDataImporter { }
    internal enum eErrorTypeEnum { }
}
