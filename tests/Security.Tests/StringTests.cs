/*
 * Fills a list with two natively constructed strings and checks that each add returns the new
 * item's index and that the count matches. It then checks that both read calls find the right
 * item, that both comparisons tell a match from a mismatch, and that reads outside the list return
 * null.
 */
using System.Runtime.InteropServices;
using NativeInterop;
using Xunit;

public unsafe class StringTests
{
    // Stands in for the CString constructor that the program calls
    [DllImport("mfc140.dll")]
    private static extern void ConstructString(CString* str, sbyte* psz);

    [Fact]
    public void StringListAddsReadsAndCompares()
    {
        CStringArray list = default;
        CString alpha, beta;
        ConstructString(&alpha, FolderTests.Sz("alpha"));
        ConstructString(&beta, FolderTests.Sz("beta"));

        Assert.Equal(0, Module1.AddStringArrayElement(&list, &alpha));
        Assert.Equal(1, Module1.AddStringArrayElement(&list, &beta));
        Assert.Equal(2, Module1.GetStringArrayCount(&list));

        Assert.True(Module1.StringEqualsSz(Module1.GetStringArrayElementAt(&list, 1), FolderTests.Sz("beta")));
        Assert.False(Module1.StringEqualsSz(Module1.GetStringArrayElementAt(&list, 1), FolderTests.Sz("alpha")));
        Assert.True(Module1.StringsEqual(Module1.GetStringArrayItem(&list, 0), &alpha));
        Assert.False(Module1.StringsEqual(Module1.GetStringArrayItem(&list, 0), &beta));

        // 2 is one past the last index and -1 is below zero, so neither names an item.
        foreach (int index in new[] { 2, -1 })
        {
            Assert.True(Module1.GetStringArrayElementAt(&list, index) == null);
            Assert.True(Module1.GetStringArrayItem(&list, index) == null);
        }
    }
}
