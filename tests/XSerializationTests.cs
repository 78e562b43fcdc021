/*
 * Checks the XML form that Serializer.SerializeNode gives each kind of marked property, and that
 * Deserializer.DeserializeNode reads it back. Reads leave optional data unset when it is absent
 * and throw a named message when required data is missing. NewBoard fills every property of Board,
 * so one board covers all cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Google.Protobuf.WellKnownTypes;
using Pro.Serialization.Utility;
using Pro.Serialization.XSerialization;
using Xunit;

namespace Pro.Serialization.Tests
{
    public class XSerializationTests
    {
        /// <summary>
        /// Shared with XHelperTests. Tags includes "a&lt;b" so that escaping is exercised, and
        /// Loose mixes two subtypes.
        /// </summary>
        internal static Board NewBoard()
        {
            return new Board
            {
                Title = "plan",
                TraitMode = Mode.C,
                Created = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                Note = new StringValue { Value = "note" },
                ChildMode = Mode.B,
                Summary = "short",
                Frame = new Frame { Main = new Circle { Name = "main", Radius = 0.1 }, Spare = new Square { Name = "spare", Side = 2 } },
                Caption = new Label { Id = 7, Content = "caption" },
                Modes = new List<Mode> { Mode.C, Mode.B },
                Tags = new List<string> { "a<b", "c" },
                Loose = new List<Shape> { new Square { Name = "l1", Side = 3 }, new Circle { Name = "l2", Radius = 4 } },
            };
        }

        [Fact]
        public void SerializeNode_WritesTraitsChildrenAndCollections()
        {
            var node = Serializer.SerializeNode(NewBoard());

            Assert.Equal("Board", node.Name.LocalName);
            Assert.Equal("plan", node.Attribute("Title").Value);
            // The enum trait is written as its number: Mode.C is 3.
            Assert.Equal("3", node.Attribute("TraitMode").Value);
            // The protobuf trait is stored as base64 text.
            Assert.Equal("note", ProtoHelper.DecodeBase64<StringValue>(node.Attribute("Note").Value).Value);

            var frame = node.Element("Frame");
            // Child elements carry their property name in rvXMLIvarName. Main's element is named
            // Circle after its runtime type, and its static header adds version.
            Assert.Equal("Frame", frame.Attribute("rvXMLIvarName").Value);
            Assert.Equal("Main", frame.Element("Circle").Attribute("rvXMLIvarName").Value);
            Assert.Equal("2", frame.Element("Circle").Attribute("version").Value);
            // An aliased child is named by its alias and has no rvXMLIvarName.
            Assert.Null(frame.Element("Spare").Attribute("rvXMLIvarName"));
            // The enum child Mode.B is written as element text "1".
            Assert.Equal("1", node.Element("Mode").Value);
            Assert.Equal("caption", node.Element("Label").Value);

            // Each plain collection is wrapped in an array element keyed by rvXMLIvarName.
            var arrays = node.Elements("array").ToDictionary(e => e.Attribute("rvXMLIvarName").Value);
            Assert.Equal(new[] { "3", "1" }, arrays["Modes"].Elements("Mode").Select(e => e.Value));
            // The escaped collection writes its strings as CDATA.
            Assert.IsType<XCData>(arrays["Tags"].Element("NSString").FirstNode);
            // The mixed collection has no wrapper: its items sit under the board itself.
            Assert.Equal(2, arrays.Count);
            Assert.Equal(new[] { "l1", "l2" }, node.Elements().Where(e => e.Attribute("rvXMLIvarName") == null).Select(e => e.Attribute("Name").Value));
        }

        [Fact]
        public void DeserializeNode_ReadsBackWhatWasWritten()
        {
            // Round trip: every property written by NewBoard comes back with its value and
            // subtype, including "a<b" from the CDATA.
            var board = Deserializer.DeserializeNode<Board>(Serializer.SerializeNode(NewBoard()), null);

            Assert.Equal("plan", board.Title);
            Assert.Equal(Mode.C, board.TraitMode);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), board.Created);
            Assert.Equal("note", board.Note.Value);
            Assert.Equal(Mode.B, board.ChildMode);
            Assert.Equal("short", board.Summary);
            Assert.Equal(0.1, Assert.IsType<Circle>(board.Frame.Main).Radius);
            Assert.Equal(2, Assert.IsType<Square>(board.Frame.Spare).Side);
            Assert.Equal("caption", board.Caption.Content);
            Assert.Equal(7, board.Caption.Id);
            Assert.Equal(new List<Mode> { Mode.C, Mode.B }, board.Modes);
            Assert.Equal(new[] { "a<b", "c" }, board.Tags);
            Assert.Collection(board.Loose,
                s => Assert.Equal(("l1", 3.0), (s.Name, Assert.IsType<Square>(s).Side)),
                s => Assert.Equal(("l2", 4.0), (s.Name, Assert.IsType<Circle>(s).Radius)));
        }

        [Fact]
        public void DeserializeNode_LeavesOptionalDataUnset()
        {
            var node = Serializer.SerializeNode(NewBoard());
            // Note and Caption are marked Optional, so removing them must not make the read fail.
            node.Attribute("Note").Remove();
            node.Element("Label").Remove();

            var board = Deserializer.DeserializeNode<Board>(node, null);

            Assert.Null(board.Note);
            Assert.Null(board.Caption);
        }

        [Fact]
        public void DeserializeNode_ThrowsWhenRequiredDataIsMissing()
        {
            // Builds a fresh board each time so that each kind of damage is checked alone.
            void AssertFails(string message, Action<XElement> damage)
            {
                var node = Serializer.SerializeNode(NewBoard());
                damage(node);
                Assert.Equal(message, Assert.Throws<Exception>(() => Deserializer.DeserializeNode<Board>(node, null)).Message);
            }

            // Each damage removes or breaks one required item. These are the Title attribute,
            // Main's element, Main's type name (Triangle is not among its known types), the first
            // array wrapper (Modes), and Label's text, where whitespace alone counts as missing.
            AssertFails("Trait data is missing", n => n.Attribute("Title").Remove());
            AssertFails("Child element is missing", n => n.Element("Frame").Element("Circle").Remove());
            AssertFails("Child type is unknown", n => n.Element("Frame").Element("Circle").Name = "Triangle");
            AssertFails("Collection is missing", n => n.Element("array").Remove());
            AssertFails("Text data is missing", n => n.Element("Label").Value = " ");
        }
    }
}
