/*
 * Backs a Blazor page that shows a station's history, routed by station Id and optionally by a
 * URL-encoded table display name. Setting Id finds the station in StationsService, and the
 * StationData setter then starts a background load of that station's engine data. When the data
 * lands, the EngineData setter lists the tables shown in output view and replays the stored table
 * name. Replaying the name picks the matching table, or redirects to the first output table when
 * the route names none. Choosing a table rebuilds the lookup map and scanner field names and asks
 * the component to re-render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model.Engine.Data;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

// ReSharper disable PossibleMultipleEnumeration

namespace DataDash.Pages.History;

[Route("/History/{Id}")]
[Route("/History/{Id}/Table/{SelectedTableDisplay}")]
public partial class History
{
    /// <summary>
    /// Group 4 holds the scanner item name, so "Input::SCANITEM::Barcode" gives "Barcode". Either
    /// side of SCANITEM may be "::" or any single character, and the name runs lazily up to the
    /// next "::" or the end of the string.
    /// </summary>
    private const string ScanItemRegex = @"((::|.)SCANITEM(::|.))(.*?)(::|\z)";
    private StationEngineData _engineData;
    private string _id;
    private TableConfiguration _selectedTable;

    private string _selectedTableDisplay;
    private StationData _stationData;
    public Dictionary<string, LookupList> FieldLookups { get; set; }

    [Inject]
    private EngineDataService EngineDataService { get; set; }

    [Inject]
    private StationsService StationsService { get; set; }

    private TableConfiguration[] OutputTables { get; set; }

    private string[] ScannerFields { get; set; }

    private StationData StationData
    {
        get => _stationData;
        set
        {
            _stationData = value;
            // The load is not awaited. Its result is assigned through the EngineData setter on a
            // thread-pool thread, so the table list is built whenever the data arrives.
            Task.Run(async () => EngineData = await EngineDataService.Get(_stationData));
        }
    }

    private StationEngineData EngineData
    {
        get => _engineData;
        set
        {
            _engineData = value;
            if (EngineData != null && EngineData.Tables != null)
            {
                OutputTables = EngineData.Tables.TableList
                                         .Where(table => table.ShownInOutputView)
                                         .ToArray();
                // Re-runs the parameter setter now that OutputTables exists, so a route with no
                // table can redirect to the first one, and the route's table is selected.
                SelectedTableDisplay = _selectedTableDisplay;
            }
        }
    }

    private TableConfiguration SelectedTable
    {
        get => _selectedTable;
        set
        {
            _selectedTable = value;
            if (EngineData != null)
            {
                FieldLookups = GetFieldsWithLookups();
                ScannerFields = GetScannerFields();
            }
            // InvokeAsync hands the re-render to the component's dispatcher, which this setter
            // needs because it can run from the background load started by StationData.
            InvokeAsync(StateHasChanged);
        }
    }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Parameter]
    public string SelectedTableDisplay
    {
        get => _selectedTableDisplay;
        set
        {
            var decode = HttpUtility.UrlDecode(value);
            _selectedTableDisplay = decode;
            // Engine data that is already loaded can arrive before this parameter, so the table is
            // selected here too.
            if (OutputTables != null)
                SelectedTable = OutputTables.FirstOrDefault(table => table.Display == SelectedTableDisplay);
            if (OutputTables != null && SelectedTableDisplay == null)
            {
                var first = OutputTables.FirstOrDefault();
                if (first != null)
                    // Only fire if we didn't click off the page...
                    if (!NavigationManager.Uri.Contains("/Table/"))
                        try
                        {
                            // The name is encoded so it fits in the route segment, and this setter
                            // decodes it on the way back in. Replace is true, so the table-less
                            // URL is swapped out of browser history rather than left behind.
                            NavigationManager.NavigateTo($"/History/{Id}/Table/{HttpUtility.UrlEncode(first.Display)}", false, true);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
            }
        }
    }

    [Parameter]
    public string Id
    {
        get => _id;
        set
        {
            _id = value;
            // Ids are compared as strings. An unknown Id sets StationData to null, and that null
            // is still handed to EngineDataService.Get.
            StationData = StationsService.Stations.FirstOrDefault(station => station.Id.ToString() == Id);
        }
    }

    private string[] GetScannerFields()
    {
        // Only the first output mapping is searched. A null anywhere in the chain makes the method
        // return null rather than an empty array.
        var mapping = EngineData?.OutputMappings?.Mappings.FirstOrDefault();
        var fields = mapping?.FieldMaps.Where(field => Regex.IsMatch(field.Source, ScanItemRegex));
        return fields?.Select(field => Regex.Match(field.Source, ScanItemRegex)
                                            .Groups[4].Value)
                     .ToArray();
    }

    public Dictionary<string, LookupList> GetFieldsWithLookups()
    {
        if (SelectedTable == null) return null;

        // A field qualifies when its source path starts with "Table::{Name}::Field::" for the
        // selected table, compared case-insensitively, so "table::samples::field::Status" counts
        // for a table named Samples.
        var allLookups = EngineData?.IdLookups;
        if (allLookups == null) return null;

        // Keys are the text after the last "::", so "Table::Samples::Field::Status" maps to
        // "Status". A field listed by two lookup lists takes the first of them.
        var map = allLookups.LookupLists.SelectMany(list => list.SourceList.Where(source =>
                                                                                      source.Path.StartsWith($"Table::{SelectedTable.Name}::Field::",
                                                                                                             StringComparison.CurrentCultureIgnoreCase))
                                                            .Select(source => new
                                                                {
                                                                    source.Path,
                                                                    List = list
                                                                }))
                                                            .DistinctBy(element => element.Path)
                            .ToDictionary(val => val.Path.Substring(val.Path.LastIndexOf("::", StringComparison.Ordinal) + 2,
                                                                    val.Path.Length -
                                                                    (val.Path.LastIndexOf("::", StringComparison.Ordinal) + 2)),
                                          val => val.List);

        // Null means there is no selected table or no lookups. An empty dictionary means none of
        // the table's fields has a lookup.
        return map;
    }
}
