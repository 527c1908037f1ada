/*
 * Tests that TagUtils.Convert_DSEOldToTaglist turns a one-table DataSet of tag rows into a tag
 * list, and that TagFromRegex builds string tags from regex matches. The two conversion tests
 * differ only in the columns of their table: FileAddr and Size in one, Block, Order and Scope in
 * the other. Each test builds its input with the Tags helper. It then checks the order of the
 * resulting groups and the source, type and bit position of single tags.
 */
using System.Data;
using System.Linq;
using AlveZa.Components.Tags;
using static AlveZa.Components.Tags.Tag;

namespace AlveZa.Tests
{
    public class TagUtilsTests
    {
        [Fact]
        public void ConvertsTheSlcLayoutWithRangesAndBitAddresses()
        {
            // Word ranges count in words, so Recipe at N7:10 with 20 words and Batch at N7:20 with
            // 20 words overlap. Shared at N7:25 has no size and lies in both, so it is expected in
            // both groups. Pressure at F8:0 falls in no range.
            var ds = Tags(new[] { "Name", "FileAddr", "Size" },
                new object[] { "Recipe", "N7:10", "20" },
                new object[] { "Batch", "N7:20", "20" },
                new object[] { "Shared", "N7:25", "" },
                new object[] { "Pressure", "F8:0", "" },
                // Bit ranges count in bits: B3:32/0 with 64 bits is words 2 to 5.
                new object[] { "Status", "B3:32/0", "64" },
                new object[] { "Alarms", "B3:48/0", "32" },
                // Word 3 lies inside both bit ranges.
                new object[] { "CycleStart", "B3:3/05", "" },
                new object[] { "CycleStop", "B3:3/06", "" });

            // The second argument comes back in every group's source with a prefix, as the
            // GroupSource check below shows for "PLC1".
            var list = TagUtils.Convert_DSEOldToTaglist(ds, "PLC1");

            // Only rows with a size make a group, and they keep their row order. CONVERSION holds
            // the rows that fit no range and comes first. BELTADORFORCETAGS holds the bit tags and
            // comes last.
            Assert.Equal(new[] { "CONVERSION", "Recipe", "Batch", "Status", "Alarms", "BELTADORFORCETAGS" },
                list.TagGroups.Cast<TagGroup>().Select(group => group.GroupName));
            Assert.Equal("PLC::PLC1", list.TagGroups["Recipe"].GroupSource);
            Assert.Equal("N7", list.TagGroups["Recipe"].DesignatorPrefix);
            // A word without a size, such as N7:25, still gets a tag of type Real.
            Assert.Equal(Tag_Type.Real, list.Tag("Recipe", "Shared").Type);
            Assert.NotNull(list.Tag("Batch", "Shared"));
            Assert.Equal("F8:0", list.Tag("CONVERSION", "Pressure").Source);
            // A single bit address inside a bit range yields a word tag named after the word, here
            // ForceWord_B3_3 with source B3:3. That word tag is made in every range group that
            // holds word 3.
            Assert.Equal("B3:3", list.Tag("Status", "ForceWord_B3_3").Source);
            Assert.NotNull(list.Tag("Alarms", "ForceWord_B3_3"));

            var start = list.Tag("BELTADORFORCETAGS", "CycleStart");
            Assert.Equal(Tag_Type.BitPos, start.Type);
            Assert.Equal(5, start.BitPosition);
            // Both bit tags point at the word tag in Alarms, the later of the two groups holding
            // word 3, not at Status. The suffix 05 becomes BitPosition 5.
            Assert.Equal("TAGGROUP::Alarms::TAG::ForceWord_B3_3", start.Source);
            Assert.Equal(start.Source, list.Tag("BELTADORFORCETAGS", "CycleStop").Source);
        }

        [Fact]
        public void ConvertsTheLogixLayoutWithForceTags()
        {
            // Rows that share a Block form one group. A non-empty Scope and dotted names such as
            // MOTOR.3 are the cases under test.
            var ds = Tags(new[] { "Name", "Block", "Order", "Scope" },
                new object[] { "SPEED", "MotorBlock", "1", "" },
                new object[] { "X", "MotorBlock", "2", "Prog" },
                new object[] { "MOTOR.3", "MotorBlock", "3", "" },
                new object[] { "MOTOR.4", "MotorBlock", "4", "" });

            var list = TagUtils.Convert_DSEOldToTaglist(ds, "L1");

            var block = list.TagGroups["MotorBlock"];
            Assert.Equal("motor", block.DesignatorPrefix);
            // A Scope of Prog prefixes the name to give Prog.X. MOTOR.3 and MOTOR.4 collapse into
            // one MOTOR tag of type Real, kept in first-seen order.
            Assert.Equal(new[] { "SPEED", "Prog.X", "MOTOR" }, block.Tags.Keys.Cast<string>());
            Assert.Equal(Tag_Type.Real, block.Tags["MOTOR"].Type);
            // Each dotted row becomes a force tag named as in the table, with the base name as its
            // source and the number after the dot as its bit. So the group holds exactly the two
            // dotted rows.
            var force = list.Tag("BELTADORFORCETAGS", "MOTOR.4");
            Assert.Equal("MOTOR", force.Source);
            Assert.Equal(4, force.BitPosition);
            Assert.Equal(2, list.TagGroups["BELTADORFORCETAGS"].Tags.Count);
        }

        [Fact]
        public void TagFromRegexMakesStringTagsOfTheTwoGroups()
        {
            // Each match's first group gives the tag name and its second group the value. "junk"
            // does not match, so only two tags come back, named in the TAGGROUP::PARSED::TAG::
            // form.
            var tags = TagUtils.TagFromRegex(@"(\w+)=(\w+)", "MODE=AUTO STEP=4 junk", "PARSED");

            Assert.Equal(new[] { "TAGGROUP::PARSED::TAG::MODE", "TAGGROUP::PARSED::TAG::STEP" }, tags.Select(tag => tag.FullName));
            Assert.Equal("4", tags[1].Value);
            Assert.Equal(Tag_Type.STR, tags[1].Type);
        }

        /// <summary>
        /// Columns.Add with only a name makes string columns, so sizes and orders are given as
        /// text. Each row's values must follow the order of the columns.
        /// </summary>
        private static DataSet Tags(string[] columns, params object[][] rows)
        {
            var table = new DataTable("Tags");
            foreach (var column in columns) table.Columns.Add(column);
            foreach (var row in rows) table.Rows.Add(row);
            var ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }
}
