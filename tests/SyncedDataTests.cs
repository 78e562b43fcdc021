/*
 * Exercises the single-file synced types against real folders: XSyncedData for XML and
 * ProtoSyncedData for protobuf. Each instance loads its file during construction and reports it
 * through the update callback. It writes UpdateData later or on Dispose, reports outside edits and
 * deletions, and stops watching once disposed. The clear callback receives a DataClearSource
 * naming why the data went away.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf.WellKnownTypes;
using Pro.Common.FileSystem;
using Pro.Serialization.DataManagement;
using Pro.Serialization.Utility;
using Xunit;

namespace Pro.Serialization.Tests
{
    public class SyncedDataTests
    {
        [Fact]
        public void XSyncedData_KeepsOneObjectInStepWithItsFile()
        {
            using (var folder = new TempFolder())
            using (var other = new TempFolder())
            {
                File.WriteAllText(folder.File("shape.xml"), "<Shape Name=\"a\" />");
                File.WriteAllText(other.File("shape.xml"), "<Shape Name=\"o\" />");
                var updated = new List<string>();
                var cleared = new List<DataClearSource>();

                // The existing file is read during construction, so "a" is reported before any
                // waiting.
                var synced = new XSyncedData<Shape>(folder.Path, "shape.xml", s => updated.Add(s.Name), cleared.Add);
                Assert.Equal(new[] { "a" }, updated);

                synced.UpdateData(new Shape { Name = "b" });
                // UpdateData does not write at once. A short wait still finds the old content, and
                // the file changes only later.
                Pump.For(1);
                Assert.DoesNotContain("b", File.ReadAllText(folder.File("shape.xml")));
                Assert.True(Pump.Until(() => File.ReadAllText(folder.File("shape.xml")).Contains("b")), "the update is written");
                // The instance's own write is not reported back as an outside change, so updated
                // still holds only "a".
                Pump.For(3.5);
                Assert.Equal(new[] { "a" }, updated);

                File.WriteAllText(folder.File("shape.xml"), "<Shape Name=\"c\" />");
                Assert.True(Pump.Until(() => updated.Contains("c")), "the outside edit is reported");

                File.Delete(folder.File("shape.xml"));
                Assert.True(Pump.Until(() => cleared.Contains(DataClearSource.FileRemoved)), "the deletion is reported");

                // Retargeting first clears with TargetChanging, then loads the other folder's file
                // at once, reporting "o" without waiting.
                synced.ChangeTargetDirectoryFilename(other.Path, "shape.xml");
                Assert.Equal(new List<DataClearSource> { DataClearSource.FileRemoved, DataClearSource.TargetChanging }, cleared);
                Assert.Equal("o", updated.Last());
                synced.Dispose();
                // After Dispose, edits to the file are no longer reported.
                File.WriteAllText(other.File("shape.xml"), "<Shape Name=\"p\" />");
                Pump.For(1);
                Assert.Equal("o", updated.Last());
            }
        }

        [Fact]
        public void ProtoSyncedData_ReportsAMissingFileAndWritesAPendingUpdateOnDispose()
        {
            using (var folder = new TempFolder())
            {
                var cleared = new List<DataClearSource>();
                var synced = new ProtoSyncedData<StringValue>(folder.Path, "value.bin", v => { }, cleared.Add);
                // A file that is missing at construction is reported as FileRemoved right away.
                Assert.Equal(new List<DataClearSource> { DataClearSource.FileRemoved }, cleared);

                synced.UpdateData(new StringValue { Value = "x" });
                // Dispose writes the pending update, so a fresh instance reads "x" during its own
                // construction.
                synced.Dispose();

                var updated = new List<string>();
                new ProtoSyncedData<StringValue>(folder.Path, "value.bin", v => updated.Add(v.Value), cleared.Add).Dispose();
                Assert.Equal(new[] { "x" }, updated);
            }
        }

        [Fact]
        public void AFailedWrite_IsThrownAndNotTakenAsSaved()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("shape.xml"), "<Shape Name=\"a\" />");
                // The sixth argument checks the XML document before it is written. Rejecting the
                // "bad" document makes Dispose throw FileIOException.
                var shape = new XSyncedData<Shape>(folder.Path, "shape.xml", s => { }, c => { }, null, d => d.Root.Attribute("Name").Value != "bad");
                shape.UpdateData(new Shape { Name = "bad" });
                Assert.Throws<FileIOException>(() => shape.Dispose());

                // A folder at the file's path makes the protobuf write fail, and Dispose throws
                // that failure as FileIOException too.
                Directory.CreateDirectory(folder.File("value.bin"));
                var value = new ProtoSyncedData<StringValue>(folder.Path, "value.bin", v => { }, c => { });
                value.UpdateData(new StringValue { Value = "x" });
                Assert.Throws<FileIOException>(() => value.Dispose());
            }
        }

        [Fact]
        public void FirstLoad_UsesTheSubclassValidatorAndKnownTypes()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("list.xml"), "<array><Circle Name=\"c\" Radius=\"2\"/><Shape Name=\"s\"/></array>");
                var lists = new List<List<Shape>>();
                // The known-type list lets the Circle element come back as a Circle inside a
                // List<Shape>, next to a plain Shape.
                new XSyncedData<List<Shape>, Shape>(folder.Path, "list.xml", lists.Add, c => { }, null, null, new[] { typeof(Circle) }).Dispose();

                Assert.Equal(new[] { "c", "s" }, lists.Single().Select(s => s.Name));
                Assert.IsType<Circle>(lists.Single()[0]);

                File.WriteAllText(folder.File("shape.xml"), "<Shape Name=\"a\" />");
                var shapes = new List<Shape>();
                // A document check that rejects everything also applies to the first load, so the
                // update callback never runs.
                new XSyncedData<Shape>(folder.Path, "shape.xml", shapes.Add, c => { }, null, d => false).Dispose();
                Assert.Empty(shapes);
            }
        }

        [Fact]
        public void FileCreatedAgain_IsCheckedByValidateParse()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("shape.xml"), "<Shape Name=\"a\" />");
                var updated = new List<string>();
                var cleared = new List<DataClearSource>();
                // The fifth argument checks the parsed object. A recreated file holding "bad" is
                // rejected, so updated stays at "a".
                var synced = new XSyncedData<Shape>(folder.Path, "shape.xml", s => updated.Add(s.Name), cleared.Add, (sender, name, s) => s.Name != "bad");

                File.Delete(folder.File("shape.xml"));
                Assert.True(Pump.Until(() => cleared.Any()), "the deletion is reported");
                File.WriteAllText(folder.File("shape.xml"), "<Shape Name=\"bad\" />");
                Pump.For(1);

                Assert.Equal(new[] { "a" }, updated);
                synced.Dispose();
            }
        }

        [Fact]
        public void FileCreatedAgain_IsReadOnceItsContentIsWritten()
        {
            using (var folder = new TempFolder())
            {
                ProtoHelper.WriteFile(folder.File("value.bin"), new StringValue { Value = "x" });
                var updated = new List<string>();
                var cleared = new List<DataClearSource>();
                var synced = new ProtoSyncedData<StringValue>(folder.Path, "value.bin", v => updated.Add(v.Value), cleared.Add);

                File.Delete(folder.File("value.bin"));
                Assert.True(Pump.Until(() => cleared.Any()), "the deletion is reported");
                // File.Create first leaves an empty file; the later write of "y" is still read and
                // reported.
                File.Create(folder.File("value.bin")).Dispose();
                Pump.For(1);
                ProtoHelper.WriteFile(folder.File("value.bin"), new StringValue { Value = "y" });

                Assert.True(Pump.Until(() => updated.Last() == "y"), "the written content is read");
                synced.Dispose();
            }
        }
    }
}
