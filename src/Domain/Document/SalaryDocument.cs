namespace Norsaro.EmployeeDossier.Domain.Document;

/// <summary>
/// One payroll document of the employee, such as the salary specification of a period or the
/// annual statement (period 0).
/// </summary>
public class SalaryDocument
{
    public string? Id { get; set; }
    public int Year { get; set; }
    public int Period { get; set; }
    public int Seqnum { get; set; }
    public string? CategoryNs { get; set; }
    public string? CategoryType { get; set; }
    public string? FileName { get; set; }
    public DateTime PublicationDate { get; set; }

    /// <summary>
    /// Namespace and type together, e.g. "rpd/s-109".
    /// </summary>
    public string Category => $"{CategoryNs}/{CategoryType}";
}
