/*
 * Bundles a status code, a compression flag, an object class name and a data string into one
 * immutable value.
 */
namespace DataDash.IO.Model.Engine.Data
{
    /// <summary>
    /// As a positional record, two instances are equal when all four values match.
    /// </summary>
    public record StationEngineResponse(int Status, bool Compressed, string ObjectClass, string Data);
}
