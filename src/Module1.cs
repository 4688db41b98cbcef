/*
 * Gives managed code direct access to native MFC dialog, control and string-array objects by
 * reading fields at fixed byte offsets from raw pointers and calling Win32, C runtime and MFC
 * exports through P/Invoke. Control wrappers read the window handle stored at a shared offset and
 * send progress-bar or button messages to it with SendMessageA. String-array helpers read the
 * count and data pointer from the array object and bounds-check before indexing, raising the MFC
 * invalid-argument exception otherwise. The directory helpers create a folder recursively, making
 * each missing ancestor before the folder itself.
 */
using System.Runtime.InteropServices;
using System.Security;
using NativeInterop;

internal unsafe class Module1
{
    private const uint PBM_SETRANGE = 0x0401;
    private const uint PBM_SETPOS = 0x0402;
    private const uint PBM_SETSTEP = 0x0404;
    private const uint PBM_STEPIT = 0x0405;
    private const uint BM_GETCHECK = 0x00F0;
    private const uint BM_SETCHECK = 0x00F1;
    private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;
    private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

    /// <summary>
    /// Every control and window wrapper here reads its HWND from this byte offset, so each object
    /// passed to them must have that layout.
    /// </summary>
    private const int WindowHandleOffset = 32;
    /// <summary>
    /// The array helpers read the element buffer pointer at offset 4 and the element count at
    /// offset 8, and step 4 bytes per element.
    /// </summary>
    private const int StringArrayDataOffset = 4;
    private const int StringArraySizeOffset = 8;
    private const int StringElementSize = 4;
    private const int ErrorTypeOffset = 12;
    private const int ErrorCodeOffset = 24;
    private const int DialogFlagOffset = 116;
    private const int DialogIconOffset = 120;

    // Control ids of the migration dialog and the offsets of the members bound to them
    private static readonly int[] DialogControlIds =
    {
        1002, 1003, 1005, 1006, 1007, 1011, 1009, 1010, 1012, 1000, 2, 1008, 1013, 1015
    };

    /// <summary>
    /// Must stay parallel to DialogControlIds: entry i binds control id i to the member at byte
    /// offset i, so both tables need the same length and order.
    /// </summary>
    private static readonly int[] DialogControlOffsets =
    {
        232, 148, 316, 400, 484, 568, 652, 736, 820, 904, 988, 1072, 1156, 1240
    };

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint GetFileAttributesA(sbyte* lpFileName);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int CreateDirectoryA(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes);

    [DllImport("kernel32.dll")]
    public static extern int lstrlenA(sbyte* lpString);

    [DllImport("user32.dll")]
    public static extern int SendMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam);

    [DllImport("user32.dll")]
    public static extern int EnableWindow(HWND__* hWnd, int bEnable);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern sbyte* _strdup(sbyte* source);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern sbyte* strrchr(sbyte* source, int character);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void free(void* memory);

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void AfxThrowInvalidArgException();

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl);

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void SetAtGrow(CStringArray* array, int nIndex, CString* newElement);

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int StringCompare(CString* str, sbyte* psz);

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* GetStringPointer(SimpleStringBase* str);

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WndMessageBox(CWnd* window, sbyte* lpszText, sbyte* lpszCaption, uint nType);

    [DllImport("mfc140.dll")]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CreateDialog(CDialog* dialog, sbyte* lpszTemplateName, CWnd* pParentWnd);

    /// <summary>
    /// Reads the error kind stored as an int at byte 12 of the exception object and casts it to the
    /// enum without checking its range.
    /// </summary>
    internal static eErrorTypeEnum GetErrorType(CMUException* p)
    {
        return (eErrorTypeEnum)(*(int*)((byte*)p + ErrorTypeOffset));
    }

    /// <summary>
    /// Reads the error code as an unsigned int at byte 24.
    /// </summary>
    internal static uint GetErrorCode(CMUException* p)
    {
        return *(uint*)((byte*)p + ErrorCodeOffset);
    }

    internal static CDataExporter* AsDataExporter(CDataExporter* p)
    {
        return p;
    }

    /// <summary>
    /// Returns the element's address, not a copy; with data pointer D and nIndex 2 the result is D
    /// + 8. A negative or too-large index goes to the MFC invalid-argument throw, and the null
    /// return is reached only if that call returns.
    /// </summary>
    internal static CString* GetStringArrayElementAt(CStringArray* p, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((byte*)p + StringArraySizeOffset))
        {
            return (CString*)(*(int*)((byte*)p + StringArrayDataOffset) + nIndex * StringElementSize);
        }
        AfxThrowInvalidArgException();
        return null;
    }

    internal static int CreateDirectory(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        return CreateDirectoryA(lpPathName, lpSecurityAttributes);
    }

    internal static int StepProgress(CProgressCtrl* p)
    {
        // PBM_STEPIT advances by the step set through SetProgressStep; both wParam and lParam are
        // unused.
        return SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), PBM_STEPIT, 0u, 0);
    }

    internal static int SetProgressPos(CProgressCtrl* p, int nPos)
    {
        return SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), PBM_SETPOS, (uint)nPos, 0);
    }

    /// <summary>
    /// Generic form of the wrappers below: any message and parameters go to the window handle read
    /// from the object, and SendMessageA's result is passed back.
    /// </summary>
    internal static int SendWindowMessage(CWnd* p, uint message, uint wParam, int lParam)
    {
        return SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), message, wParam, lParam);
    }

    internal static CString* GetStringArrayItem(CStringArray* p, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((byte*)p + StringArraySizeOffset))
        {
            return (CString*)(*(int*)((byte*)p + StringArrayDataOffset) + nIndex * StringElementSize);
        }
        AfxThrowInvalidArgException();
        return null;
    }

    internal static int SetProgressStep(CProgressCtrl* p, int nStep)
    {
        return SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), PBM_SETSTEP, (uint)nStep, 0);
    }

    internal static void SetProgressRange(CProgressCtrl* p, short nLower, short nUpper)
    {
        // PBM_SETRANGE packs both bounds into lParam, lower in the low word and upper in the high
        // word; 0 and 100 give (100 << 16) | 0 = 6553600. Casting through ushort keeps a negative
        // bound from sign-extending into the other half.
        SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), PBM_SETRANGE, 0u, ((ushort)nUpper << 16) | (ushort)nLower);
    }

    internal static int GetStringArrayCount(CStringArray* p)
    {
        // Reads the count directly from the array object; an empty array gives 0.
        return *(int*)((byte*)p + StringArraySizeOffset);
    }

    internal static CDataImporter* AsDataImporter(CDataImporter* p)
    {
        return p;
    }

    internal static int AddStringArrayElement(CStringArray* p, CString* newElement)
    {
        // Using the current count as the index makes SetAtGrow enlarge the array by one, so the
        // returned value is the new element's position.
        int index = *(int*)((byte*)p + StringArraySizeOffset);
        SetAtGrow(p, index, newElement);
        return index;
    }

    internal static void DumpObject(CObject* p, CDumpContext* dc)
    {
    }

    internal static void ObjectCleanup(CObject* p)
    {
    }

    internal static void SerializeObject(CObject* p, CArchive* ar)
    {
    }

    internal static void ExchangeAboutData(CAboutDlg* p, CDataExchange* pDX)
    {
    }

    internal static void ExchangeMigrationControls(CMigrationUtilityDlg* p, CDataExchange* pDX)
    {
        for (int i = 0; i < DialogControlIds.Length; i++)
        {
            // Each pass binds one control id to the member at the matching offset of the dialog
            // object.
            DDX_Control(pDX, DialogControlIds[i], (CWnd*)((byte*)p + DialogControlOffsets[i]));
        }
    }

    internal static bool GetDialogFlag(CMigrationUtilityDlg* p)
    {
        // Any nonzero byte at offset 116 counts as true.
        return *((byte*)p + DialogFlagOffset) != 0;
    }

    internal static HICON__* GetDialogIcon(CMigrationUtilityDlg* p)
    {
        return *(HICON__**)((byte*)p + DialogIconOffset);
    }

    internal static bool StringsEqual(CString* str1, CString* str2)
    {
        // Passes the second string's raw character pointer, so the result matches StringEqualsSz
        // on that text.
        return StringCompare(str1, GetStringPointer((SimpleStringBase*)str2)) == 0;
    }

    internal static bool StringEqualsSz(CString* str1, sbyte* psz2)
    {
        return StringCompare(str1, psz2) == 0;
    }

    internal static int CreateDialog(CDialog* p, uint nIDTemplate, CWnd* pParentWnd)
    {
        // Passes the numeric template id as a pointer whose value is the id, the resource-id form
        // MFC accepts in place of a name; the ushort cast keeps only the low 16 bits of
        // nIDTemplate.
        return CreateDialog(p, (sbyte*)(ushort)nIDTemplate, pParentWnd);
    }

    internal static int ShowMessage(CWnd* p, sbyte* lpszText, sbyte* lpszCaption, uint nType)
    {
        return WndMessageBox(p, lpszText, lpszCaption, nType);
    }

    internal static void SetCheckState(CButton* p, int nCheck)
    {
        // The check state travels in wParam of BM_SETCHECK.
        SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), BM_SETCHECK, (uint)nCheck, 0);
    }

    internal static int GetCheckState(CButton* p)
    {
        return SendMessageA(*(HWND__**)((byte*)p + WindowHandleOffset), BM_GETCHECK, 0u, 0);
    }

    internal static void DisableWindow(CWnd* p)
    {
        EnableWindow(*(HWND__**)((byte*)p + WindowHandleOffset), 0);
    }

    internal static void EnableWindowOn(CWnd* p)
    {
        EnableWindow(*(HWND__**)((byte*)p + WindowHandleOffset), 1);
    }

    internal static void ExchangeData(CWnd* p, CDataExchange* pDX)
    {
    }

    // Creates the folder and any missing parent folders
    internal static bool EnsureDirectoryExists(sbyte* szFolder)
    {
        // A null or empty path returns false without touching the file system.
        if (szFolder == null || lstrlenA(szFolder) == 0)
        {
            return false;
        }

        uint attributes = GetFileAttributesA(szFolder);
        // For an existing path the result is true only if it is a directory; an existing file of
        // that name gives false.
        if (attributes != INVALID_FILE_ATTRIBUTES)
        {
            return (attributes & FILE_ATTRIBUTE_DIRECTORY) == FILE_ATTRIBUTE_DIRECTORY;
        }

        // Works on a copy because cutting at the last backslash writes a terminator into the
        // string.
        sbyte* parent = _strdup(szFolder);
        sbyte* lastSeparator = strrchr(parent, '\\');
        // Trace for "a\b\c" with nothing existing: the call recurses on "a\b", which recurses on
        // "a"; "a" has no backslash, so it is created directly, then "a\b", then "a\b\c".
        if (lastSeparator != null)
        {
            *lastSeparator = 0;
            if (!EnsureDirectoryExists(parent))
            {
                // The copy is freed on this early return as well, so each path out of the function
                // releases it once.
                free(parent);
                return false;
            }
        }
        free(parent);

        // CreateDirectoryA returns zero on failure; the Win32 error is left for GetLastError
        // because the import sets last error.
        if (CreateDirectoryA(szFolder, null) == 0)
        {
            return false;
        }
        return true;
    }

    // Makes sure the folder that will hold the given file exists
    internal static bool EnsureParentDirectory(sbyte* szFilePath)
    {
        // Works on a copy so the file name can be cut off without altering the caller's string.
        sbyte* folder = _strdup(szFilePath);
        bool result = false;
        sbyte* lastSeparator = strrchr(folder, '\\');
        // A bare file name such as "data.txt" has no backslash and yields false, while
        // "out\data.txt" ensures "out" exists.
        if (lastSeparator != null)
        {
            *lastSeparator = 0;
            result = EnsureDirectoryExists(folder);
        }
        // The copy is released whether or not a folder was found in the path.
        free(folder);
        return result;
    }
}
