/*
 * Edits the description of a lookup list in a MudBlazor dialog built in code. Assigning the
 * LookupList parameter stores the list and copies its description into a local property. Typing
 * updates only that property and re-renders. Save writes the description back onto the list and
 * closes with the list as the Ok result, while Cancel closes without touching the list.
 */
using DataDash.IO.Model.Engine;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace DataDash.Pages.Lookups.Components.Dialogs;

public class LookupListEditDialog : ComponentBase
{
    private string _description;

    private LookupList _lookupList;

    public string Description
    {
        get => _description;
        // The setter is private, so only this dialog changes the text. Each change triggers a
        // re-render so the text field shows the latest value.
        private set
        {
            _description = value;
            StateHasChanged();
        }
    }

    [Parameter]
    public LookupList LookupList
    {
        get => _lookupList;
        // Copying the description here lets the user edit it without changing the list until Save.
        set
        {
            _lookupList  = value;
            Description = value.Description;
        }
    }

    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    private void Close() => MudDialog?.Close(DialogResult.Cancel());

    /// <summary>
    /// Changes the passed list in place before returning it, so the caller sees the new description
    /// whether or not it reads the dialog result.
    /// </summary>
    private void Save()
    {
        LookupList.Description = Description;
        MudDialog?.Close(DialogResult.Ok(_lookupList));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(0);
            content.AddAttribute(1, "Label", "Text");
            content.AddAttribute(2, "Variant", Variant.Outlined);
            content.AddAttribute(3, "Value", Description);
            content.AddAttribute(4, "TextChanged", EventCallback.Factory.Create<string>(this, val => Description = val));
            content.CloseComponent();
        }));
        builder.AddAttribute(2, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddAttribute(1, "Color", Color.Error);
            actions.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            actions.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(4);
            actions.AddAttribute(5, "Color", Color.Primary);
            actions.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Save")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
