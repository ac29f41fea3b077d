using TorroZo.Common.Systems;

namespace TorroZo.Data.Systems;

public static class SystemSettingCommand
{
    public static async Task<SystemSetting> GetSettingAsync(string name) =>
        (await EntityStore.ListAsync<SystemSetting>(s => s.Name == name)).FirstOrDefault();

    /// <summary>Updates the setting of that name; a missing one is inserted only when asked to.</summary>
    public static async Task<SystemSetting> UpdateSettingAsync(SystemSetting setting, bool populateIfNotExist)
    {
        var existing = await GetSettingAsync(setting.Name);
        if (existing == null)
            return populateIfNotExist ? await EntityStore.InsertAsync(setting) : null;
        setting.Id = existing.Id;
        return await EntityStore.UpdateAsync(setting);
    }
}
