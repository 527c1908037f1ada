/*
 * Gives services a RefreshRequested event that they raise after changing their data.
 */
namespace DataDash.IO.Services;

public abstract class RefreshServiceBase
{
    public event Action? RefreshRequested;

    public virtual void RequestRefresh()
    {
        RefreshRequested?.Invoke();
    }
}
