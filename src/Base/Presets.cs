namespace OeCore.Presets;

public static class LogEventIds
{
    public static class General
    {
        public const int BusinessLogicCustomErrorId = 1100;
        public const string BusinessLogicCustomErrorName = "BUSINESS_LOGIC_CUSTOM_ERROR";
    }
}

/// <summary>
/// Names of the preset records that the managers seed. There is one language of presets, so the
/// name is returned as it is for every account.
/// </summary>
public static class OePresetDataTranslator
{
    public static Task<string> TranslateAsync(string presetName, long accountId) => Task.FromResult(presetName);
}
