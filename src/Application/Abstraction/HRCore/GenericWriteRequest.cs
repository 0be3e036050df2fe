/*
 * Reply to a queued write: its id for later state reads, and its status text.
 */
namespace Norsaro.EmployeeDossier.Application.Abstraction.HRCore;

public class GenericWriteRequest
{
    public string? RequestId { get; set; }
    public GenericWriteStatus? Status { get; set; }
}

public class GenericWriteStatus
{
    public string Status { get; set; } = string.Empty;
}
