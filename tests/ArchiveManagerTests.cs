/*
 * Tests ArchiveManager extraction and entry lookup against archives built at run time in a fresh
 * temporary folder, plus a password-protected archive read from the test output folder. The
 * constructor creates the folder and sets a comma-decimal culture, MakeZip writes entries there,
 * and Dispose deletes the folder and all extracted files. Failures are expected as false returns,
 * not exceptions.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using ArchiveDoom;
using Xunit;

public class ArchiveManagerTests : IDisposable
{
    /// <summary>
    /// A random GUID name gives each test class instance its own folder, and xUnit builds one
    /// instance per test, so tests don't share files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public ArchiveManagerTests()
    {
        CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        Directory.CreateDirectory(dir);
    }

    public void Dispose() => Directory.Delete(dir, true);

    private string MakeZip(params (string Name, byte[] Data)[] entries)
    {
        // The name is fixed and Create mode fails on an existing file, so each test builds at most
        // one archive.
        string zip = Path.Combine(dir, "made.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            foreach (var (name, data) in entries)
                using (var stream = archive.CreateEntry(name, CompressionLevel.Optimal).Open())
                    stream.Write(data);
        return zip;
    }

    [Fact]
    public void UnZipFolderExtractsDeflatedEntries()
    {
        byte[] top = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("1.234,50 zł\n", 50)));
        // Cycling 0 to 6 makes the bytes compress, and the sub/ prefix needs a folder created on
        // extraction.
        byte[] nested = Enumerable.Range(0, 3000).Select(i => (byte)(i % 7)).ToArray();
        string zip = MakeZip(("top.txt", top), ("sub/nested.bin", nested));

        string outDir = Path.Combine(dir, "out");
        Assert.True(ArchiveManager.UnZipFolder(outDir, zip, null));
        Assert.Equal(top, File.ReadAllBytes(Path.Combine(outDir, "top.txt")));
        Assert.Equal(nested, File.ReadAllBytes(Path.Combine(outDir, "sub", "nested.bin")));
    }

    [Fact]
    public void UnZipFolderWithPassword()
    {
        // secret.zip was made once with Info-ZIP: zip -P secret secret.zip note.txt
        string zip = Path.Combine(AppContext.BaseDirectory, "secret.zip");
        string expected = string.Concat(Enumerable.Repeat("Kwota do zapłaty: 1.234,50 zł\n", 6));

        Assert.True(ArchiveManager.UnZipFolder(Path.Combine(dir, "right"), zip, "secret"));
        Assert.Equal(expected, File.ReadAllText(Path.Combine(dir, "right", "note.txt")));
        Assert.False(ArchiveManager.UnZipFolder(Path.Combine(dir, "wrong"), zip, "wrong"));
        Assert.False(ArchiveManager.UnZipFolder(Path.Combine(dir, "none"), zip, null));
    }

    [Fact]
    public void UnZipFolderRefusesMissingArchiveAndEscapingEntry()
    {
        Assert.False(ArchiveManager.UnZipFolder(dir, Path.Combine(dir, "missing.zip"), null));

        // The ../ entry would land in dir itself, beside out; the call must refuse it and leave no
        // escaped.txt there.
        string zip = MakeZip(("../escaped.txt", new byte[] { 1, 2, 3 }));
        Assert.False(ArchiveManager.UnZipFolder(Path.Combine(dir, "out"), zip, null));
        Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
    }

    [Fact]
    public void IsFileInZipFolderIgnoresLetterCase()
    {
        string zip = MakeZip(("sub/Note.txt", new byte[] { 1 }));

        // Matching is on the full entry path, with letter case ignored in both folder and file
        // parts.
        Assert.True(ArchiveManager.IsFileInZipFolder("SUB/note.TXT", zip, null));
        Assert.False(ArchiveManager.IsFileInZipFolder("other.txt", zip, null));
        Assert.False(ArchiveManager.IsFileInZipFolder("sub/Note.txt", Path.Combine(dir, "missing.zip"), null));
    }
}
