/*
 * Holds just the group and tab layout lists, without Recipe's table metadata.
 */
using System.Collections.Immutable;
namespace DataDash.IO.Recipe;

public record RecipeDesign(ImmutableList<RecipeFieldGroup> Groups, ImmutableList<RecipeFieldTab> Tabs);
