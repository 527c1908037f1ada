/*
 * Shows and edits one recipe field. It draws a dropdown when FieldLookups has a list under the
 * field's name, and a text box otherwise. The stored value arrives through the cascaded ModelData
 * dictionary, and its setter turns it into display text that becomes both InitialValue and Value.
 * Edits come back through ValueUpdated, which turns the display text into its stored form and
 * writes it into the same dictionary. Any move away from InitialValue sets Modified, which colours
 * the input and raises the page's save flag.
 */
using DataDash.IO.Model.Engine;
using DataDash.IO.Recipe;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DataDash.Pages.Recipes.Components
{
    public class RecipeField : ComponentBase
    {
        private Dictionary<string, object> _modelData;
        private bool _modified;
        private string _value;
        [Parameter] public RecipeGroupField RecipeGroupField { get; set; }
        [Parameter] public Dictionary<string, LookupList> FieldLookups { get; set; }

        [CascadingParameter] public Recipes RecipesPage { get; set; }

        [CascadingParameter]
        public Dictionary<string, object> ModelData
        {
            get => _modelData;
            set
            {
                _modelData = value;

                // If RecipeGroupField is still null, or the dictionary has no entry under the
                // field's name, Value and InitialValue keep whatever they held before.
                if (RecipeGroupField != null && ModelData != null && ModelData.ContainsKey(RecipeGroupField.Name))
                {
                    string fieldName = RecipeGroupField.Name;
                    string valToView = "";

                    if(FieldLookups != null && FieldLookups.ContainsKey(RecipeGroupField.Name))
                    {
                        // Find our lookup value based on our value
                        LookupList FieldLookup = FieldLookups[fieldName];
                        // Stored and lookup values are compared as strings, so a stored int 3
                        // matches a lookup Value of 3 because "3" equals "3". If nothing matches,
                        // the field shows null.
                        LookupItem ValueLookup = FieldLookup.Items.FirstOrDefault(item => item.Value.ToString() == ModelData[fieldName]?.ToString());
                        valToView = ValueLookup?.Display;
                    }
                    else
                    {
                        // Just use value to view
                        valToView = ModelData[fieldName]?.ToString();
                    }

                    // InitialValue is set before Value so that the Value setter sees the two as
                    // equal and sets Modified to false for a freshly loaded value.
                    InitialValue = valToView;
                    Value = valToView;
                }
                InvokeAsync(StateHasChanged);
            }
        }

        private string Value
        {
            get => _value;
            set
            {
                _value = value;
                // This is a plain string comparison, so null and an empty string count as
                // different. Typing the loaded text back makes Modified false again.
                Modified = (InitialValue != value);
                InvokeAsync(StateHasChanged);
            }
        }

        private string InitialValue { get; set; }

        public bool Modified
        {
            get => _modified;
            set
            {
                _modified = value;

                if (_modified)
                {
                    // The page's flag is only ever raised here, never cleared, so reverting a
                    // field leaves the page marked as modified. RecipeList clears it after
                    // navigating away.
                    RecipesPage.SaveButton.RecipeModifiedFlag = true;
                }

                // A modified field gets the primary palette colour as its background and an
                // unmodified one gets the surface colour. The string is only read when the input
                // next renders.
                InputStyle = $"background-color: var({(_modified ? "--mud-palette-primary" : "--mud-palette-surface")})";
            }
        }

        public string InputStyle { get; set; }

        /// <summary>
        /// Called from the dropdown's ValueChanged or the text box's TextChanged, with the text the
        /// user now sees.
        /// </summary>
        private void ValueUpdated(string value)
        {
            if(Value == value)
            {
                // No change, do nothing
                return;
            }

            Value = value;
            string fieldName = RecipeGroupField.Name;
            string valToSet = value;
            if (FieldLookups != null && FieldLookups.ContainsKey(RecipeGroupField.Name))
            {
                // Find the lookup item matching the chosen display text
                LookupList FieldLookup = FieldLookups[fieldName];
                // Reverses the lookup in the ModelData setter. Display text must match exactly,
                // the first item wins if two share a display, and no match stores null.
                LookupItem ValueLookup = FieldLookup.Items.FirstOrDefault(item => item.Display == value);
                valToSet = ValueLookup?.Value.ToString();
            }

            // The dictionary is the instance cascaded from the parent, so every holder of it sees
            // this write. The value is stored as a string even if it was loaded as another type.
            ModelData[fieldName] = valToSet;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Uses the same test as the ModelData setter, so the control type always matches how
            // Value was derived.
            if (FieldLookups != null && RecipeGroupField != null && FieldLookups.ContainsKey(RecipeGroupField.Name))
            {
                builder.OpenComponent<MudSelect<string>>(0);
                builder.AddAttribute(1, "Label", RecipeGroupField?.Display);
                // Value holds display text, which is also each option's value, so the select shows
                // the matching option.
                builder.AddAttribute(2, "Value", Value);
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueUpdated));
                builder.AddAttribute(4, "Variant", Variant.Filled);
                builder.AddAttribute(5, "AnchorOrigin", Origin.BottomCenter);
                builder.AddAttribute(6, "Required", true);
                builder.AddAttribute(7, "Style", InputStyle);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(selectBuilder =>
                {
                    foreach (LookupItem lookupItem in FieldLookups[RecipeGroupField.Name].Items)
                    {
                        selectBuilder.OpenComponent<MudSelectItem<string>>(9);
                        selectBuilder.AddAttribute(10, "Value", lookupItem.Display);
                        selectBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
                return;
            }

            // Without a lookup list, the raw value is edited as free text and stored unchanged.
            builder.OpenComponent<MudTextField<string>>(11);
            builder.AddAttribute(12, "Label", RecipeGroupField?.Display);
            builder.AddAttribute(13, "Value", Value);
            builder.AddAttribute(14, "TextChanged", EventCallback.Factory.Create<string>(this, ValueUpdated));
            builder.AddAttribute(15, "Variant", Variant.Filled);
            builder.AddAttribute(16, "Required", true);
            builder.AddAttribute(17, "Style", InputStyle);
            builder.CloseComponent();
        }
    }
}
