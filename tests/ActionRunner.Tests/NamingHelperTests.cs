/*
 * Checks GetExportName under the naming and directory conventions. The tests write into a fresh,
 * randomly named folder under the temp path. Each test sets both settings through ExportName, and
 * Dispose restores the saved settings and removes the folder together with everything made in it.
 */
using System;
using System.IO;
using ActionRunner.Properties;
using Xunit;

namespace ActionRunner.Tests
{
    /// <summary>
    /// This collection is shared with the registration tests, so xUnit never lets two tests change
    /// Settings.Default at once.
    /// </summary>
    [Collection("Settings")]
    public class NamingHelperTests : IDisposable
    {
        private readonly string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly FileInfo source = new FileInfo(Path.Combine(Path.GetTempPath(), "Photos", "beach.png"));

        public void Dispose()
        {
            Settings.Default.Reload();
            // Every test calls ExportName, which creates the output folder, so the folder always
            // exists when Dispose deletes it.
            Directory.Delete(output, true);
        }

        private string ExportName(int namingConvention, bool directoryConvention, bool isDirectory)
        {
            Settings.Default.NamingConvention = namingConvention;
            Settings.Default.DirectoryConvention = directoryConvention;
            // Path.Combine does not double the trailing separator, so the expected paths are built
            // without it. The source file never has to exist, because only its name, folder name
            // and extension are read.
            return new NamingHelper().GetExportName(source, output + Path.DirectorySeparatorChar, "Sepia", isDirectory);
        }

        [Fact]
        public void NamingConventionsKeepTheSourceExtension()
        {
            Assert.Equal(Path.Combine(output, "beach.png"), ExportName(1, false, false));
            Assert.Equal(Path.Combine(output, "beach_Sepia.png"), ExportName(2, false, false));
            Assert.Equal(Path.Combine(output, "Sepia_beach.png"), ExportName(3, false, false));
            // Zero is none of the handled conventions, so the source name is kept as with
            // convention 1.
            Assert.Equal(Path.Combine(output, "beach.png"), ExportName(0, false, false));
        }

        [Fact]
        public void NumberedConventionPassesOverTakenNumbers()
        {
            Directory.CreateDirectory(output);
            // Because beach_1.png is taken, convention 4 finds number 1 in use and settles on 2.
            File.WriteAllText(Path.Combine(output, "beach_1.png"), "");
            Assert.Equal(Path.Combine(output, "beach_2.png"), ExportName(4, false, false));
        }

        [Fact]
        public void SubfoldersForActionAndQueuedFolderAreCreated()
        {
            var actionFolder = Path.Combine(output, "Sepia");
            Assert.Equal(Path.Combine(actionFolder, "beach.png"), ExportName(1, true, false));
            Assert.Equal(Path.Combine(output, "Photos", "beach.png"), ExportName(1, false, true));
            Assert.Equal(Path.Combine(actionFolder, "Photos", "beach.png"), ExportName(1, true, true));
            Assert.True(Directory.Exists(Path.Combine(actionFolder, "Photos")));
        }
    }
}
