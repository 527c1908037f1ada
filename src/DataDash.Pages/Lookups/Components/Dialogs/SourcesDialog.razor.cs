/*
 * Lets the user edit the paths of a list of Source objects inside a MudBlazor dialog. Assigning
 * Sources copies each Path into a per-source text dictionary, and the text fields edit only that
 * dictionary. Save writes each pending text back to its Source's Path and closes with the list as
 * the Ok result. Cancel closes without touching any Path. Adding and deleting rows change the
 * passed-in list directly.
 */
using System.Collections.Generic;
using DataDash.IO.Model.Engine;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace DataDash.Pages.Lookups.Components.Dialogs;

public class SourcesDialog : ComponentBase
{
    private List<Source> _sources;
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public List<Source> Sources
    {
        get => _sources;
        set
        {
            _sources = value;
            
            if (_sources != null)
                foreach (var source in _sources)
                {
                    // Seeds each entry from the current Path, overwriting any pending edit for the
                    // same source whenever Sources is set again.
                    ChangedTextDictionary[source] = source.Path;
                }
        }
    }

    /// <summary>
    /// Holds the pending text for each Source, keyed by the Source object. The text fields read and
    /// write here, so edits stay off Path until Save.
    /// </summary>
    private Dictionary<Source, string> ChangedTextDictionary { get; } = new();

    private void Close()
    {
        // Closing with Cancel leaves every Path as it was, since typed text lives only in the
        // dictionary.
        MudDialog?.Close(DialogResult.Cancel());
    }

    private void SourceChanged(Source source, string text)
    {
        ChangedTextDictionary[source] = text;
    }

    private void Save()
    {
        // Requires a non-null Sources and a dictionary entry for every source in it. Entries come
        // from the setter or from AddSource; without one, the lookup throws KeyNotFoundException.
        foreach (Source source in Sources)
        {
            source.Path = ChangedTextDictionary[source];
        }
        
        MudDialog?.Close(DialogResult.Ok(Sources));
    }

    private void Delete(Source source)
    {
        // Removes the source from the caller's list immediately, so a deletion stays even if the
        // dialog is then cancelled. The dictionary entry is left in place.
        Sources?.Remove(source);
    }

    private void AddSource()
    {
        Source source = new();
        // The entry must exist before the row renders, because the text field reads it by indexer.
        // An empty string shows a blank field and is what Save writes if the field is left
        // untouched.
        ChangedTextDictionary[source] = "";
        
        // Inserting at index 0 puts the new source first, so with two sources the old "Source 1"
        // becomes "Source 2".
        Sources?.Insert(0, source);
        
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddAttribute(3, "Row", true);
            content.AddAttribute(4, "Justify", Justify.SpaceBetween);
            content.AddAttribute(5, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(6);
                header.AddAttribute(7, "Typo", Typo.h5);
                header.AddAttribute(8, "ChildContent", (RenderFragment)(title => title.AddContent(9, MudDialog?.Title)));
                header.CloseComponent();
                header.AddMarkupContent(10, "\r\n            ");
                header.OpenComponent<MudIconButton>(11);
                header.AddAttribute(12, "Size", Size.Large);
                header.AddAttribute(13, "Icon", Icons.Material.TwoTone.Add);
                header.AddAttribute(14, "Color", Color.Primary);
                header.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSource));
                header.CloseComponent();
            }));
            content.CloseComponent();
            content.AddMarkupContent(16, "\r\n        ");
            content.OpenComponent<MudList<string>>(17);
            content.AddAttribute(18, "ChildContent", (RenderFragment)(list =>
            {
                if (Sources == null)
                    return;

                for (int index = 0; index < Sources.Count; index++)
                {
                    // Copies the loop counter because the fragments run later, after the loop has
                    // finished. Capturing index directly would give every label the final value,
                    // e.g. "Source 3" on every row of a two-item list.
                    int sourceIndex = index;
                    Source source = Sources[sourceIndex];

                    list.OpenComponent<MudStack>(19);
                    list.AddAttribute(20, "Row", true);
                    list.AddAttribute(21, "Justify", Justify.SpaceBetween);
                    list.AddAttribute(22, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<MudListItem<string>>(23);
                        row.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(25);
                            item.AddAttribute(26, "Label", $"Source {sourceIndex + 1}");
                            item.AddAttribute(27, "Variant", Variant.Outlined);
                            // Shows the pending text rather than Path, so unsaved edits survive
                            // re-renders.
                            item.AddAttribute(28, "Text", ChangedTextDictionary[source]);
                            item.AddAttribute(29, "TextChanged", EventCallback.Factory.Create<string>(this, text => SourceChanged(source, text)));
                            item.CloseComponent();
                        }));
                        row.CloseComponent();
                        row.AddMarkupContent(30, "\r\n                        ");
                        row.OpenComponent<MudIconButton>(31);
                        row.AddAttribute(32, "Class", "my-4");
                        row.AddAttribute(33, "Icon", Icons.Material.TwoTone.Delete);
                        row.AddAttribute(34, "Color", Color.Error);
                        row.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(source)));
                        row.CloseComponent();
                    }));
                    list.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(36, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(37);
            actions.AddAttribute(38, "Color", Color.Error);
            actions.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Cancel")));
            actions.CloseComponent();
            actions.AddMarkupContent(42, "\r\n        ");
            actions.OpenComponent<MudButton>(43);
            actions.AddAttribute(44, "Color", Color.Primary);
            actions.AddAttribute(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, "Save")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
