/*
 * Lets a user edit one lookup entry's display text in English or Spanish, its numeric value, and
 * its text and background colors inside a MudBlazor dialog whose UI is built in code. Setting the
 * Item parameter fills a separate working copy and two hex color strings. Every input callback
 * writes only to that copy, so the original stays unchanged until Save copies the working values
 * back with From and closes the dialog with the item as the result. Cancel closes without applying
 * anything. The English/Spanish switch decides which text field of the copy the single text box
 * reads and writes.
 */
using DataDash.IO.Extensions;
using DataDash.IO.Model.Engine;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;

namespace DataDash.Pages.Lookups.Components.Dialogs;

public class LookupEditDialog : ComponentBase
{
    /// <summary>
    /// Chooses whether the text box edits Display (true) or Spanish (false); the dialog starts in
    /// English.
    /// </summary>
    private bool _englishMode = true;

    /// <summary>
    /// Working copy that all input callbacks modify; it is only merged into _item on Save.
    /// </summary>
    private LookupItem? _editItem;

    private LookupItem? _item;

    [Parameter]
    public LookupItem Item
    {
        get => _item;
        // Runs whenever the parameter is assigned. It builds a fresh working copy from the passed
        // item and converts the item's two RGBA colors to hex strings for the color pickers and
        // swatches.
        set
        {
            _item        = value;
            _editItem    = new LookupItem();
            _editItem.From(value);
            TextColor    = value.Color.GetHexFromRgba8();
            Background   = value.Background.GetHexFromRgba8();
        }
    }

    /// <summary>
    /// Hex form of the foreground color, kept alongside the RGBA value in _editItem so the swatch
    /// and picker can render without converting back.
    /// </summary>
    private string TextColor { get; set; }

    private string Background { get; set; }

    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    public bool EnglishMode
    {
        get => _englishMode;
        // StateHasChanged re-renders the dialog, so the text box shows the other language's text
        // and the switch label flips.
        set
        {
            _englishMode = value;
            StateHasChanged();
        }
    }

    private void Close() => MudDialog?.Close(DialogResult.Cancel());

    private void LanguageChecked(bool englishMode)
    {
        EnglishMode = englishMode;
    }

    /// <summary>
    /// Keeps the hex string and the working copy's RGBA color in step; the background handler below
    /// follows the same pattern.
    /// </summary>
    private void ForegroundChanged(MudColor textColor)
    {
        TextColor        = textColor.Value;
        _editItem.Color  = textColor.Value.GetRgba8FromHex();
    }
    
    private void BackgroundChanged(MudColor background)
    {
        Background       = background.Value;
        _editItem.Background  = background.Value.GetRgba8FromHex();
    }
    
    /// <summary>
    /// Writes to whichever language field the switch currently selects. For example, with the
    /// switch off the typed text goes to Spanish and Display is left as it was.
    /// </summary>
    private void DisplayChanged(string display)
    {
        if (EnglishMode) _editItem.Display = display;
        else _editItem.Spanish = display;
    }

    private void ValueChanged(double value) => _editItem.Value = value;

    /// <summary>
    /// Copies the working values onto the original item, so the caller's object is changed in place
    /// as well as returned in the Ok result.
    /// </summary>
    private void Save()
    {
        Item.From(_editItem);
        InvokeAsync(StateHasChanged);
        MudDialog?.Close(DialogResult.Ok(Item));
    }

    /// <summary>
    /// Sequence numbers are fixed per builder so Blazor's diffing can match elements between
    /// renders; each nested fragment restarts its numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudStack>(0);
            stack.AddAttribute(1, "Row", true);
            stack.AddAttribute(2, "ChildContent", (RenderFragment)BuildTextRow);
            stack.CloseComponent();

            stack.OpenComponent<MudNumericField<double>>(3);
            stack.AddAttribute(4, "Label", "Value");
            stack.AddAttribute(5, "Variant", Variant.Outlined);
            stack.AddAttribute(6, "Value", _editItem.Value);
            stack.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<double>(this, ValueChanged));
            stack.CloseComponent();

            stack.OpenComponent<MudStack>(8);
            stack.AddAttribute(9, "Row", true);
            stack.AddAttribute(10, "Justify", Justify.SpaceEvenly);
            stack.AddAttribute(11, "ChildContent",
                (RenderFragment)(row => BuildColorRow(row, "Text Color", TextColor, ForegroundChanged)));
            stack.CloseComponent();

            stack.OpenComponent<MudStack>(12);
            stack.AddAttribute(13, "Row", true);
            stack.AddAttribute(14, "ChildContent",
                (RenderFragment)(row => BuildColorRow(row, "Background Color", Background, BackgroundChanged)));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTextRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Label", "Text");
        builder.AddAttribute(2, "Variant", Variant.Outlined);
        // If the chosen language's text is null, the box shows an empty string.
        builder.AddAttribute(3, "Text", (EnglishMode ? _editItem.Display : _editItem.Spanish) ?? "");
        builder.AddAttribute(4, "TextChanged", EventCallback.Factory.Create<string>(this, DisplayChanged));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(5);
        builder.AddAttribute(6, "Class", "pt-4");
        builder.AddAttribute(7, "Color", Color.Info);
        builder.AddAttribute(8, "UnCheckedColor", Color.Warning);
        builder.AddAttribute(9, "Value", EnglishMode);
        builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<bool>(this, LanguageChecked));
        builder.AddAttribute(11, "Label", EnglishMode ? "English" : "Spanish");
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by both color rows. It renders a 32px square swatch painted with the hex color, then
    /// a picker with the toolbar, mode switch and alpha hidden. The string is converted to MudColor
    /// for the picker, and changes go to the given callback.
    /// </summary>
    private void BuildColorRow(RenderTreeBuilder builder, string label, string color, Action<MudColor> changed)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-4 rounded py-4");
        builder.AddAttribute(2, "style", "background-color:" + color + ";width:32px;height:32px;border: 2px solid black");
        builder.CloseElement();

        builder.OpenComponent<MudColorPicker>(3);
        builder.AddAttribute(4, "Label", label);
        builder.AddAttribute(5, "ShowToolbar", false);
        builder.AddAttribute(6, "ShowModeSwitch", false);
        builder.AddAttribute(7, "ShowAlpha", false);
        builder.AddAttribute(8, "Value", (MudColor)color);
        builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<MudColor>(this, changed));
        builder.CloseComponent();
    }

    /// <summary>
    /// Cancel and Save buttons; only Save writes anything back to the item.
    /// </summary>
    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Color", Color.Error);
        builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddAttribute(5, "Color", Color.Primary);
        builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Save")));
        builder.CloseComponent();
    }
}
