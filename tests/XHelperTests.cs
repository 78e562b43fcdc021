/*
 * Checks XHelper's file and string readers and writers, including document checks that run before
 * a write or after a read. Single-object writes report a rejected document as false and leave no
 * file, while the list form throws. Reads report rejection as false through the Try methods and as
 * an exception otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pro.Serialization.Utility;
using Xunit;

namespace Pro.Serialization.Tests
{
    public class XHelperTests
    {
        [Fact]
        public void WriteFile_ThenReadFile_GivesBackTheObject()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("board.xml");

                // The check sees the whole XDocument. The root element is named after the type, so
                // "Board" passes.
                Assert.True(XHelper.WriteFile(file, XSerializationTests.NewBoard(), d => d.Root.Name == "Board"));
                var board = XHelper.ReadFile<Board>(file, d => d.Root.Name == "Board");

                Assert.Equal("plan", board.Title);
                Assert.Equal(2, board.Loose.Count);
            }
        }

        [Fact]
        public void Validators_AndMissingFiles_FailWithoutTouchingTheFile()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("board.xml");

                Assert.False(XHelper.TryReadFile(file, out Board missing));
                Assert.Null(missing);
                // A rejected write returns false before any file is created.
                Assert.False(XHelper.WriteFile(file, XSerializationTests.NewBoard(), d => false));
                Assert.False(File.Exists(file));

                XHelper.WriteFile(file, XSerializationTests.NewBoard());
                Assert.False(XHelper.TryReadFile(file, out Board rejected, d => false));
                Assert.Null(rejected);
                Assert.Equal("Failed to load the file", Assert.Throws<Exception>(() => XHelper.ReadFile<Board>(file, d => false)).Message);
            }
        }

        [Fact]
        public void ListFiles_ReadKnownSubtypes()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("shapes.xml");
                // The list form takes the list type and its item type. Circle is passed as a known
                // type on read so that its element comes back as a Circle.
                XHelper.WriteFile<List<Shape>, Shape>(file, new List<Shape> { new Circle { Name = "c", Radius = 2 }, new Shape { Name = "s" } });

                Assert.False(XHelper.TryReadFile<List<Shape>, Shape>(file, out var rejected, d => false));
                var shapes = XHelper.ReadFile<List<Shape>, Shape>(file, null, new[] { typeof(Circle) });

                Assert.Equal(new[] { "c", "s" }, shapes.Select(s => s.Name));
                Assert.Equal(2, Assert.IsType<Circle>(shapes[0]).Radius);
                Assert.Throws<Exception>(() => XHelper.WriteFile<List<Shape>, Shape>(file, shapes, d => false));
            }
        }

        [Fact]
        public void ReadRawData_FindsListsInTheRootNamespace()
        {
            // The root element sits in a namespace, and the unprefixed array and NSString elements
            // inherit it; the read still finds the Names list.
            var xml = "<Shelf xmlns='urn:shelf'><array rvXMLIvarName='Names'><NSString>a</NSString></array></Shelf>";

            Assert.Equal(new[] { "a" }, XHelper.ReadRawData<Shelf>(xml).Names);
            Assert.False(XHelper.TryReadRawData(xml, out Shelf rejected, d => false));
            Assert.Throws<Exception>(() => XHelper.ReadRawData<Shelf>(xml, d => false));
        }
    }
}
