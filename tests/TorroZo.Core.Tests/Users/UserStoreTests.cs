/*
 * These tests cover user tokens, app clients, authorizations and app tokens, using the store
 * managers directly. Each test takes fresh ids from TestHost.NewId so its rows don't mix with
 * other runs. Each test writes records and reads them back, checking which lookups still find them
 * after an update, a revocation or a deletion.
 */
using System.Collections.Immutable;
using TorroZo.Common.Users;
using TorroZo.Core.Users;

namespace TorroZo.Core.Tests.UserTests;

public class UserStoreTests
{
    [Fact]
    public async Task UserTokensAreAddedReadAndRemoved()
    {
        var userId = TestHost.NewId();
        // The token is keyed by user id, provider name ("oe") and token name ("refresh"), and the
        // same three parts are needed to read or remove it.
        await UserTokenManager.AddTokenAsync(userId, "oe", "refresh", "v1");
        Assert.Equal("v1", await UserTokenManager.GetTokenAsync(userId, "oe", "refresh"));
        await UserTokenManager.RemoveTokenAsync(userId, "oe", "refresh");
        // After removal the lookup returns null rather than throwing.
        Assert.Null(await UserTokenManager.GetTokenAsync(userId, "oe", "refresh"));
        // an expired expiry is refused, a future one is stored
        Assert.Null(await UserTokenManager.GenerateUserTokenAsync(userId, "oe", "x", DateTime.UtcNow.AddMinutes(-1)));
        // A positive Id shows the generated token was stored.
        Assert.True((await UserTokenManager.GenerateUserTokenAsync(userId, "oe", "x", DateTime.UtcNow.AddDays(1)))?.Id > 0);
    }

    [Fact]
    public async Task AppClientSecretAndConsentAreKept()
    {
        var clientId = "c" + TestHost.NewId();
        var client = await AppClientManager.CreateAsync(new AppClient { ClientId = clientId, ClientSecret = "s1" });
        // Replacing the secret returns true when the client id exists.
        Assert.True(await AppClientManager.SetClientSecretAsync(clientId, "s2"));
        await AppClientManager.SetContentTypeAsync(client.Id, AppClientConsentType.Explicit);
        // The lookup matches on both client id and secret, so the replaced secret "s1" no longer
        // finds the client.
        Assert.Null(await AppClientManager.GetAppClientAsync(clientId, "s1"));
        Assert.Equal(AppClientConsentType.Explicit, (await AppClientManager.GetAppClientAsync(clientId, "s2")).ConsentType);
        await AppClientManager.DeleteAsync(client);
        Assert.Null(await AppClientManager.GetAppClientByIdAsync(client.Id));
    }

    [Fact]
    public async Task AuthorizationsAndTokensAreFoundBySubjectClientAndScopes()
    {
        var appId = TestHost.NewId();
        var subject = "u" + appId;
        var auth = await AppAuthorizationManager.CreateAsync(new AppAuthorization
            { AppClientId = appId, Subject = subject, AuthorizationStatus = "valid", Scopes = ["openid", "email"] });
        // A status of "valid" plus a scope the authorization holds ("email") matches it.
        Assert.Single(await AppAuthorizationManager.FindAsync(subject, appId, "valid", null, ["email"]).ToListAsync());
        // A scope the authorization lacks ("profile") filters it out.
        Assert.Empty(await AppAuthorizationManager.FindAsync(subject, appId, null, null, ["profile"]).ToListAsync());
        // With no status, type or scope filters, subject and app id alone find it.
        Assert.Single(await AppAuthorizationManager.FindAsync(subject, appId).ToListAsync());

        await AppTokenManager.CreateAsync(new AppToken
            { AppClientId = appId, ClientId = "c" + appId, AuthorizationId = auth.Id, Subject = subject, TokenStatus = "valid", TokenType = AppTokenType.AccessToken });
        // Authorizations are searched by numeric app id, but tokens are searched by the string
        // client id ("c" + appId).
        var token = Assert.Single(await AppTokenManager.FindAsync(subject, "c" + appId, "valid", AppTokenType.AccessToken).ToListAsync());
        await AppTokenManager.RevokeAsync(token.Id);
        // Revoking changes the status, so a "valid" filter no longer finds the token.
        Assert.Empty(await AppTokenManager.FindAsync(subject, "c" + appId, "valid").ToListAsync());
        Assert.Equal("revoked", (await AppTokenManager.FindByIdAsync(token.Id)).TokenStatus);
        // The revoked row is still kept and linked to its authorization.
        Assert.Single(await AppTokenManager.FindByAuthorizationIdAsync(auth.Id).ToListAsync());
        // An empty client id matches no token.
        Assert.Empty(await AppTokenManager.FindAsync(subject, "", null).ToListAsync());
    }
}
