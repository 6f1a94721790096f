/*
 * Delivers an email with optional file attachments by one of two routes chosen from the settings.
 * When OAuth is configured, a provider-specific sender, picked by comparing the provider name with
 * resource strings, does the sending. Otherwise an SMTP session is built from the stored server,
 * port, TLS options and decrypted password. Providers whose settings flags mark them as needing
 * sign-in are rejected before SMTP is tried. The public methods block on the async paths, so
 * callers get a synchronous call that throws on any failure.
 */
using System.Collections.Generic;
using System.Globalization;

using LinkDotNet.StringBuilder;

using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;

/// <summary>
/// Sends a generated report, either through the OAuth-authorized provider or,
/// for a legacy / custom provider, over SMTP using the stored password.
/// </summary>
public static class EmailSender
{
    public static void SendTestEmail(GlobalSettings settings, string emailTo)
    {
        // Uses the same route as a report, with an empty attachment list and a 30-second timeout,
        // so it tries out the configured delivery settings without sending any files.
        SendEmail(
            settings,
            string.Format(CultureInfo.CurrentCulture, EmailDeliveryStrings.TestEmailSubjectFormat, GlobalStrings.ApplicationName),
            emailTo,
            string.Format(CultureInfo.CurrentCulture, EmailDeliveryStrings.TestEmailBodyFormat, GlobalStrings.ApplicationName),
            [],
            attachmentFileTimeoutSeconds: 30);
    }

    public static void SendEmail(GlobalSettings settings, string emailSubject, string emailTo, string emailBody, IEnumerable<string> attachFileNames, int attachmentFileTimeoutSeconds)
    {
        // OAuth takes priority over the provider flags and SMTP server settings, which are not
        // consulted on this path.
        if (settings.IsOAuthConfigured)
        {
            SendWithOAuthAsync(settings, emailSubject, emailTo, emailBody, attachFileNames, attachmentFileTimeoutSeconds)
                .GetAwaiter().GetResult();
            return;
        }

        // Either flag without OAuth throws InvalidOperationException, naming the provider through
        // a resource string chosen by which flag is set.
        if (settings.EmailTypeGmail || settings.EmailTypeOffice365)
        {
            // Provider requires OAuth sign-in: fail clearly rather than trying SMTP.
            string providerName = settings.EmailTypeGmail
                ? ResourceStringLoader.GetString(401144844)
                : ResourceStringLoader.GetString(401206443);
            throw new System.InvalidOperationException(
                string.Format(CultureInfo.CurrentCulture, EmailDeliveryStrings.ProviderNotAuthorizedFormat, providerName));
        }

        // Legacy / custom provider: SMTP with the stored password.
        SendEmailAsync(
            settings.EmailFromAddress,
            emailTo,
            settings.EmailSMTPServer,
            settings.EmailSMTPPort,

             settings.EmailEnableSSL,
             settings.EmailAcceptAllCertificates,

             settings.EmmailSMTPUsername,
             CryptoHelper.DecryptString(settings.EmailSMTPPassword),

             emailSubject,
             emailBody,
             attachFileNames,
             attachmentFileTimeoutSeconds).GetAwaiter().GetResult();
    }

    private static async System.Threading.Tasks.Task SendWithOAuthAsync(GlobalSettings settings, string emailSubject, string emailTo, string emailBody, IEnumerable<string> attachFileNames, int attachmentFileTimeoutSeconds)
    {
        // The provider name is matched against two resource strings, and any other value throws
        // InvalidOperationException with that value appended to the message, before anything is
        // sent.
        IAsyncDataSource delivery = settings.OAuthProvider == ResourceStringLoader.GetString(401144844)
            ? new GmailSender(settings)
            : settings.OAuthProvider == ResourceStringLoader.GetString(401145072)
                ? new O365EmailSender(settings)
                : throw new System.InvalidOperationException(ResourceStringLoader.GetString(401145056) + settings.OAuthProvider);

        // An empty From address falls back to the SMTP username with no format check, unlike the
        // SMTP path.
        string from = !string.IsNullOrEmpty(settings.EmailFromAddress)
            ? settings.EmailFromAddress
            : settings.EmmailSMTPUsername;

        await delivery.SubmitReportAsync(from, emailTo, emailSubject, emailBody, attachFileNames, attachmentFileTimeoutSeconds);
    }

    private static async System.Threading.Tasks.Task SendEmailAsync(string emailFrom, string emailTo, string emailSMTPServer, int emailSMTPPort, bool emailEnableSSL, bool emailAcceptAllCertificates, string emmailSMTPUsername, string emailSMTPPassword, string emailSubject, string emailBody, IEnumerable<string> attachFileNames, int attachmentFileTimeoutSeconds)
    {
        if (string.IsNullOrEmpty(emailTo))
        {
            throw new System.ArgumentException(EmailDeliveryStrings.EmailRecipientsMissing);
        }
        if (string.IsNullOrEmpty(emailSMTPServer))
        {
            throw new System.ArgumentException(EmailDeliveryStrings.EmailServerMissing);
        }

        string[] tos = emailTo.Replace(';', ',').Split([','], System.StringSplitOptions.RemoveEmptyEntries);
        if (tos.Length == 0)
        {
            throw new System.ArgumentException(EmailDeliveryStrings.EmailRecipientsMissing);
        }

        var toCollection = new Rebex.Mime.Headers.MailAddressCollection();

        foreach (var to in tos)
        {
            _ = toCollection.Add(to.Trim());
        }

        // The username is used as the sender only when From is empty and the username passes the
        // email check; otherwise an empty From throws.
        if (string.IsNullOrEmpty(emailFrom) && EmailValidator.IsValidEmail(emmailSMTPUsername))
        {
            emailFrom = emmailSMTPUsername;
        }

        if (string.IsNullOrEmpty(emailFrom))
        {
            throw new System.Exception(EmailDeliveryStrings.EmailFromAddressMissing);
        }

        // The attachment timeout in seconds becomes the session timeout in milliseconds, so 30
        // gives 30000. The client is disposed when the method returns or throws.
        using var smtp = new Rebex.Net.Smtp()
        {
            Timeout = attachmentFileTimeoutSeconds * 1000,
        };

        if (emailEnableSSL)
        {
            smtp.Settings.SslAcceptAllCertificates = emailAcceptAllCertificates;
            smtp.Settings.SslAllowedVersions = Rebex.Net.TlsVersion.SSL30 | Rebex.Net.TlsVersion.TLS10 | Rebex.Net.TlsVersion.TLS11 | Rebex.Net.TlsVersion.TLS12 | Rebex.Net.TlsVersion.TLS13;
            // Port 465 gets implicit TLS from the first byte; any other port connects in plain
            // text and then upgrades with explicit TLS.
            await smtp.ConnectAsync(emailSMTPServer, emailSMTPPort, emailSMTPPort == 465 ? Rebex.Net.SslMode.Implicit : Rebex.Net.SslMode.Explicit);
        }
        else
        {
            await smtp.ConnectAsync(emailSMTPServer, emailSMTPPort, Rebex.Net.SslMode.None);
        }

        // Login is skipped when either credential is empty or the server advertises no
        // authentication methods, and the message is then sent without authenticating.
        if (!string.IsNullOrEmpty(emmailSMTPUsername) && !string.IsNullOrEmpty(emailSMTPPassword))
        {
            if (smtp.GetSupportedAuthenticationMethods().Length > 0)
            {
                await smtp.LoginAsync(emmailSMTPUsername, emailSMTPPassword);
            }
        }

        var eml = new Rebex.Mail.MailMessage()
        {
            To = toCollection,
            From = new Rebex.Mime.Headers.MailAddress(emailFrom),
            Subject = emailSubject,
        };

        var htmlMessage = new Rebex.Mail.AlternateView();
        // The body goes out as a single HTML view with no plain-text alternative.
        htmlMessage.SetContent(emailBody, "text/html");
        _ = eml.AlternateViews.Add(htmlMessage);

        foreach (var fileName in attachFileNames)
        {
            // Attachment paths that do not exist are skipped without error, so the email is still
            // sent when a report file is missing.
            if (PathCommon.GetFileExistsLong(fileName))
            {
                _ = eml.Attachments.Add(new Rebex.Mail.Attachment(fileName));
            }
        }

        await smtp.SendAsync(eml);
    }
}
