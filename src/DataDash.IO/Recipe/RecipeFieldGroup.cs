/*
 * A display-labelled list of fields; Empty is one shared blank instance with no fields.
 */
using System.Collections.Immutable;
namespace DataDash.IO.Recipe;

public record RecipeFieldGroup(string Display, ImmutableList<RecipeGroupField> Fields)
{

    public static readonly RecipeFieldGroup Empty = new(string.Empty, ImmutableList<RecipeGroupField>.Empty);
}
