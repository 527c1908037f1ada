/*
 * Wraps a tag path with an optional alias and value. Group and name come from paths shaped like
 * TAGGROUP::group::TAG::name. Equality and hashing use only the full path.
 */
using System.Text.RegularExpressions;

namespace DataDash.IO.Model;

public class TagValue
{
    public TagValue(string fullPath,string alias = null,string value = null)
    {
        this.FullPath = fullPath;
        this.Value = value;
        this.Alias = alias;

        // For "TAGGROUP::Line1::TAG::Speed", group 2 yields "Line1" and group 4 yields "Speed".
        // Group 0 is the whole match.
        var split = Regex.Match(fullPath, TagRegex)?.Groups;

        if (split is not null && split.Count >= 4)
        {
            this.Group = split[2].Value;
            this.Name = split[4].Value;
        }

    }
    
    public string FullPath { get; }
    
    public string Name { get; }
    
    public string Group { get; }
    
    public string Alias { get; set; }
    
    public string Value { get; set; }
    
    /// <summary>
    /// The lazy group ends at the first "::TAG::", so any later "::TAG::" text becomes part of the
    /// name.
    /// </summary>
    private const string TagRegex = "^(TAGGROUP::)(.*?)(::TAG::)(.*?)$";

    private bool Equals(TagValue other)
    {
        return FullPath == other.FullPath;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((TagValue)obj);
    }

    public override int GetHashCode()
    {
        return (FullPath ?? "").GetHashCode();
    }
}
