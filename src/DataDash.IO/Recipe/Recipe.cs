/*
 * Immutable recipe description: table, identity field, visibility and revision flags, plus tab and
 * group layout.
 */
using System.Collections.Immutable;
namespace DataDash.IO.Recipe;

public record Recipe(
    string Name,
    string Display,
    string TableName,
    bool IsVisible,
    bool IsRevisionsEnabled,
    string IdentityField,
    ImmutableList<RecipeFieldTab> Tabs,
    ImmutableList<RecipeFieldGroup> Groups);
