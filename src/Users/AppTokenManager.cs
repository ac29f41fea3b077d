/*
 * Provides static operations on app tokens over AppTokenCommand, with no shared state. The lookups
 * by subject and client, by application id and by authorization id check their keys first. When a
 * key is missing or not positive they return an empty async sequence instead of querying. Lookup
 * by id, lookup by subject, revoke and create forward directly.
 */
using TorroZo.Common.Users;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public class AppTokenManager
{
	public static ValueTask<AppToken?> FindByIdAsync(long id)
		=> AppTokenCommand.FindByIdAsync(id);
	
	public static Task RevokeAsync(long id)
		=> AppTokenCommand.RevokeAsync(id);

	public static IAsyncEnumerable<AppToken> FindAsync(string subject, string client,
		string tokenStatus = null, AppTokenType? tokenType = null)
	{
		// Both subject and client must be non-empty. A null tokenStatus or tokenType is forwarded
		// as is and does not block the query.
		if (subject.IsNotNullOrEmpty() && client.IsNotNullOrEmpty())
		{
			return AppTokenCommand.FindAsync(subject, client, tokenStatus, tokenType);	
		}
		return AsyncEnumerable.Empty<AppToken>();
	}

	public static IAsyncEnumerable<AppToken> FindByApplicationIdAsync(long appId)
	{
		if (appId > 0)
		{
			return AppTokenCommand.FindByApplicationIdAsync(appId);
		}
		return AsyncEnumerable.Empty<AppToken>();
	}

	public static IAsyncEnumerable<AppToken> FindByAuthorizationIdAsync(long authorizationId)
	{
		if (authorizationId > 0)
		{
			return AppTokenCommand.FindByAuthorizationIdAsync(authorizationId);
		}
		return AsyncEnumerable.Empty<AppToken>();
	}

	public static IAsyncEnumerable<AppToken> FindBySubjectAsync(string subject)
		=> AppTokenCommand.FindBySubjectAsync(subject);

	/// <summary>
	/// Awaiting CreateToken lets callers see when it completes, and any exception it raises
	/// surfaces from this method.
	/// </summary>
	public static async ValueTask CreateAsync(AppToken token)
	{
		await AppTokenCommand.CreateToken(token);
	}
}
