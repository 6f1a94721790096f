// Stand-in for Rebex.Net SMTP (Smtp, SmtpSettings, SslMode, TlsVersion): connects, logs in and sends
// through MailKit's SmtpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;

using MailKit.Security;

using Rebex.Mail;

namespace Rebex.Net;

/// <summary>
/// How TLS is used on the connection.
/// </summary>
public enum SslMode
{
    /// <summary>No TLS at all.</summary>
    None,

    /// <summary>TLS from the first byte (port 465).</summary>
    Implicit,

    /// <summary>Plain connection upgraded with STARTTLS.</summary>
    Explicit,
}

/// <summary>
/// TLS/SSL protocol versions that may be negotiated.
/// </summary>
[Flags]
public enum TlsVersion
{
    None = 0,
    SSL30 = 1,
    TLS10 = 2,
    TLS11 = 4,
    TLS12 = 8,
    TLS13 = 16,
}

/// <summary>
/// Security settings applied when the connection is made.
/// </summary>
public class SmtpSettings
{
    /// <summary>
    /// When true, any server certificate is accepted (self-signed, expired, wrong host name).
    /// </summary>
    public bool SslAcceptAllCertificates { get; set; }

    /// <summary>
    /// Versions that may be negotiated; None leaves the choice to the operating system.
    /// </summary>
    public TlsVersion SslAllowedVersions { get; set; }
}

/// <summary>
/// An SMTP client session. Timeout is in milliseconds; zero or less means no limit.
/// </summary>
public class Smtp : IDisposable
{
    private readonly MailKit.Net.Smtp.SmtpClient _client = new MailKit.Net.Smtp.SmtpClient();

    public int Timeout
    {
        get => _client.Timeout;
        set => _client.Timeout = value > 0 ? value : System.Threading.Timeout.Infinite;
    }

    public SmtpSettings Settings { get; } = new SmtpSettings();

    public async Task ConnectAsync(string serverName, int serverPort, SslMode security)
    {
        ArgumentException.ThrowIfNullOrEmpty(serverName);
        _client.SslProtocols = ToSslProtocols(Settings.SslAllowedVersions);
#pragma warning disable CA5359 // Accepting any certificate is what the user's setting asks for.
        _client.ServerCertificateValidationCallback = Settings.SslAcceptAllCertificates
            ? (sender, certificate, chain, errors) => true
            : null;
#pragma warning restore CA5359

        SecureSocketOptions options = security switch
        {
            SslMode.Implicit => SecureSocketOptions.SslOnConnect,
            SslMode.Explicit => SecureSocketOptions.StartTls,
            _ => SecureSocketOptions.None,
        };
        await _client.ConnectAsync(serverName, serverPort, options).ConfigureAwait(false);
    }

    /// <summary>
    /// The SASL mechanisms the server offered after connecting (empty if it offers no AUTH).
    /// </summary>
    public string[] GetSupportedAuthenticationMethods() => _client.AuthenticationMechanisms.ToArray();

    public async Task LoginAsync(string userName, string password)
    {
        await _client.AuthenticateAsync(userName, password).ConfigureAwait(false);
    }

    public async Task SendAsync(MailMessage mail)
    {
        ArgumentNullException.ThrowIfNull(mail);
        var owned = new List<IDisposable>();
        try
        {
            MimeKit.MimeMessage message = mail.ToMimeKit(owned);
            await _client.SendAsync(message).ConfigureAwait(false);
        }
        finally
        {
            foreach (IDisposable item in owned)
            {
                item.Dispose();
            }
        }
    }

    public void Dispose()
    {
        if (_client.IsConnected)
        {
            try
            {
                _client.Disconnect(true);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is MailKit.ProtocolException || ex is MailKit.CommandException || ex is OperationCanceledException)
            {
                // QUIT is a courtesy; a broken connection is closed by Dispose below.
            }
        }

        _client.Dispose();
        GC.SuppressFinalize(this);
    }

    private static SslProtocols ToSslProtocols(TlsVersion versions)
    {
        // SSL 3.0 cannot be negotiated by .NET at all, so that flag adds nothing.
        SslProtocols result = SslProtocols.None;
#pragma warning disable SYSLIB0039, CA5397 // TLS 1.0/1.1 are obsolete but the setting may still ask for them.
        if (versions.HasFlag(TlsVersion.TLS10))
        {
            result |= SslProtocols.Tls;
        }

        if (versions.HasFlag(TlsVersion.TLS11))
        {
            result |= SslProtocols.Tls11;
        }
#pragma warning restore SYSLIB0039, CA5397
        if (versions.HasFlag(TlsVersion.TLS12))
        {
            result |= SslProtocols.Tls12;
        }

        if (versions.HasFlag(TlsVersion.TLS13))
        {
            result |= SslProtocols.Tls13;
        }

        return result;
    }
}
