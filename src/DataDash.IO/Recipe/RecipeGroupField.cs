/*
 * One field: its name, type and display label; Default has all three empty.
 */
namespace DataDash.IO.Recipe;

public record RecipeGroupField(string Name, string Type, string Display)
{
    public static readonly RecipeGroupField Default = new(string.Empty, string.Empty, string.Empty);
}
