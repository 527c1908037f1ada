/*
 * Shows one page at a time of a station's history table in a MudBlazor server-side data grid,
 * turning each row into a dictionary keyed by column name. The grid calls LoadFromServer, which
 * chooses the page index and runs LoadData to fetch the row count and one page of rows. Assigning
 * HistoryData rebuilds Elements, and LoadFromServer hands Elements back to the grid. Cell values
 * that match a field lookup are shown as that lookup's display text, and AlterScanAndLookupItems
 * styles cells from the same lookups and from the scanner field list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DataDash.IO.Extensions;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace DataDash.Pages.History.Components;

public partial class DataViewer
{
    /// <summary>
    /// Total rows in the selected table, taken from the last LoadData call and passed to the grid
    /// as TotalItems so it can count pages.
    /// </summary>
    public int RowCount { get; set; }
    /// <summary>
    /// Zero-based page index as the grid counts it; LoadFromServer sets it before every load.
    /// </summary>
    public int Page { get; set; }
    /// <summary>
    /// Number of rows requested for each page.
    /// </summary>
    public int PageSize { get; set; } = 20;
    /// <summary>
    /// While this is null, the SelectedTable setter skips its reload request.
    /// </summary>
    private MudDataGrid<IDictionary<string, object>> _gridReference;

    private DataSet _historyData;

    /// <summary>
    /// Display name of the table whose data was last loaded; LoadFromServer compares it with the
    /// current selection to decide whether to keep the grid's page.
    /// </summary>
    private string _lastTable;

    private TableConfiguration _selectedTable;
    /// <summary>
    /// Names of fields fed by a scanner; their cells get a fixed highlight.
    /// </summary>
    [Parameter]
    public string[] ScannerFields { get; set; }

    [Parameter]
    public Dictionary<string, LookupList> FieldLookups { get; set; }

    private DataSet HistoryData
    {
        get => _historyData;
        // Assigning null keeps the previous Elements, so the grid would go on showing earlier
        // rows.
        set
        {
            _historyData = value;
            if (_historyData != null)
            {
                SetElements(_historyData);
            }
        }
    }

    private IEnumerable<IDictionary<string, object>> Elements { get; set; }

    [Parameter]
    public string SortField { get; set; }

    [Parameter]
    public string SortDirection { get; set; }

    [Parameter]
    public StationData StationData { get; set; }

    [Parameter]
    public TableConfiguration SelectedTable
    {
        get => _selectedTable;
        set
        {
            // Assigning the same table again does not reload the grid; a new table does.
            if (_selectedTable != null && _selectedTable == value) return;
            _selectedTable = value;
            // The grid reference is null before the first render, so the first load comes from the
            // grid's own ServerData call.
            if (_selectedTable != null) _gridReference?.ReloadServerData().CatchAndLog();
        }
    }

    /// <summary>
    /// Only the first table of the set is read. For a row (5, DBNull) with columns "Id" and
    /// "Status", the result is {"Id": 5, "Status": "-999.99"}.
    /// </summary>
    private void SetElements(DataSet data)
    {
        // Lazy query: the lookup translation runs again each time Elements is enumerated.
        Elements =
            data.Tables[0].Rows
                .Cast<DataRow>()
                .Select(row => row.ItemArray)
                .Select(array => array.Select((value, index) => new
                 {
                     value,
                     index
                 })
                 .ToDictionary(element => data.Tables[0].Columns[element.index].ColumnName,
                               element => element.value is null or DBNull
                                              ? "-999.99"
                                              : GetCellValue(data.Tables[0].Columns[element.index].ColumnName,
                                                             element.value)
                 ));
    }

    /// <summary>
    /// Compares invariant-culture strings, so a cell value 2 matches a lookup item whose Value is 2
    /// and returns that item's Display. When the column has no lookup or no item matches, the raw
    /// value is returned unchanged.
    /// </summary>
    private object GetCellValue(string columnName, object value)
    {
        if (FieldLookups != null && FieldLookups.ContainsKey(columnName))
        {
            var lookupList = FieldLookups[columnName];
            var definedText =
                lookupList.Items.FirstOrDefault(item => item.Value.ToString(CultureInfo.InvariantCulture) == Convert.ToString(value, CultureInfo.InvariantCulture));
            if (definedText != null) return definedText.Display;
        }

        return value;
    }

    /// <summary>
    /// The row count is requested first, then the page. If either call throws, the values from the
    /// previous load stay in place.
    /// </summary>
    private async Task LoadData()
    {
        if (SelectedTable == null || StationData == null)
            return;

        RowCount = await StationDataHelper.GetRowCountAsync(StationData,
                                                            SelectedTable.Name);

        // The grid counts pages from 0 while the data helper takes a 1-based page, so grid page 0
        // requests page 1.
        HistoryData = await StationDataHelper.GetDataAsync(StationData,
                                                           SelectedTable.Name,
                                                           Page + 1,
                                                           PageSize,
                                                           SortField,
                                                           SortDirection);
        // Set only after both requests have succeeded.
        _lastTable = SelectedTable.Display;
    }

    private async Task<GridData<IDictionary<string, object>>> LoadFromServer(GridState<IDictionary<string, object>>
                                                                                 gridState)
    {
        // Switching to a different table resets to the first page instead of keeping the previous
        // table's page index.
        Page = _lastTable != null && _lastTable == SelectedTable?.Display
                   ? gridState.Page
                   : 0;
        await LoadData();
        // Before any data has loaded, Elements is null and the grid gets an empty result.
        var gridData = new GridData<IDictionary<string, object>>();
        if (Elements != null)
        {
            gridData.Items = Elements;
            gridData.TotalItems = RowCount;
        }
        return gridData;
    }

    /// <summary>
    /// Returns the inline CSS style for one cell. A scanner field always gets the fixed highlight,
    /// even when it also has a lookup.
    /// </summary>
    private string AlterScanAndLookupItems(IDictionary<string, object> arg, FieldConfiguration field)
    {
        if (ScannerFields?.Contains(field.Name) ?? false)
        {
            return "background-color: #776be73a;";
        }

        if (FieldLookups?.ContainsKey(field.Name) ?? false)
        {
            if (FieldLookups.ContainsKey(field.Name))
            {
                var definition = FieldLookups[field.Name];
                // Matches on Display text, not on Value, because SetElements has already replaced
                // looked-up values with their display text.
                var setup =
                    definition.Items.FirstOrDefault(item => arg.ContainsKey(field.Name) &&
                                                                   item.Display.ToString() ==
                                                                   arg[field.Name].ToString());
                if (setup != null)
                {
                    return $"background-color: {setup.Background.GetHexFromRgba8()}; color: {setup.Color.GetHexFromRgba8()}";
                }
            }
        }

        // No scanner field and no matching lookup item means no extra styling.
        return string.Empty;
    }

    private string TryGetValue(IDictionary<string, object> rowValues, string key)
    {
        // Values are never null here because nulls were already replaced with "-999.99".
        if (rowValues != null && rowValues.TryGetValue(key, out var found)) return found.ToString() ?? "-999";
        // Returned when the row is null or has no such column.
        return "N/A";
    }
}
