using Norsaro.EmployeeDossier.Domain.Document;

namespace Norsaro.EmployeeDossier.Application.Abstraction;

public interface IDocumentService
{
    Task<List<SalaryDocument>?> GetDocuments(string? accessToken);

    /// <summary>
    /// The document's PDF.
    /// </summary>
    Task<byte[]?> GetDocumentContent(string? accessToken, string categoryNs, string categoryType, string id);

    /// <summary>
    /// A zip of all documents of the year.
    /// </summary>
    Task<byte[]?> DownloadDocuments(string? accessToken, string year);
}
