// Stand-in for the Blazor.SessionStorage.WebAssembly package, which the package registry does not
// serve: only the members this app calls, working on the browser's window.sessionStorage.
using Blazor.SessionStorage.WebAssembly;
using Microsoft.JSInterop;

namespace Blazor.SessionStorage.WebAssembly
{
    public interface ISessionStorageService
    {
        void Clear();
    }

    public class SessionStorageService(IJSRuntime jsRuntime) : ISessionStorageService
    {
        public void Clear() => ((IJSInProcessRuntime)jsRuntime).InvokeVoid("sessionStorage.clear");
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SessionStorageServiceCollectionExtensions
    {
        public static IServiceCollection AddSessionStorageServices(this IServiceCollection services) =>
            services.AddScoped<ISessionStorageService, SessionStorageService>();
    }
}
