/*
 * Exercises the folder-wide synced types, which keep one model per file with a given extension:
 * XSyncedFileData for XML and ProtoSyncedFileData for protobuf. Files present at construction, or
 * in a new target folder, are loaded and reported. The instance's own add, update, rename and
 * delete calls change the files without raising its callbacks, while outside creations, edits and
 * deletions are reported. Models serve as the keys for later calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf.WellKnownTypes;
using Pro.Serialization.DataManagement;
using Pro.Serialization.Utility;
using Xunit;

namespace Pro.Serialization.Tests
{
    public class SyncedFileDataTests
    {
        /// <summary>
        /// A folder of shape files whose models are the loaded shapes themselves, with every
        /// callback recorded as text.
        /// </summary>
        private static XSyncedFileData<Shape, Shape> Watch(string folder, List<string> calls)
        {
            // The arguments are the extension, the folder, the mapping from parsed data to a
            // model, then the load, delete, rename and update callbacks. Recorded file names carry
            // no extension, as in "deleted a a".
            return new XSyncedFileData<Shape, Shape>(".xml", folder,
                (s, f, d) => d,
                (s, m) => calls.Add($"loaded {m.Name}"),
                (s, f, m) => calls.Add($"deleted {f} {m.Name}"),
                (s, o, n, m) => calls.Add($"renamed {o} {n}"),
                (s, f, d, m) => calls.Add($"updated {f} {d.Name}"));
        }

        [Fact]
        public void XSyncedFileData_AddsUpdatesRenamesDeletesAndChangesFolder()
        {
            using (var folder = new TempFolder())
            using (var other = new TempFolder())
            {
                File.WriteAllText(folder.File("a.xml"), "<Shape Name=\"a\" />");
                File.WriteAllText(folder.File("note.txt"), "not a shape");
                File.WriteAllText(other.File("e.xml"), "<Shape Name=\"e\" />");
                var calls = new List<string>();
                var synced = Watch(folder.Path, calls);
                // Only the .xml file is loaded; note.txt is ignored.
                Assert.Equal(new[] { "loaded a" }, calls);

                var b = new Shape { Name = "b" };
                // AddSyncedFile takes the file name, its data and its model. Adding a name already
                // in use throws, and nothing reaches the disk until CommitAllInWriteQueue.
                synced.AddSyncedFile("b", b, b);
                Assert.Throws<System.Exception>(() => synced.AddSyncedFile("b", b, b));
                synced.CommitAllInWriteQueue();
                Assert.Contains("\"b\"", File.ReadAllText(folder.File("b.xml")));

                // The update is visible through TryGetParsedData at once, while the file is
                // rewritten later.
                synced.UpdateSyncedFile(new Shape { Name = "b2" }, b);
                Assert.True(synced.TryGetParsedData(b, out var parsed));
                Assert.Equal("b2", parsed.Name);
                Assert.True(Pump.Until(() => File.ReadAllText(folder.File("b.xml")).Contains("b2")), "the update is written");

                // Renaming moves the file immediately, with no commit needed.
                synced.RenameSyncedFile(b, "c");
                Assert.Equal(folder.File("c.xml"), synced.GenerateFullPath("c"));
                Assert.True(File.Exists(folder.File("c.xml")));
                Assert.False(File.Exists(folder.File("b.xml")));

                // Deleting removes the file and the model at once. None of these own changes were
                // reported, so calls still holds only "loaded a".
                synced.DeleteSyncedFile(b);
                Assert.False(File.Exists(folder.File("c.xml")));
                Assert.False(synced.TryGetParsedData(b, out _));
                Pump.For(2.5);
                Assert.Equal(new[] { "loaded a" }, calls);

                var allLoaded = false;
                synced.AllFilesLoaded += () => allLoaded = true;
                // A trailing separator on the new folder is accepted. The old models are reported
                // deleted before the new folder's files load, and then AllFilesLoaded fires.
                synced.ChangeTargetDirectory(other.Path + Path.DirectorySeparatorChar);
                Assert.Equal(new[] { "loaded a", "deleted a a", "loaded e" }, calls);
                Assert.True(allLoaded);
                synced.Dispose();
            }
        }

        [Fact]
        public void XSyncedFileData_ReportsOutsideCreationsEditsAndDeletions()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("a.xml"), "<Shape Name=\"a\" />");
                File.WriteAllText(folder.File("a.tmp"), "");
                var calls = new List<string>();
                var synced = Watch(folder.Path, calls);

                File.WriteAllText(folder.File("d.xml"), "<Shape Name=\"d\" />");
                Assert.True(Pump.Until(() => calls.Contains("loaded d")), "the creation is reported");
                File.WriteAllText(folder.File("a.xml"), "<Shape Name=\"a2\" />");
                Assert.True(Pump.Until(() => calls.Contains("updated a a2")), "the edit is reported");
                File.Delete(folder.File("d.xml"));
                Assert.True(Pump.Until(() => calls.Contains("deleted d d")), "the deletion is reported");
                // Deleting a file with another extension but the same base name does not report
                // the .xml model as deleted.
                File.Delete(folder.File("a.tmp"));
                Pump.For(1);
                Assert.DoesNotContain("deleted a a", calls);

                // After Dispose, outside edits are not reported.
                synced.Dispose();
                File.WriteAllText(folder.File("a.xml"), "<Shape Name=\"a3\" />");
                Pump.For(1);
                Assert.DoesNotContain("updated a a3", calls);
            }
        }

        [Fact]
        public void ProtoSyncedFileData_KeepsFilesInPrefixFolders()
        {
            using (var folder = new TempFolder())
            {
                Directory.CreateDirectory(folder.File("p"));
                ProtoHelper.WriteFile(folder.File(Path.Combine("p", "x.bin")), new StringValue { Value = "x" });
                var loaded = new List<string>();
                // With Path.GetDirectoryName as the last argument, files in subfolders such as
                // p/x.bin are loaded, and names with a folder part are written under that folder.
                var synced = new ProtoSyncedFileData<StringValue, StringValue>(".bin", folder.Path,
                    (s, f, d) => d, (s, m) => loaded.Add(m.Value), (s, f, m) => { }, (s, o, n, m) => { }, (s, f, d, m) => { },
                    null, Path.GetDirectoryName);
                Assert.Equal(new[] { "x" }, loaded);

                var y = new StringValue { Value = "y" };
                var z = new StringValue { Value = "z" };
                // The q folder does not exist yet, but y.bin is written there on commit.
                synced.AddSyncedFile(Path.Combine("q", "y"), y, y);
                synced.AddSyncedFile(Path.Combine("q", "z"), z, z);
                synced.CommitAllInWriteQueue();
                Assert.True(File.Exists(folder.File(Path.Combine("q", "y.bin"))));

                // Deleting y leaves its sibling z in the shared folder.
                synced.DeleteSyncedFile(y);
                Assert.False(File.Exists(folder.File(Path.Combine("q", "y.bin"))));
                Assert.True(File.Exists(folder.File(Path.Combine("q", "z.bin"))));
                synced.Dispose();
            }
        }

        [Fact]
        public void RenameSyncedFile_OntoATakenName_LeavesTheModelWhereItWas_AndCarriesAPendingWrite()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("a.xml"), "<Shape Name=\"a\" />");
                File.WriteAllText(folder.File("b.xml"), "<Shape Name=\"b\" />");
                var models = new List<Shape>();
                var synced = new XSyncedFileData<Shape, Shape>(".xml", folder.Path, (s, f, d) => d, (s, m) => models.Add(m), null, null, null);
                var a = models.Single(m => m.Name == "a");

                // The target name b is taken, so the rename leaves a under a.xml with its data
                // unchanged.
                synced.RenameSyncedFile(a, "b");

                Assert.True(synced.TryGetParsedData(a, out var data));
                Assert.Equal("a", data.Name);
                // The pending write for a still goes to a.xml, and deletion removes that file.
                synced.UpdateSyncedFile(new Shape { Name = "a2" }, a);
                synced.CommitAllInWriteQueue();
                Assert.Contains("a2", File.ReadAllText(folder.File("a.xml")));
                synced.DeleteSyncedFile(a);
                Assert.False(File.Exists(folder.File("a.xml")));

                var c = new Shape { Name = "c" };
                synced.AddSyncedFile("c", c, c);
                // Renaming before the first commit carries the queued write along, so the content
                // lands in d.xml and c.xml never appears.
                synced.RenameSyncedFile(c, "d");
                synced.CommitAllInWriteQueue();
                Assert.Contains("\"c\"", File.ReadAllText(folder.File("d.xml")));
                Assert.False(File.Exists(folder.File("c.xml")));
                synced.Dispose();
            }
        }
    }
}
