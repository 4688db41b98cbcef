/*
 * Checks the two folder helpers on real folders under a fresh temp root: EnsureDirectoryExists
 * creates every missing level and succeeds on a folder that already exists, but fails when the
 * path is empty, names a file, or runs through one, while EnsureParentDirectory creates only the
 * folders above a file name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class FolderTests
{
    // A fresh folder under the temp folder, written with backslashes below it as the program does
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Shared with StringTests to pass .NET strings as the ANSI text the native calls take.
    /// </summary>
    internal static sbyte* Sz(string s)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(s);
    }

    [Fact]
    public void EnsureDirectoryExistsCreatesMissingParents()
    {
        Assert.True(Module1.EnsureDirectoryExists(Sz(root + "\\a\\b\\c")));
        Assert.True(Directory.Exists(Path.Combine(root, "a", "b", "c")));
        Assert.True(Module1.EnsureDirectoryExists(Sz(root + "\\a")));

        File.WriteAllText(Path.Combine(root, "file"), "");
        Assert.False(Module1.EnsureDirectoryExists(Sz(root + "\\file")));
        // The file stops the walk, so no folder can be made below it.
        Assert.False(Module1.EnsureDirectoryExists(Sz(root + "\\file\\sub")));
        Assert.False(Module1.EnsureDirectoryExists(Sz("")));
    }

    [Fact]
    public void EnsureParentDirectoryCreatesTheFileFolderOnly()
    {
        Assert.True(Module1.EnsureParentDirectory(Sz(root + "\\x\\y\\f.txt")));
        Assert.True(Directory.Exists(Path.Combine(root, "x", "y")));
        Assert.False(Path.Exists(Path.Combine(root, "x", "y", "f.txt")));

        // A bare file name has nothing above it to create, and the call reports false.
        Assert.False(Module1.EnsureParentDirectory(Sz("f.txt")));
    }
}
