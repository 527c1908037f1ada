/*
 * Turns a recipe screen's XAML-like XML into a RecipeDesign of tabs and groups of fields, matched
 * against a table configuration. Parse first collects TabControl contents, then scans the whole
 * document for field groups. Each successful parse empties the element it consumed and each
 * matched field is removed from Fields, so later passes and sibling groups cannot pick up the same
 * elements or field again. Elements that fail any check are skipped silently.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Linq;
using DataDash.IO.Model.Engine;

namespace DataDash.IO.Recipe
{
    public class StructuredRecipeDesignParser
    {
        /// <summary>
        /// Reset by every Parse call and drained as fields are matched, so after parsing it holds
        /// the configured fields that no successful group used.
        /// </summary>
        public Dictionary<string, FieldConfiguration> Fields { get; private set; } = new();

        public RecipeDesign Parse(XDocument document, TableConfiguration config)
        {
            // ToDictionary throws if two configured fields share a Name.
            Fields = config.Fields.ToDictionary(
                field => field.Name,
                field => field);

            // Must run, and be materialized by ToImmutableList, before the group pass: parsing
            // tabs empties their groups, so the later document-wide scan only finds groups outside
            // tabs.
            var tabs =
                (from result in 
                    from element in document.Descendants()
                    select (parsingWasSuccessful: TryParseTabControl(element, out var recipeGroup), recipeGroup)
                where result.parsingWasSuccessful
                from tab in result.recipeGroup
                select tab).ToImmutableList();
            
            return new RecipeDesign(
                (from result in 
                    from element in document.Descendants()
                    select (parsingWasSuccessful: TryParseGroup(element, out var recipeGroup), recipeGroup)
                    where result.parsingWasSuccessful
                    select result.recipeGroup).ToImmutableList(),
                tabs);
        }

        /// <summary>
        /// Lowercases only the first character, e.g. Combo becomes combo and DatePicker becomes
        /// datePicker; one-character strings are lowercased whole.
        /// </summary>
        private static string ToCamelCase(string str)
        {
            if (!string.IsNullOrEmpty(str) && str.Length >= 2)
            {
                return char.ToLowerInvariant(str[0]) + str[1..];
            }

            return str.ToLowerInvariant();
        }

        private bool TryParseTabControl(XElement element, out ImmutableList<RecipeFieldTab> tabs)
        {
            if (!element.Name.LocalName.Equals("TabControl"))
            {
                tabs = ImmutableList<RecipeFieldTab>.Empty;
                return false;
            }
            
            // TabItem elements are searched at any depth below the TabControl, not only among
            // direct children.
            tabs = (from result in 
                from x in element.Descendants()
                select (parsingWasSuccessful: TryParseTab(x, out var tab), tab)
                where result.parsingWasSuccessful
                select result.tab).ToImmutableList();
            
            // Emptying the TabControl keeps its groups from being parsed again by the
            // document-wide group pass in Parse.
            element.RemoveNodes();
            return true;
        }
        
        private bool TryParseTab(XElement element, out RecipeFieldTab tab)
        {
            if (!element.Name.LocalName.Equals("TabItem"))
            {
                tab = RecipeFieldTab.Empty;
                return false;
            }
            
            // A TabItem without a recognizable header is dropped along with all its groups.
            if (!TryParseTabHeader(element, out var header))
            {
                tab = RecipeFieldTab.Empty;
                return false;
            }
            
            var groups = (from result in 
                from x in element.Descendants()
                select (parsingWasSuccessful: TryParseGroup(x, out var recipeGroup), recipeGroup)
                where result.parsingWasSuccessful
                select result.recipeGroup).ToImmutableList();

            tab = new(header, groups);
            
            element.RemoveNodes();
            return true;
        }

        /// <summary>
        /// Prefers a Header attribute; otherwise uses the Text attribute of the first TextBlock
        /// under a TabItem.Header property element.
        /// </summary>
        private bool TryParseTabHeader(XElement tabElement,  out string header)
        {
            if (tabElement.Attribute("Header") is { } attribute)
            {
                header = attribute.Value;
                return true;
            }

            if (tabElement.Descendants()
                .FirstOrDefault(x => x.Name.LocalName.Equals("TabItem.Header")) is { } tabItemHeaderElement)
            {
                if (tabItemHeaderElement.Descendants()
                    .FirstOrDefault(x => x.Name.LocalName.Equals("TextBlock"))?
                    .Attribute("Text")?.Value is { } text)
                {
                    header = text;
                    return true;
                }
            }

            header = string.Empty;
            return false;
        }

        /// <summary>
        /// A group is any element whose Style attribute contains PresetStackPanelStyle; its header
        /// is the Content of its first Label descendant, or empty if that Label has no Content.
        /// </summary>
        private bool TryParseGroup(XElement element, out RecipeFieldGroup group)
        {
            if (element.Attribute("Style")?.Value.Contains("PresetStackPanelStyle") != true)
            {
                group = RecipeFieldGroup.Empty;
                return false;
            }

            if (element.Descendants().FirstOrDefault(x => x.Name.LocalName.Equals("Label")) is not { } labelElement)
            {
                group = RecipeFieldGroup.Empty;
                return false;
            }
            
            var header = labelElement.Attribute("Content")?.Value ?? string.Empty;
            var recipeFields = (from result in 
                from x in element.Descendants()
                select (parsingWasSuccessful: TryParseField(x, out var recipeGroupField), recipeGroupField)
                where result.parsingWasSuccessful
                select result.recipeGroupField).ToImmutableList();
            
            // A group with no matching fields fails and, returning before RemoveNodes, leaves its
            // children in place.
            if (recipeFields.Count == 0)
            {
                group = RecipeFieldGroup.Empty;
                return false;
            }

            group = new(header, recipeFields);
            
            element.RemoveNodes();
            return true;
        }
        
        private bool TryParseField(
            XElement element,
            out RecipeGroupField recipeGroupField)
        {
            // Matches an attribute by local name only, so both Name and x:Name qualify; its value
            // must be a still-unclaimed key in Fields.
            if (element.Attributes().FirstOrDefault(x => x.Name.LocalName.Equals("Name")) is not { } nameAttribute)
            {
                recipeGroupField = RecipeGroupField.Default;
                return false;
            }
            
            if (!Fields.TryGetValue(nameAttribute.Value, out var fieldConfiguration))
            {
                recipeGroupField = RecipeGroupField.Default;
                return false;
            }

            // NodesBeforeSelf is in document order, so reversing picks the nearest preceding
            // sibling Label; a field without one, or whose Label lacks Content, is skipped and
            // stays available in Fields.
            var header = element
                .NodesBeforeSelf()
                .OfType<XElement>()
                .Reverse()
                .FirstOrDefault(x => x.Name.LocalName.Equals("Label"))?
                .Attribute("Content")?.Value;
            
            if (header is null)
            {
                recipeGroupField = RecipeGroupField.Default;
                return false;
            }
            
            // Removing the field only after every check passes means each configured field is
            // placed at most once across all tabs and groups.
            Fields.Remove(nameAttribute.Value);
            
            // Derives the control kind from the element name: TextBox becomes text, ComboBox
            // becomes combo, CheckBox becomes check.
            var uiElementType = ToCamelCase(element.Name.LocalName.Replace("Box", string.Empty));
            recipeGroupField = new(fieldConfiguration.Name, uiElementType, header);
            
            element.RemoveNodes();
            return true;
        }
    }
}
