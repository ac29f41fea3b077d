namespace TorroZo.Instance;

/// <summary>The names of the settings that the platform object reads.</summary>
public static class SettingFiles
{
    public const string Default = "settings.json";
}
