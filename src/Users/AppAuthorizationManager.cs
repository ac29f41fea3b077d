/*
 * Exposes static operations on app authorizations (create, delete and several lookups) that each
 * forward their arguments unchanged to AppAuthorizationCommand. No input is checked here, no state
 * is kept, and no call order is required, so every result comes straight from the command layer.
 */
using System.Collections.Immutable;
using TorroZo.Common.Users;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public class AppAuthorizationManager
{
	public static ValueTask<AppAuthorization?> CreateAsync(AppAuthorization authorization)
		=> AppAuthorizationCommand.CreateAsync(authorization);

	public static ValueTask<bool> DeleteAsync(AppAuthorization authorization)
		=> AppAuthorizationCommand.DeleteAsync(authorization);

	/// <summary>
	/// A null status or type and a default scopes array are passed through as given, so how absent
	/// filters narrow the match is decided by AppAuthorizationCommand.FindAsync.
	/// </summary>
	public static IAsyncEnumerable<AppAuthorization> FindAsync(string subject, long appClientId,
		string status = null, string type = null, ImmutableArray<string> scopes = default)
		=> AppAuthorizationCommand.FindAsync(subject, appClientId, status, type, scopes);

	public static IAsyncEnumerable<AppAuthorization> FindByApplicationIdAsync(long appClientId)
		=> AppAuthorizationCommand.FindByApplicationIdAsync(appClientId);

	public static ValueTask<AppAuthorization?> FindByIdAsync(long authorizationId)
		=> AppAuthorizationCommand.FindByIdAsync(authorizationId);

	public static IAsyncEnumerable<AppAuthorization> FindBySubjectAsync(string subject)
		=> AppAuthorizationCommand.FindBySubjectAsync(subject);
}
