// Stand-in for the Blazor.Bootstrap package's service registration: the stand-in PdfViewer needs no
// services, so there is nothing to add.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorBootstrapServiceCollectionExtensions
{
    public static IServiceCollection AddBlazorBootstrap(this IServiceCollection services) => services;
}
