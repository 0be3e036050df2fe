/*
 * Lists the signed-in user's documents, fetches one document's PDF and fetches a year's zip. Each
 * is one GET with the access token, and a non-success status gives null.
 */
using Norsaro.EmployeeDossier.Application.Abstraction;
using Norsaro.EmployeeDossier.Domain.Document;

namespace Norsaro.EmployeeDossier.Infrastructure;

public class DocumentService(HttpClient httpClient) : IDocumentService
{
    public Task<List<SalaryDocument>?> GetDocuments(string? accessToken) =>
        httpClient.GetJsonAsync<List<SalaryDocument>>("api/documents", accessToken);

    /// <summary>
    /// Each segment is escaped, so a category type or id that contains '/' or '?' still stays a
    /// single path segment.
    /// </summary>
    public Task<byte[]?> GetDocumentContent(string? accessToken, string categoryNs, string categoryType, string id) =>
        httpClient.GetBytesAsync($"api/documents/{Uri.EscapeDataString(categoryNs)}/{Uri.EscapeDataString(categoryType)}/{Uri.EscapeDataString(id)}", accessToken);

    public Task<byte[]?> DownloadDocuments(string? accessToken, string year) =>
        httpClient.GetBytesAsync($"api/documents/years/{Uri.EscapeDataString(year)}/zip", accessToken);
}
