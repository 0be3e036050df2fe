/*
 * Wraps browser JavaScript calls: one writes a message to the console, the other calls a global
 * getDimensions function.
 */
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Radzen;
using Norsaro.EmployeeDossier.WebAssembly.Client.Models;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Services
{
    public class CommonJsExecutor(IJSRuntime jSRuntime)
    {
        private readonly IJSRuntime _jsRuntime = jSRuntime;

        public async Task LogAsync(string message)
        {
                await _jsRuntime.InvokeVoidAsync("console.log",message);
        }

        public async Task<BrowserDimension> GetDimensions()
        {
            // The JavaScript return value is deserialized from JSON into BrowserDimension.
            var dimensions = await _jsRuntime.InvokeAsync<BrowserDimension>("getDimensions");
            return dimensions;
        }
    }
}
