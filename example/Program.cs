using System;
using System.Runtime.InteropServices;
using NativeInterop;

// Does the dialog program's part: binds the migration dialog, lists the file names, makes the
// folder of each ready while the progress bar steps, and reports with a message box.
internal static unsafe class Program
{
    // Stands in for the CString constructor that the program calls
    [DllImport("mfc140.dll")]
    private static extern void ConstructString(CString* str, sbyte* psz);

    private static sbyte* Sz(string s)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(s);
    }

    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <folder> <file name>...");
            return 1;
        }

        CMigrationUtilityDlg dialog = default;
        Console.WriteLine("CreateDialog: " + Module1.CreateDialog((CDialog*)&dialog, 102u, null));
        Module1.ExchangeMigrationControls(&dialog, null);
        // The example's choice of bound members: 1002 as the progress bar, 1003 as the check box
        // and 2 (Cancel) as the button
        CProgressCtrl* bar = (CProgressCtrl*)((byte*)&dialog + 232);
        CButton* box = (CButton*)((byte*)&dialog + 148);
        CWnd* button = (CWnd*)((byte*)&dialog + 988);

        CStringArray names = default;
        for (int i = 1; i < args.Length; i++)
        {
            CString name;
            ConstructString(&name, Sz(args[i]));
            Console.WriteLine("AddStringArrayElement " + args[i] + ": " + Module1.AddStringArrayElement(&names, &name));
        }
        int count = Module1.GetStringArrayCount(&names);
        Module1.SetProgressRange(bar, 0, (short)count);
        Console.WriteLine("GetStringArrayCount: " + count + ", SetProgressStep: " + Module1.SetProgressStep(bar, 1));

        int ready = 0;
        for (int i = 0; i < count; i++)
        {
            CString* name = Module1.GetStringArrayElementAt(&names, i);
            string path = args[0] + "\\" + new string(Module1.GetStringPointer((SimpleStringBase*)name));
            bool made = Module1.EnsureParentDirectory(Sz(path));
            ready += made ? 1 : 0;
            Console.WriteLine("EnsureParentDirectory " + path + ": " + made + ", StepProgress: " + Module1.StepProgress(bar));
        }

        Module1.SetCheckState(box, 1);
        Console.WriteLine("GetCheckState: " + Module1.GetCheckState(box));
        Module1.DisableWindow(button);
        Module1.EnableWindowOn(button);
        Console.WriteLine("DisableWindow, EnableWindowOn: done");

        int answer = Module1.ShowMessage((CWnd*)&dialog, Sz(ready + " of " + count + " folders ready"), Sz("Migration"), 0u);
        Console.WriteLine("ShowMessage: " + answer);
        return 0;
    }
}
