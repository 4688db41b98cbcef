/*
 * Binds each control to item 1001 through DDX_Control with no exchange context, then drives it and
 * reads the result back, some of it through user32. Handle reads the window handle 32 bytes into
 * any control object, so the same helper serves every control, the dialog itself and each of its
 * members.
 */
using System.Runtime.InteropServices;
using NativeInterop;
using Xunit;

public unsafe class WindowTests
{
    [DllImport("user32.dll")]
    private static extern int IsWindowEnabled(HWND__* hWnd);

    [DllImport("user32.dll")]
    private static extern int GetDlgCtrlID(HWND__* hWnd);

    private static HWND__* Handle(void* control)
    {
        return *(HWND__**)((byte*)control + 32);
    }

    [Fact]
    public void ProgressBarKeepsRangeStepAndPosition()
    {
        CProgressCtrl bar = default;
        Module1.DDX_Control(null, 1001, (CWnd*)&bar);
        Module1.SetProgressRange(&bar, 10, 50);
        // Each setter returns the prior value: the step was 10, and the position 0 even though the
        // minimum is 10.
        Assert.Equal(10, Module1.SetProgressStep(&bar, 5));
        Assert.Equal(0, Module1.SetProgressPos(&bar, 20));
        // StepProgress returns the position before the step, so 20 moves to 25.
        Assert.Equal(20, Module1.StepProgress(&bar));
        Assert.Equal(25, Module1.SetProgressPos(&bar, 99));
        // Held at the maximum, then past it the bar starts over from the minimum
        Assert.Equal(50, Module1.StepProgress(&bar));
        Assert.Equal(10, Module1.StepProgress(&bar));
    }

    [Fact]
    public void CheckStateReadsBack()
    {
        CButton box = default;
        Module1.DDX_Control(null, 1001, (CWnd*)&box);
        Module1.SetCheckState(&box, 1);
        Assert.Equal(1, Module1.GetCheckState(&box));
        Module1.SetCheckState(&box, 0);
        Assert.Equal(0, Module1.GetCheckState(&box));
    }

    [Fact]
    public void DisableAndEnableWindow()
    {
        CWnd button = default;
        Module1.DDX_Control(null, 1001, &button);
        Module1.DisableWindow(&button);
        Assert.Equal(0, IsWindowEnabled(Handle(&button)));
        Module1.EnableWindowOn(&button);
        Assert.NotEqual(0, IsWindowEnabled(Handle(&button)));
    }

    [Fact]
    public void MigrationDialogBindsEachControlToItsMember()
    {
        // Paired by index, so id 1002 must be found at byte 232; the offsets are 84 bytes apart,
        // one control object each.
        int[] ids = { 1002, 1003, 1005, 1006, 1007, 1011, 1009, 1010, 1012, 1000, 2, 1008, 1013, 1015 };
        int[] offsets = { 232, 148, 316, 400, 484, 568, 652, 736, 820, 904, 988, 1072, 1156, 1240 };
        CMigrationUtilityDlg dialog = default;
        Assert.NotEqual(0, Module1.CreateDialog((CDialog*)&dialog, 102u, null));
        Assert.True(Handle(&dialog) != null);

        Module1.ExchangeMigrationControls(&dialog, null);
        for (int i = 0; i < ids.Length; i++)
        {
            Assert.Equal(ids[i], GetDlgCtrlID(Handle((byte*)&dialog + offsets[i])));
        }
    }

    [Fact]
    public void ShowMessageAnswersWithTheFirstButton()
    {
        // MB_OK, MB_OKCANCEL, MB_ABORTRETRYIGNORE, MB_YESNOCANCEL, MB_YESNO, MB_RETRYCANCEL
        int[] answers = { 1, 1, 3, 6, 6, 4 };
        // The loop index is the style value 0 to 5, and each expected answer is the id of that
        // style's first button.
        for (uint type = 0; type < answers.Length; type++)
        {
            Assert.Equal(answers[type], Module1.ShowMessage(null, FolderTests.Sz("text"), FolderTests.Sz("caption"), type));
        }
    }
}
