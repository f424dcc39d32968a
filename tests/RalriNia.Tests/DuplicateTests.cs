using Shared.Model.Files.Duplicates;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RalriNia.Tests
{
    public class DuplicateTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dup-" + Guid.NewGuid().ToString("N"));

        public DuplicateTests() => Directory.CreateDirectory(_root);

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(_root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        // The folder is added and scanned as PageFileSelectFolder and PageScaning do it.
        private async Task<DuplicateFileGroup> ScanAsync()
        {
            var fileGroup = new DuplicateFileGroup();
            fileGroup.AddWithChildren(new DirectoryInfo(_root));
            var controller = new DuplicateScanController();
            controller.DuplicatesFound += fileGroup.AddDuplicates;
            foreach (var folder in fileGroup.SelectedFolders.Where(x => x.IsSelected))
                await controller.FindDuplicatesAsync(folder, true, CancellationToken.None);
            return fileGroup;
        }

        [Fact]
        public async Task ThreeCopiesInTwoSubfoldersMakeOneGroup()
        {
            var content = Enumerable.Range(0, 7000).Select(i => (byte)(i * 7)).ToArray();
            var other = content.ToArray();
            other[6000] ^= 1;
            Write(@"one/a.bin", content);
            Write(@"one/b.bin", content);
            Write(@"two/c.bin", content);
            Write(@"two/d.bin", other);
            Write(@"unique.txt", new byte[] { 1, 2, 3 });
            Write(@"two/empty1.txt", new byte[0]);
            Write(@"two/empty2.txt", new byte[0]);

            var fileGroup = await ScanAsync();

            var group = Assert.Single(Assert.Single(fileGroup.Duplicates).DuplicateGroups);
            Assert.Equal(new[] { "a.bin", "b.bin", "c.bin" }, group.Files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(3 * 7000, group.FullTotalSize);

            // Checking the folder ticks every copy but one.
            fileGroup.Duplicates[0].IsChecked = true;
            Assert.Equal(2, group.Files.Count(f => f.IsChecked));
        }

        [Fact]
        public async Task MissingFolderThrowsDirectoryNotFound()
        {
            Directory.Delete(_root);

            await Assert.ThrowsAsync<DirectoryNotFoundException>(ScanAsync);
        }
    }
}
