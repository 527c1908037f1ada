/*
 * Numbered kinds of station; each name keeps its explicit integer value.
 */
namespace DataDash.IO.Model;

public enum StationKind
{
    KeyComponent = 0,
    LeakTest = 1,
    Charger = 2,
    RunTest = 3,
    PackOut = 4,
    Other = 5
}
