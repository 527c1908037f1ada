/*
 * Checks the tag classes from their callers' side: value conversion and ValueChanged on single
 * tags, the PLC type codes and the debug string, name lookup in TagCollection, building a TagGroup
 * from DataTable rows, and TagList lookup, merging and save requests. Tags are built with
 * arguments in the same order as the columns of the row tables: Name, GroupName, Source, TagType,
 * BitPos, Alias and an optional InitialValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlveZa.Components.Tags;
using static AlveZa.Components.Tags.Tag;

namespace AlveZa.Tests
{
    public class TagTests
    {
        [Fact]
        public void TagValuesAreConvertedToTheirTypeAndRaiseValueChanged()
        {
            var tag = new Tag("Pressure", "Process", "F8:0", Tag_Type.Real, 0, "");
            var changes = new List<object>();
            EventHandler handler = (sender, args) =>
            {
                // ValueChanged is static, so the handler keeps only this tag's events and is
                // removed in finally, where other tests cannot be affected by it.
                if (sender == tag) changes.Add(((TagEventArgs)args).Previous);
            };
            Tag.ValueChanged += handler;
            try
            {
                // A Real tag built without an initial value reads as -999.9f.
                Assert.Equal(-999.9f, tag.Value);
                tag.Value = 5;
                // The int 5 and 5.0f both become 5f, so this second set raises no change. The
                // string "7.5" is then converted to 7.5f.
                tag.Value = 5.0f;
                tag.Value = "7.5";
                Assert.Equal(7.5f, tag.Value);
                // Only two changes are recorded. The first reports null as Previous even though
                // Value read -999.9f before it.
                Assert.Equal(new object[] { null, 5f }, changes);
            }
            finally
            {
                Tag.ValueChanged -= handler;
            }

            var running = new Tag("Running", "Status", "", Tag_Type.Bool, 0, "", 1);
            Assert.Equal(true, running.Value);
            running.Value = 2;
            // Setting a Bool tag to the int 2 reads back false, while the initial value 1 read
            // back true.
            Assert.Equal(false, running.Value);
        }

        [Fact]
        public void AValueThatCannotBeConvertedThrowsInvalidCastException()
        {
            var count = new Tag("Count", "Status", "", Tag_Type.DInt, 0, "", 3);
            Assert.Throws<InvalidCastException>(() => count.Value = "three");
            // The failed set leaves the old value 3 in place.
            Assert.Equal(3, count.Value);
        }

        [Fact]
        public void TypeCodesAndDebugString()
        {
            var types = new[] { Tag_Type.Bool, Tag_Type.DInt, Tag_Type.Real, Tag_Type.STR, Tag_Type.Lookup };
            var tags = types.Select(type => new Tag("T", "G", "", type, 0, "")).ToArray();
            // Each array lists the codes for Bool, DInt, Real, STR and Lookup in that order. In
            // the S7 codes, Real and Lookup share 7.
            Assert.Equal(new[] { 0, 3, 4, 6, 7 }, tags.Select(tag => tag.ToLogixType()));
            Assert.Equal(new[] { 0, 5, 7, 12, 7 }, tags.Select(tag => tag.ToSiemensS7Type()));
            Assert.Equal(new[] { 0, 2, 3, 4, 17 }, tags.Select(tag => tag.ToSLCType()));
            // A tag with no value prints its value as [NULL].
            Assert.Equal("[TAGGROUP::G::TAG::T,Alias:A,Value:[NULL]]", new Tag("T", "G", "", Tag_Type.STR, 0, "A").DebugString());
        }

        [Fact]
        public void TagCollectionKeepsTheFirstOfANameAndStripsTheTagPrefix()
        {
            var tags = new TagCollection();
            var first = new Tag("SPEED", "G", "", Tag_Type.DInt, 0, "", 1);
            tags.Add(first);
            // A second tag with the same name is dropped rather than replacing the first, so Count
            // stays 1.
            tags.Add(new Tag("SPEED", "G", "", Tag_Type.DInt, 0, "", 2));

            Assert.Equal(1, tags.Count);
            // Get ignores a "tag::" prefix, even in lower case.
            Assert.Same(first, tags.Get("tag::SPEED"));
            Assert.Same(first, tags[0]);
            // A missing name gives null from the indexer rather than throwing.
            Assert.Null(tags["MISSING"]);
        }

        [Fact]
        public void TagGroupFromRowsAddsTheColourTagsOfALookupTag()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("GroupName");
            table.Columns.Add("Source");
            table.Columns.Add("TagType", typeof(int));
            table.Columns.Add("BitPos", typeof(int));
            table.Columns.Add("Alias");
            table.Columns.Add("InitialValue", typeof(object));
            table.Rows.Add("Count", "Status", "N7:1", (int)Tag_Type.DInt, 0, "Parts", 42);
            table.Rows.Add("Message", "Status", "N7:0", (int)Tag_Type.Lookup, 0, DBNull.Value, DBNull.Value);
            var groups = new DataTable();
            groups.Columns.Add("GroupName");
            groups.Columns.Add("GroupSource");
            groups.Columns.Add("PollFrequency", typeof(long));
            var groupRow = groups.Rows.Add("Status", "PLC::Line", 250L);

            // Select with no filter passes every row of the table.
            var group = new TagGroup(groupRow, table.Select());

            Assert.Equal(250, group.PollFrequency);
            Assert.Equal(42, group.Tags["Count"].Value);
            Assert.Equal("Parts", group.Tags["Count"].Alias);
            // The Lookup tag brings two extra tags named after it, in the order shown. They are
            // added to the group only.
            Assert.Equal(new[] { "Count", "Message", "Message_ForegroundColor", "Message_BackgroundColor" },
                group.Tags.Keys.Cast<string>());
            // The row table is left unchanged, still holding its two rows.
            Assert.Equal(2, table.Rows.Count);
        }

        [Fact]
        public void TagListResolvesTagsByGroupAndName()
        {
            var list = new TagList();
            list.TagGroups.Add(new TagGroup("G1", "", 0, ""));
            var speed = new Tag("SPEED", "G1", "", Tag_Type.DInt, 0, "", 5);
            list.TagGroups["G1"].Tags.Add(speed);

            Assert.Same(speed, list.Tag("G1", "SPEED"));
            // A tag can also be found by one path string of the form "TAGGROUP::group::TAG::name".
            Assert.Same(speed, list.Tag("TAGGROUP::G1::TAG::SPEED"));
            Assert.Null(list.Tag("G2", "SPEED"));
            Assert.Null(list.Tag("TAGGROUP::G1::TAG::OTHER"));
            // One group holding one tag prints as "SPEED : 5" followed by two newlines.
            Assert.Equal("SPEED : 5\n\n", list.ToString());
        }

        [Fact]
        public void AddFromListCreatesMissingGroupsAndCopiesValuesIntoExistingTags()
        {
            var list = new TagList();
            list.TagGroups.Add(new TagGroup("G1", "", 0, ""));
            var speed = new Tag("SPEED", "G1", "", Tag_Type.DInt, 0, "", 5);
            list.TagGroups["G1"].Tags.Add(speed);

            // SPEED matches an existing tag, so only its value is copied into it. TEMP's group G2
            // does not exist, so it is created with PollFrequency 0.
            list.AddFromList(new[]
            {
                new Tag("SPEED", "G1", "", Tag_Type.DInt, 0, "", 9),
                new Tag("TEMP", "G2", "", Tag_Type.Real, 0, "", 20)
            });

            Assert.Equal(9, speed.Value);
            Assert.Equal(0, list.TagGroups["G2"].PollFrequency);
            // The int 20 is stored as 20f because TEMP is a Real tag.
            Assert.Equal(20f, list.Tag("G2", "TEMP").Value);
        }

        [Fact]
        public void AddOrUpdateIfNewAsksForASaveOnlyForANewTag()
        {
            var list = new TagList();
            list.TagGroups.Add(new TagGroup("G1", "", 0, ""));
            var saves = 0;
            list.TaglistSaveRequestEvent += (sender, args) => saves++;

            // A tag whose group is missing is refused with false.
            Assert.False(list.AddOrUpdateIfNew(new Tag("X", "MISSING", "", Tag_Type.DInt, 0, "", 1)));
            Assert.True(list.AddOrUpdateIfNew(new Tag("X", "G1", "", Tag_Type.DInt, 0, "", 1)));
            // Updating an existing tag also returns true but raises no save request, so the count
            // stays at 1.
            Assert.True(list.AddOrUpdateIfNew(new Tag("X", "G1", "", Tag_Type.DInt, 0, "", 2)));

            Assert.Equal(1, saves);
            Assert.Equal(2, list.Tag("G1", "X").Value);
        }
    }
}
