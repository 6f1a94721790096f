/*
 * Handles Gmail delivery over OAuth 2.0. ValidateAsync runs the browser consent flow, stores the
 * encrypted tokens in GlobalSettings and records the account's address and provider name. After
 * that, GetStatusAsync, SubmitReportAsync and GetSummaryAsync each rebuild a credential from the
 * stored refresh token through EnsureValidTokenAsync, so they need a prior ValidateAsync.
 * SubmitReportAsync turns its inputs into a MIME message, encodes it as base64url and sends it
 * through the Gmail API. Close wipes every OAuth setting this class writes.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Http;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;
using Rebex.Mime;
using Rebex.Mime.Headers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Provides methods for OAuth 2.0 authentication and Gmail API interactions.
/// </summary>
/// <param name="settings">Global settings instance.</param>
public sealed class GmailSender(GlobalSettings settings) : IAsyncDataSource
{
    /// <summary>The value stored in GlobalSettings.OAuthProvider for this provider.</summary>
    public static readonly string ProviderName = ResourceStringLoader.GetString(401144844);

    private readonly GlobalSettings _settings = settings;
    /// <summary>
    /// The send scope lets SubmitReportAsync send mail, and the "email" scope lets the userinfo
    /// call in GetSummaryAsync return the account's address.
    /// </summary>
    private static readonly string[] sGmailScopes = [GmailService.Scope.GmailSend, "email"];
    /// <summary>
    /// Details of the embedded Google API service OAuth2 client.
    /// </summary>
    private static string GetEmbeddedClientId() => "<client-id>";
    private static string GetEmbeddedClientSecret() => "<client-secret>";

    /// <summary>
    /// Initiates the OAuth2 authorization flow using the system browser.
    /// </summary>
    /// <param name="ct">Optional CancellationToken.</param>
    /// <returns>True if authorization succeeded.</returns>
    public async Task<bool> ValidateAsync(CancellationToken ct = default)
    {
        var clientSecrets = new ClientSecrets
        {
            ClientId = GetEmbeddedClientId(),
            ClientSecret = GetEmbeddedClientSecret()
        };
        // The receiver listens on the local machine for the browser redirect and shows this HTML
        // page once the code arrives.
        var codeReceiver = new Google.Apis.Auth.OAuth2.LocalServerCodeReceiver(
            $"<html><body><h1>{EmailDeliveryStrings.GmailAuthSuccessHeading}</h1><p>{EmailDeliveryStrings.GmailAuthSuccessBody}</p></body></html>"
        );
        // No data store is passed and the one the flow uses is cleared just below, so tokens are
        // kept only through PersistCredential in the settings.
        var cred = await GoogleWebAuthorizationBroker.AuthorizeAsync(
            clientSecrets,
            sGmailScopes,
            "user",
            ct,
            null as IDataStore,
            codeReceiver);

        // Remove any vestigial user-scoped secrets from the local datastore
        await LanguageUtils.IgnoreErrorsAsync(() => cred.Flow.DataStore.ClearAsync());

        // Must come before GetSummaryAsync, which reads the encrypted refresh token from settings
        // through EnsureValidTokenAsync and would throw UnauthorizedAccessException without it. If
        // the profile lookup fails, the tokens stay stored but OAuthProvider is not set.
        PersistCredential(cred);
        _settings.OAuthProfileName = await GetSummaryAsync(ct);
        _settings.OAuthProvider = ProviderName;
        return true;
    }

    /// <summary>
    /// Returns the OAuth2 access token after refreshing it.
    /// </summary>
    /// <param name="ct">Optional CancellationToken.</param>
    /// <returns>The valid access token.</returns>
    public async Task<string> GetStatusAsync(CancellationToken ct = default)
    {
        // Each call refreshes the token, and persisting afterwards stores the new access token and
        // expiry.
        var cred = await EnsureValidTokenAsync();
        PersistCredential(cred);
        return cred.Token.AccessToken;
    }

    /// <summary>
    /// Creates and sends an email message using the Gmail API.
    /// </summary>
    /// <param name="from">Sender address (not used).</param>
    /// <param name="to">Recipient addresses.</param>
    /// <param name="subject">Email subject.</param>
    /// <param name="bodyHtml">Email body in HTML format.</param>
    /// <param name="attachments">Paths of files to attach.</param>
    /// <param name="defaultTimeout">Timeout in seconds (not used).</param>
    public async Task SubmitReportAsync(string from, string to, string subject, string bodyHtml, IEnumerable<string> attachments, int defaultTimeout = 90)
    {
        // No From header is set on the message. The send request targets "me", the account that
        // owns the token, so from and defaultTimeout play no part.
        var cred = await EnsureValidTokenAsync();
        var gmailService = new GmailService(new BaseClientService.Initializer
        {
            HttpClientInitializer = cred,
            HttpClientFactory = new ProxyHttpClientFactory(this._settings),
            ApplicationName = GlobalStrings.ApplicationName
        });

        var message = CreateGmailMessage(to, subject, bodyHtml, attachments);
        await gmailService.Users.Messages.Send(message, @"me").ExecuteAsync();
    }

    /// <summary>
    /// Retrieves user information from
    /// Google's OAuth2 API.
    /// </summary>
    /// <param name="ct">Optional CancellationToken.</param>
    /// <returns>User's email address.</returns>
    public async Task<string> GetSummaryAsync(CancellationToken ct = default)
    {
        var cred = await EnsureValidTokenAsync();
        var oauthService = new Oauth2Service(new BaseClientService.Initializer
        {
            HttpClientInitializer = cred,
            HttpClientFactory = new ProxyHttpClientFactory(this._settings),
            ApplicationName = GlobalStrings.ApplicationName
        });
        var userInfo = await oauthService.Userinfo.Get().ExecuteAsync(ct);
        // ValidateAsync stores this address as OAuthProfileName.
        return userInfo.Email;
    }

    /// <summary>
    /// Clears the plain and encrypted tokens, the expiry, the profile name and the provider,
    /// undoing what ValidateAsync and PersistCredential wrote.
    /// </summary>
    public void Close()
    {
        _settings.OAuthAccessToken = string.Empty;
        _settings.OAuthAccessTokenEncrypted = string.Empty;
        _settings.OAuthRefreshToken = string.Empty;
        _settings.OAuthRefreshTokenEncrypted = string.Empty;
        _settings.OAuthTokenExpiry = DateTime.MinValue;
        _settings.OAuthProfileName = string.Empty;
        _settings.OAuthProvider = String.Empty;
    }

    /// <summary>
    /// Builds a credential from the stored refresh token alone and always refreshes it. The stored
    /// access token and expiry are never consulted here.
    /// </summary>
    private async Task<UserCredential> EnsureValidTokenAsync()
    {
        var refreshToken = CryptoHelper.DecryptString(_settings.OAuthRefreshTokenEncrypted);
        if (string.IsNullOrEmpty(refreshToken))
            throw new System.UnauthorizedAccessException(EmailDeliveryStrings.GmailAuthRequired);

        var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
        {
            ClientSecrets = new ClientSecrets { ClientId = GetEmbeddedClientId(), ClientSecret = GetEmbeddedClientSecret() },
            Scopes = sGmailScopes
        });
        // With only a refresh token present, RefreshTokenAsync below must fetch a new access token
        // from the token endpoint.
        var tokenResponse = new TokenResponse { RefreshToken = refreshToken };
        var cred = new UserCredential(flow, "user", tokenResponse);
        try
        {
            await cred.RefreshTokenAsync(CancellationToken.None);
            // This persists only when the server issued a different refresh token. Otherwise the
            // caller decides whether to persist, as GetStatusAsync and ValidateAsync do.
            if (cred.Token.RefreshToken != refreshToken)
                PersistCredential(cred);
        }
        catch (TokenResponseException ex)
        {
            // In OAuth 2.0, "invalid_grant" means the refresh token is no longer accepted, so the
            // user gets the revoked message with the server's description, or the exception
            // message if there is none. Any other token error keeps the original exception as the
            // inner exception.
            if (ex.Error?.Error == "invalid_grant")
                throw new System.UnauthorizedAccessException(string.Format(CultureInfo.CurrentCulture, EmailDeliveryStrings.GmailAuthRevokedFormat, ex.Error.ErrorDescription ?? ex.Message));
            else
                throw new System.UnauthorizedAccessException(EmailDeliveryStrings.GmailAuthRequired, ex);
        }
        return cred;
    }

    private void PersistCredential(UserCredential cred)
    {
        // Only the encrypted copies are kept, and the plain fields are emptied each time.
        _settings.OAuthAccessTokenEncrypted = CryptoHelper.EncryptString(cred.Token.AccessToken);
        _settings.OAuthAccessToken = string.Empty;
        _settings.OAuthRefreshTokenEncrypted = CryptoHelper.EncryptString(cred.Token.RefreshToken);
        _settings.OAuthRefreshToken = string.Empty;
        // Expiry is stored in UTC. For example, ExpiresInSeconds of 3599 gives about an hour from
        // now, and a null value gives the current time.
        _settings.OAuthTokenExpiry = DateTime.UtcNow.AddSeconds(cred.Token.ExpiresInSeconds ?? 0);
    }

    private static Message CreateGmailMessage(string to, string subject, string bodyHtml, IEnumerable<string> attachments)
    {
        var message = new MimeMessage();
        foreach (var addr in to.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries))
            message.To.Add(addr.Trim());
        message.Subject = subject;
        // Paths that do not exist are dropped without error. If none remain, the message is sent
        // as a single-part HTML message.
        var files = attachments.Where(PathCommon.GetFileExistsLong).ToList();
        if (files.Count > 0)
        {
            // The HTML body goes in as the first part, followed by one part per attachment.
            message.ContentType = new ContentType("multipart/mixed");

            var htmlPart = new MimeEntity();
            htmlPart.SetContent(bodyHtml, "text/html");
            message.Parts.Add(htmlPart);

            foreach (var file in files)
            {
               var attachmentPart = new MimeEntity
               {
                  ContentDisposition = new ContentDisposition("attachment")
               };
               var fileName = Path.GetFileName(file);
               // Each file is attached as generic binary under its bare file name, with no
               // directory.
               attachmentPart.SetContentFromFile(file, fileName, "application/octet-stream");
               message.Parts.Add(attachmentPart);
            }
        }
      else
        {
            var htmlPart = new MimeEntity();
            htmlPart.SetContent(bodyHtml, "text/html");
            // With no attachments, the body is set directly on the message as text/html.
            message.ContentType = new ContentType("text/html");
            message.SetContent(bodyHtml, "text/html");
        }

        using var ms = new MemoryStream();
        message.Save(ms);
        // The Gmail API's Raw field takes URL-safe base64, so '+' and '/' are swapped for '-' and
        // '_' and the '=' padding is removed. For example, a 5-byte message encodes to 8
        // characters ending in one '=', which leaves 7.
        string raw = Convert.ToBase64String(ms.ToArray())
#pragma warning disable CA1310 // Specify StringComparison for correctness
            .Replace('+', '-')
            .Replace('/', '_')
           .Replace("=", string.Empty);
#pragma warning restore CA1310

        var gmailMessage = new Message { Raw = raw };
        return gmailMessage;
    }

    /// <summary>
    /// Gives both Google services HTTP handlers that follow the proxy settings.
    /// </summary>
    private sealed class ProxyHttpClientFactory(GlobalSettings settings) : HttpClientFactory
    {
        private readonly GlobalSettings _settings = settings;

        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args)
        {
            // When the web proxy is enabled, the handler uses the proxy that
            // HttpClientFactory2.CreateProxy builds from the settings. Otherwise the library's
            // default handler is used.
            if (_settings.EnableWebProxy)
            {
               return new HttpClientHandler {UseProxy = true, Proxy = HttpClientFactory2.CreateProxy(_settings)};
            }
            else
            {
               return base.CreateHandler(args);
            }
        }
    }
}
