using DataDash.IO.Model;
using LiteDB;

namespace DataDash.IO.Services;

public class SettingsService : RefreshServiceBase
{
    public SettingsService()
    {
        // Shared connection mode lets each short-lived LiteDatabase open the same file that other
        // instances also open.
        using var engineDbContext = new LiteDatabase("filename=datadash.db;connection=shared");
        var engineDbContextSettings = engineDbContext.GetCollection<Settings>("settings");
        Settings = engineDbContextSettings.FindAll().FirstOrDefault();
        // LiteDB assigns the stored members again after the [BsonCtor] constructor, so the loaded
        // values go through that constructor once more for its minimums to hold.
        if (Settings is { } stored)
        {
            Settings = new Settings(stored.Id, stored.IsDarkMode, stored.Width, stored.Height, stored.ScreenshotQuality, stored.FramesPerSecond, stored.TimeoutSeconds);
        }

        // On first start the settings collection is empty, so defaults are created and persisted
        // once.
        if (Settings is null)
        {
            Settings = new Settings(Guid.Empty, false, 800, 600, 25, 2, 5);
            TryUpsert(Settings);
        }
    }

    /// <summary>
    /// Changes made by assigning this property are not stored; TryUpsert must be called.
    /// </summary>
    public Settings? Settings { get; set; }

    public bool TryUpsert(Settings settings)
    {
        using var engineDbContext = new LiteDatabase("filename=datadash.db;connection=shared");
        var engineDbContextSettings = engineDbContext.GetCollection<Settings>("settings");
        var settingsUpsert = engineDbContextSettings.Upsert(settings);
        return settingsUpsert;
    }
}
