/*
 * Passes system setting reads and updates to SystemSettingCommand only when a setting name is
 * present; otherwise it returns an already completed task holding null.
 */
using TorroZo.Common.Systems;
using TorroZo.Data.Systems;

namespace TorroZo.Core.Settings;

public class SystemSettingManager
{
	public static Task<SystemSetting> GetSettingAsync(string settingName)
	{
		if (settingName.IsNotNullOrEmpty())
		{
			return SystemSettingCommand.GetSettingAsync(settingName);
		}
		return Task.FromResult((SystemSetting)null);
	}

	public static Task<SystemSetting> UpdateSettingAsync(SystemSetting setting, bool populateIfNotExist = false)
	{
		if (setting.Name.IsNotNullOrEmpty())
		{
			// populateIfNotExist is passed through unchanged to SystemSettingCommand.
			return SystemSettingCommand.UpdateSettingAsync(setting, populateIfNotExist);
		}

		return Task.FromResult((SystemSetting)null);
	}
}
