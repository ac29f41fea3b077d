/*
 * Provides static operations on app clients over AppClientCommand, with no shared state. Lookups,
 * counting, creating, deleting, reading the secret and setting the consent type forward directly.
 * Updating and setting a secret first check their input and return a completed null or false
 * without touching the command layer when the check fails.
 */
using TorroZo.Common.Users;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public class AppClientManager
{
	public static ValueTask<AppClient> GetAppClientByIdAsync(long appClientId)
		=> AppClientCommand.GetAppClientAsync(appClientId,false);

	public static ValueTask<AppClient> GetAppClientAsync(string clientId, string? clientSecret = null)
		=> AppClientCommand.GetAppClientAsync(clientId, clientSecret);

	public static ValueTask<long> TotalAppClientsCountAsync() => AppClientCommand.GetTotalAppClientCountAsync();

	public static ValueTask<AppClient?> CreateAsync(AppClient application)
		=> AppClientCommand.CreateAsync(application);

	public static ValueTask<AppClient?> UpdateClientAsync(AppClient application)
	{
		// A null application, or one whose Id is zero or negative (for example Id 0, not yet
		// stored), yields null instead of an update.
		if (application != null && application.Id > 0)
		{
			return AppClientCommand.UpdateClientAsync(application);
		}
		return ValueTask.FromResult<AppClient>(null);
	}
	public static Task SetContentTypeAsync(long applicationId, AppClientConsentType consentType)
		=> AppClientCommand.SetContentTypeAsync(applicationId, consentType);

	public static ValueTask DeleteAsync(AppClient application)
		=> AppClientCommand.DeleteAsync(application);

	public static Task<string> GetClientSecretAsync(long applicationId)
		=> AppClientCommand.GetAppClientSecretAsync(applicationId);

	/// <summary>
	/// This overload identifies the client by its string client id; a null or empty id or secret
	/// returns false with no write.
	/// </summary>
	public static Task<bool> SetClientSecretAsync(string applicationClientId, string secret)
	{
		if (applicationClientId.IsNotNullOrEmpty() && secret.IsNotNullOrEmpty())
		{
			return AppClientCommand.SetClientSecretAsync(applicationClientId, secret);
		}
		return Task.FromResult(false);
	}
	
	/// <summary>
	/// This overload identifies the client by its numeric id, which must be positive; for example
	/// id 0 with any secret returns false.
	/// </summary>
	public static Task<bool> SetClientSecretAsync(long appClientId, string secret)
	{
		if (appClientId > 0 && secret.IsNotNullOrEmpty())
		{
			return AppClientCommand.SetClientSecretAsync(appClientId, secret);
		}
		return Task.FromResult(false);
	}
}
