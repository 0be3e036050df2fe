/*
 * Reads, writes, deletes and clears cookies by calling global JavaScript functions by name, with
 * arguments serialized to JSON.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Services
{
    public class CookieStorageAccessor(IJSRuntime jsRuntime)
    {
        private readonly IJSRuntime _jsRuntime = jsRuntime;

        /// <summary>
        /// The JavaScript result is deserialized into T.
        /// </summary>
        public async Task<T> GetValueAsync<T>(string key) => await _jsRuntime.InvokeAsync<T>("ReadCookie", key);

        /// <summary>
        /// When no expiry is given, 30 days is passed to the script.
        /// </summary>
        public async Task SetValueAsync<T>(string key, T value, int daysExpiration = 30) => await _jsRuntime.InvokeVoidAsync("WriteCookie", key, value, daysExpiration);

        public async Task DeleteAsync(string key) => await _jsRuntime.InvokeVoidAsync("DeleteCookie", key);

        public async Task ClearAllAsync() => await _jsRuntime.InvokeVoidAsync("ClearCookie");
    }
}
