/*
 * Model types for the serialization tests. Each property is marked with the attribute whose XML
 * form a test checks: traits, children, text, plain and mixed collections, known subtypes, aliases
 * and static headers.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;
using Pro.Serialization.Control;

namespace Pro.Serialization.Tests
{
    /// <summary>
    /// C skips 2, so a written value of 3 shows that enums are stored by number, not by position.
    /// </summary>
    public enum Mode { A = 0, B = 1, C = 3 }

    public class Shape
    {
        [Trait] public string Name { get; set; }
    }

    public class Circle : Shape
    {
        [Trait] public double Radius { get; set; }
    }

    public class Square : Shape
    {
        [Trait] public double Side { get; set; }
    }

    public class Label
    {
        [Trait] public int Id { get; set; }
        [Text] public string Content { get; set; }
    }

    public class Frame
    {
        /// <summary>
        /// Main's element is named after its runtime subtype and carries a version="2" attribute.
        /// Spare's element is named Spare by its alias.
        /// </summary>
        [Child, KnownTypes(typeof(Circle), typeof(Square)), StaticHeader("version", "2")] public Shape Main { get; set; }
        [Child, Alias("Spare", typeof(Square))] public Shape Spare { get; set; }
    }

    public class Board
    {
        [Trait] public string Title { get; set; }
        [Trait] public Mode TraitMode { get; set; }
        [Trait] public DateTime Created { get; set; }
        [Trait, Optional] public StringValue Note { get; set; }
        [Child] public Mode ChildMode { get; set; }
        [Child] public string Summary { get; set; }
        [Child] public Frame Frame { get; set; }
        [Child, Optional] public Label Caption { get; set; }
        [Collection] public List<Mode> Modes { get; set; }
        [Collection, Escaped] public List<string> Tags { get; set; }
        [MixedCollection, KnownTypes(typeof(Circle), typeof(Square))] public List<Shape> Loose { get; set; }
    }

    public class Shelf
    {
        [Collection] public List<string> Names { get; set; }
    }
}
