using AlveZa.Components.Tags;
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static AlveZa.Components.Tags.Tag;

namespace AlveZa.Components.Tags
{
    /// <summary>
    /// Holds the tag groups and resolves tags by group and name. It raises a save request when a
    /// new tag is added.
    /// </summary>
    [Serializable()]
    public class TagList
    {
        public event EventHandler<TaglistSaveRequestArgs> TaglistSaveRequestEvent;
        public class TaglistSaveRequestArgs : EventArgs { }

        #region Instance

        //Protects read/write access to these items.. 
        private object ObjSyncLock;
        private TagGroupCollection colTagGroups;
        public TagGroupCollection TagGroups
        {
            get
            {
                // The lock guards only swapping the reference. The collection returned is used
                // outside this lock.
                lock(ObjSyncLock)
                {
                    return colTagGroups;
                }
            }
            set
            {
                lock(ObjSyncLock)
                {
                    colTagGroups = value;
                }
            }
        }

        #endregion

        #region Gets
        public Tag Tag(string TagGroup, string TagName)
        {
            TagGroup taggroup = TagGroups[TagGroup];
            if (taggroup == null) { return null; }
            Tag ourtag = taggroup.Tags.Get(TagName);
            return ourtag;
        }
        
        /// <summary>
        /// Reads name pairs two at a time. For example, "TAGGROUP::G1::TAG::T1" gives group G1 and
        /// tag T1. Unknown keys are skipped, and a trailing odd part is ignored.
        /// </summary>
        public Tag Tag(string FullTagName)
        {
            //Walk the tag name.. Build a Tag Group name and a Tag name..
            //Format: TAGGROUP::lastcheck4::TAG::lastcheck4(0)
            string tag_name = "";
            string group_name = "";
            string[] splitstr = Strings.Split(FullTagName, "::");
            for (int block = 0; block <= splitstr.Length - 2; block+=2)
            {
                //We get Block followed by Name..
                switch (splitstr[block])
                {
                    case "TAGGROUP":
                        group_name = splitstr[block+1];
                        break;
                    case "TAG":
                        tag_name = splitstr[block+1];
                        break;
                }
            }
            // If either part was missing, an empty name is passed on, which normally finds nothing
            // and gives null.
            return Tag(group_name, tag_name);
        }

        #endregion

        #region Constructor and DataOps
        public TagList()
        {
            ObjSyncLock = new object();
            colTagGroups = new TagGroupCollection();
        }

        #endregion

        #region Additional

        /// <summary>
        /// Missing groups are created with no source and a poll frequency of 0. Tags already
        /// present only get their value copied, and no save request is raised.
        /// </summary>
        public void AddFromList(IEnumerable<Tag> InputTags)
        {
            foreach (Tag tag in InputTags)
            {
                //Try to find the TagGroup.. 
                TagGroup grp = TagGroups[tag.GroupName];
                if (grp == null)
                {
                    grp = new TagGroup(tag.GroupName, "", 0, "");
                    TagGroups.Add(grp);
                }
                Tag t = grp.Tags[tag.Name];
                if (t == null)
                {
                    grp.Tags.Add(tag);
                }
                else
                {
                    // Copying the incoming Value means an unset incoming tag passes its sentinel
                    // default, not null.
                    t.Value = tag.Value;
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (TagGroup grp in TagGroups)
            {
                foreach (DictionaryEntry kvp in grp.Tags)
                {
                    Tag tg = (Tag)kvp.Value;
                    sb.Append(string.Format("{0} : {1}\n", kvp.Key, tg.Value));
                }
                sb.Append("\n");
            }
            return sb.ToString();
        }
        #endregion

        #region Add New
        /// <summary>
        /// Returns false only when the group is missing. A save request is raised only for a newly
        /// added tag, not when an existing value is updated.
        /// </summary>
        public bool AddOrUpdateIfNew(Tag t)
        {
            bool success = true;

            bool bSaveNeeded = false;

            //Group doesn't exist!
            if (TagGroups[t.GroupName] == null)
            {
                success = false;
                return success;
            }

            //Tag doesn't exist!
            if (TagGroups[t.GroupName].Tags[t.Name] == null)
            {
                TagGroups[t.GroupName].Tags.Add(t);
                bSaveNeeded = true;
            }
            else
            {
                TagGroups[t.GroupName].Tags[t.Name].Value = t.Value;
            }

            if (bSaveNeeded)
            {
                EventHandler<TaglistSaveRequestArgs> handler = TaglistSaveRequestEvent;
                // The event args are null, so handlers must not dereference them.
                handler?.Invoke(this, null);
            }

            return success;
        } 
        #endregion
    }

    //Functions to convert taglists.. and other things.. 
    public static class TagUtils
    {
        private const string DefaultTaggroupName = "CONVERSION";

        /// <summary>
        /// A "Scope" column in the Tags table marks the Logix layout. Without it the table is read
        /// as the SLC layout.
        /// </summary>
        public static TagList Convert_DSEOldToTaglist(DataSet ds, string plcname)
        {
            //Check for particular locations..
            if (ds.Tables["Tags"].Columns.Contains("Scope"))
            {
                return Convert_OldLogix(ds, plcname);
            }
            else
            {
                return Convert_OldSLC(ds, plcname);
            }
        }

        /// <summary>
        /// Builds one group for each Block, with a 250 poll interval and a prefix made by removing
        /// the lowercase "block" from the name. Dotted names become structure tags plus
        /// BitPos-style entries in the force group.
        /// </summary>
        private static TagList Convert_OldLogix(DataSet ds, string plcname)
        {

            TagList tl = new TagList();

            //Blocks for the structures.. 
            List<string> TaggroupsAlreadyAdded = new List<string>();

            //Structure names that already have a tag created for them..
            List<string> TaggroupsForInternal = new List<string>();


            foreach (DataRow dr in ds.Tables["Tags"].Rows)
            {
                // Name, Block, Order and Scope must be non-null strings, or the cast throws.
                string svar = (string)dr["Name"];
                string sVarblock = (string)dr["Block"];
                string sOrder = (string)dr["Order"];
                string sScope = (string)dr["Scope"];

                //Create a taggroup if it doesn't exist..  
                //Requried for our underlying data structure...
                if (!TaggroupsAlreadyAdded.Contains(sVarblock))
                {
                    TaggroupsAlreadyAdded.Add(sVarblock);
                    //The TagGroup's source should be the PLC we created it from..  
                    tl.TagGroups.Add(new TagGroup(sVarblock, "PLC::" + plcname, 250, sVarblock.ToLower().Replace("block", "")));
                }


                //Block parsing.. using named items..
                //A dotted name represents a single TAG within a structure..  It's not common, but we have dealt with it before.. 
                //But we have to code directly around it..  
                if (svar.Contains("."))
                {
                    // Only the first two parts are used. For example, "MOTOR.3" gives the
                    // structure MOTOR and bit 3. The bit must parse as an integer.
                    string[] tagparts = svar.Split(new char[] { Convert.ToChar(".") }, StringSplitOptions.RemoveEmptyEntries);
                    string dse_structurename = tagparts[0];
                    string dse_structurebit = tagparts[1];

                    Tag strct;

                    //Create a tag for the structure..
                    if (!(TaggroupsForInternal.Contains(dse_structurename)))
                    {
                        //We create a tag of Real if it doesn't exist..
                        Tag t = new Tag(dse_structurename, sVarblock, "", Tag_Type.Real, 0, "");

                        //We add the tag, which will set it to a non-touched value. 
                        tl.TagGroups[sVarblock].Tags.Add(t);
                        // Structure names are tracked across all blocks, so the same structure
                        // name in a second block gets no tag of its own there.
                        TaggroupsForInternal.Add(dse_structurename);
                    }

                    //Need to check and see if the tag force tag group exists.. It may not..
                    if (tl.TagGroups["BELTADORFORCETAGS"] == null)
                    {
                        tl.TagGroups.Add(new TagGroup("BELTADORFORCETAGS", "INTERNAL", 250, "INTERNAL"));
                    }

                    // The force tag's Source holds the structure name. Repeating the same dotted
                    // name adds nothing, because TagCollection ignores duplicates.
                    strct = new Tag(svar, "BELTADORFORCETAGS", dse_structurename, Tag_Type.Raw, Convert.ToInt32(dse_structurebit), "");
                    tl.TagGroups["BELTADORFORCETAGS"].Tags.Add(strct);


                }
                else
                {
                    //Add the new tag..                    
                    string newfullname = svar;
                    //We allow a prefix to be set in the DB...
                    if (sScope != "")
                    {
                        // A non-empty Scope prefixes the name. For example, scope "Prog" and name
                        // "X" give "Prog.X".
                        newfullname = sScope + "." + svar;
                    }
                    Tag ourTag = new Tag(newfullname, sVarblock, "", Tag_Type.Raw, 0, "");
                    tl.TagGroups[sVarblock].Tags.Add(ourTag);                    
                }



            }

            return tl;
        }




        /// <summary>
        /// Any failure stops the conversion, shows a message box and returns the groups converted
        /// so far.
        /// </summary>
        private static TagList Convert_OldSLC(DataSet ds, string plcname)
        {
            TagList tl = new TagList();

            try
            {
                tl.TagGroups.Add(new TagGroup(DefaultTaggroupName, "PLC::" + plcname, 250, DefaultTaggroupName));

                Dictionary<string, List<object[]>> groupmap = new Dictionary<string, List<object[]>>();

                Dictionary<string, string> forcetagmap = new Dictionary<string, string>();
                foreach (DataRow dr in ds.Tables["Tags"].Rows)
                {
                    string sVarName = "";
                    if (dr["Name"] != DBNull.Value)
                    {
                        sVarName = (string)dr["Name"];
                    }

                    string sFileAddr = "";
                    if (dr["FileAddr"] != DBNull.Value)
                    {
                        sFileAddr = (string)dr["FileAddr"];
                    }

                    int iSize;
                    try
                    {
                        // A null, non-numeric or DBNull Size becomes 1, so the row is treated as a
                        // single tag.
                        iSize = Convert.ToInt32(dr["Size"]?.ToString() ?? "");
                    }
                    catch (Exception)
                    {
                        iSize = 1;
                    }

                    // Rows with no file address are skipped entirely.
                    if (sFileAddr == "")
                    {
                        //Do nothing and skip..
                    }
                    //Only needed for N Files.. 
                    else if (iSize > 1)
                    {
                        // Example: "N7:10" with size 20 records the range starting at 10 with
                        // length 20 under file N7.
                        string[] fAddrSplit = sFileAddr.Split(new char[] { ':', '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                        int startingIndex;
                        int size;
                        if (sFileAddr.Contains("/"))
                        {
                            // Bit addresses count in bits. For example, "B3:32/0" with size 64
                            // gives a starting word of 2 and a size of 4 words.
                            startingIndex = Convert.ToInt32(fAddrSplit[1]) / 16;
                            size = iSize / 16;
                        }
                        else
                        {
                            startingIndex = Convert.ToInt32(fAddrSplit[1]);
                            size = iSize;
                        }


                        if (groupmap.Keys.Contains(fAddrSplit[0]))
                        {
                            //We found a taggroup.. Add to it..
                            groupmap[fAddrSplit[0]].Add(new object[] { startingIndex, size, sVarName });
                        }
                        else
                        {
                            List<object[]> groups = new List<object[]>() { new object[] { startingIndex, size, sVarName } };
                            groupmap.Add(fAddrSplit[0], groups);

                        }
                        //Create a group for single tag iteration..
                        TagGroup newGroup = new TagGroup(sVarName, "PLC::" + plcname, 1000, fAddrSplit[0]);
                        tl.TagGroups.Add(newGroup);
                    }
                    else
                    {
                        string[] fAddrSplit = sFileAddr.Split(new char[] { ':', '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (sFileAddr.Contains("/"))
                        {
                            //In the case of a bitpos..
                            //B3:0/00
                            string forcewordfulladdress = fAddrSplit[0] + ":" + fAddrSplit[1];

                            //Do some matching magic..
                            string forcegroupandname = "";

                            // The force-word tag is shared by every bit of the same word, so it is
                            // created only once for each address.
                            if (forcetagmap.Keys.Contains(forcewordfulladdress))
                            {
                                forcegroupandname = forcetagmap[forcewordfulladdress];
                            }
                            else
                            {
                                //We didn't find the force tag force group and tag.. 
                                //Create an entry..  If there are multiple groups.. add it to each of them..
                                string[] findgroupnames = FindGroupName(forcewordfulladdress, groupmap);
                                foreach (string grp in findgroupnames)
                                {
                                    Tag forceWordTag = new Tag("ForceWord_" + fAddrSplit[0] + "_" + fAddrSplit[1], grp, forcewordfulladdress, Tag_Type.Raw, 0, "");
                                    //Add it to the taglist..
                                    tl.TagGroups[grp].Tags.Add(forceWordTag);

                                    //Store the forced tag and the group name away into a forcetagmap for later BitPos use..
                                    forcegroupandname = "TAGGROUP::" + grp + "::TAG::" + forceWordTag.Name;
                                    // With several groups, the entry names the last one, as the
                                    // bit tag below does.
                                    forcetagmap[forcewordfulladdress] = forcegroupandname;
                                }

                            }

                            //Need to check and see if the tag force tag group exists.. It may not..
                            if (tl.TagGroups["BELTADORFORCETAGS"] == null)
                            {
                                tl.TagGroups.Add(new TagGroup("BELTADORFORCETAGS", "INTERNAL", 250, "INTERNAL"));
                            }

                            //Add the bit position.. Create a temp tag.. add to the BELTADORFORCETAG Group.. Watch all of them..
                            Tag strct = new Tag(sVarName, "BELTADORFORCETAGS", forcegroupandname, Tag_Type.BitPos, Convert.ToInt32(fAddrSplit[2]), "");
                            tl.TagGroups["BELTADORFORCETAGS"].Tags.Add(strct);

                        }
                        else
                        {
                            //Our tag type is always going to be real.. 
                            string[] findgroupnames = FindGroupName(sFileAddr, groupmap);
                            foreach (string grp in findgroupnames)
                            {
                                Tag newTag = new Tag(sVarName, grp, sFileAddr, Tag_Type.Real, 0, "");
                                // Contains is given the Tag object rather than its name, so this
                                // check passes. The TagCollection Add then drops duplicate names.
                                if (!tl.TagGroups[grp].Tags.Contains(newTag))
                                {
                                    tl.TagGroups[grp].Tags.Add(newTag);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " : " + ex.StackTrace);
            }

            return tl;
        }



        /// <summary>
        /// This routine traverses the groups and their mappings within the groups to see if there's a valid location for a tag to reside in.. 
        /// If there's no mappings available in the groups.. then it puts it in the default taggroup.
        /// This drives a lot of the functionality for taglist grouping. 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="groupmap"></param>
        /// <returns></returns>
        private static string[] FindGroupName(string source, Dictionary<string, List<object[]>> groupmap)
        {
            List<string> retstr = new List<string>();
            //Split the source..                 
            string[] sa = source.Split(new char[] { ':', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            if (groupmap.Keys.Contains(sa[0]))
            {
                //We found a taggroup..
                //Look through the specific list of structures..  Throw back the group names of the structures.. 

                List<object[]> structs = groupmap[sa[0]];

                // The upper bound is exclusive. For example, a range starting at 10 with size 20
                // matches elements 10 through 29.
                retstr.AddRange(structs.Where(test => Convert.ToInt32(sa[1]) >= Convert.ToInt32(test[0]) && Convert.ToInt32(sa[1]) < Convert.ToInt32(test[0]) + Convert.ToInt32(test[1])).Select(test => Convert.ToString(test[2])));
            }
            if (retstr.Count == 0)
            {
                retstr.Add(DefaultTaggroupName);
            }
            return retstr.ToArray();
        }

        #region RegEx

        /// <summary>
        /// Given a regex string, with two required groups, and a string.. return the Tag objects defined within the regex statement... 
        /// </summary>
        /// <param name="regex"></param>
        /// <returns></returns>
        public static Tag[] TagFromRegex(string regex, string input, string resultGroupName)
        {
            List<Tag> collecttags = new List<Tag>();
            MatchCollection mCol = Regex.Matches(input, regex);
            foreach (Match m in mCol)
            {
                try
                {
                    if (m.Groups.Count == 3)
                    {
                        collecttags.Add(new Tag(m.Groups[1].Value, resultGroupName, "", Tag_Type.STR, 0, "", m.Groups[2].Value));
                    }
                }
                catch (Exception)
                { }
            }
            return collecttags.ToArray();
        }


        #endregion
    }
}
