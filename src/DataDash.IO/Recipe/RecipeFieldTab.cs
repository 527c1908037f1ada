/*
 * A display-labelled tab holding field groups; Empty is a shared blank instance without groups.
 */
using System.Collections.Immutable;
namespace DataDash.IO.Recipe;

public record RecipeFieldTab(string Display, ImmutableList<RecipeFieldGroup> Groups)
{
    public static readonly RecipeFieldTab Empty = new(string.Empty, ImmutableList<RecipeFieldGroup>.Empty);
}
