/*
 * Wraps HttpClient for the Infrastructure services. Each public helper sends one request through
 * SendWithTokenAsync, which adds the bearer token when one is given. The body is read as JSON or
 * bytes only on a success status; any other status gives null or default, so callers must treat
 * null as failure.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace Norsaro.EmployeeDossier.Infrastructure;

/// <summary>
/// Calls to the backend with the caller's access token as bearer token. A response that is not a
/// success, such as 401 or 404, gives null.
/// </summary>
internal static class BackendHttpClientExtensions
{
    public static async Task<T?> GetJsonAsync<T>(this HttpClient httpClient, string uri, string? accessToken)
    {
        using var response = await httpClient.SendWithTokenAsync(HttpMethod.Get, uri, accessToken);
        return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<T>() : default;
    }

    public static async Task<byte[]?> GetBytesAsync(this HttpClient httpClient, string uri, string? accessToken)
    {
        using var response = await httpClient.SendWithTokenAsync(HttpMethod.Get, uri, accessToken);
        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
    }

    public static async Task<T?> PostJsonAsync<T>(this HttpClient httpClient, string uri, string? accessToken, object? body)
    {
        using var response = await httpClient.SendWithTokenAsync(HttpMethod.Post, uri, accessToken, JsonContent.Create(body));
        return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<T>() : default;
    }

    private static async Task<HttpResponseMessage> SendWithTokenAsync(this HttpClient httpClient, HttpMethod method, string uri, string? accessToken, HttpContent? content = null)
    {
        using var request = new HttpRequestMessage(method, uri) { Content = content };
        // A null or empty token sends no Authorization header at all; LocalizationsService relies
        // on this by passing null.
        if (!string.IsNullOrEmpty(accessToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }
        // Transport failures are not caught here, so they reach the caller as exceptions instead
        // of null. The request, and with it any JSON content, is disposed after SendAsync returns;
        // each caller disposes the response after reading its body.
        return await httpClient.SendAsync(request);
    }
}
