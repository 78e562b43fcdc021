/*
 * Checks how DeserializeCollection merges existing items with new data.
 */
using System.Collections.Generic;
using System.Linq;
using Pro.Serialization.Utility;
using Xunit;

namespace Pro.Serialization.Tests
{
    public class SerializationHelperTests
    {
        [Fact]
        public void DeserializeCollection_KeepsMatchesRemovesTheRestAndAddsNewItems()
        {
            var kept = new Shape { Name = "kept" };
            var items = new List<Shape> { new Shape { Name = "gone" }, kept };
            var data = new[] { new Circle { Name = "kept", Radius = 1 }, new Circle { Name = "new", Radius = 2 } };
            var updated = new List<string>();

            // The arguments are matcher, factory, add, remove and update. Traced: "gone" matches
            // no data and is removed. "kept" matches and keeps its instance, still a Shape. "new"
            // matches nothing, so a Circle is created and added. Update runs for both in data
            // order.
            items.DeserializeCollection(data,
                (item, d) => item.Name == d.Name,
                d => new Circle(),
                items.Add,
                item => items.Remove(item),
                (item, d) => { item.Name = d.Name; updated.Add(d.Name); });

            Assert.Equal(new[] { "kept", "new" }, items.Select(i => i.Name));
            Assert.Same(kept, items[0]);
            Assert.IsType<Circle>(items[1]);
            Assert.Equal(new[] { "kept", "new" }, updated);
        }
    }
}
