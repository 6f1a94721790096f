/*
 * Creates an HttpClient whose handler goes through a configured web proxy when settings enable
 * one, and defines a repeatable string-tag attribute.
 */
using System.Net;
using System.Net.Http;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
public static class HttpClientFactory2 {
    public static HttpClient CreateHttpClient(GlobalSettings settings) {
        // Passing true makes disposing the client also dispose the handler built here.
        return new HttpClient(CreateHandler(settings), true);
    }
    public static HttpMessageHandler CreateHandler(GlobalSettings settings) {
        // With EnableWebProxy off, a default HttpClientHandler is returned and none of the proxy
        // settings are read.
        if (settings.EnableWebProxy) {
            return new HttpClientHandler {
                UseProxy = true,
                Proxy = CreateProxy(settings)
            };
        }
        return new HttpClientHandler();
    }
    public static WebProxy CreateProxy(GlobalSettings settings) {
        WebProxy proxy = new WebProxy(settings.ProxyAddress, settings.ProxyServerPort);
        string userName = settings.ProxyUsername;
        string password = CryptoHelper.DecryptString(settings.ProxyPasswordEncrypted);
        if (!string.IsNullOrEmpty(userName)) {
            // Credentials are attached only when a user name is present, and the three-argument
            // form is used only if ProxyDomain is non-empty. The password is decrypted either way.
            proxy.Credentials = !string.IsNullOrEmpty(settings.ProxyDomain) ? new NetworkCredential(userName, password, settings.ProxyDomain) : new NetworkCredential(userName, password);
        }
        return proxy;
    }
}
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class ValueTagAttribute: Attribute {
    private readonly string tag;
    /// <summary>
    /// The tag string is kept and returned by Value unchanged. AllowMultiple lets one target carry
    /// several tags.
    /// </summary>
    public ValueTagAttribute([GeneralFlag] string value) {
        tag = value;
    }
    [GeneralFlag]
    public string Value {
        get {
            return tag;
        }
    }
}
