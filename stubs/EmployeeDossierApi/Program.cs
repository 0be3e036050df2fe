// Stand-in for the employee dossier backend API, which can't be had here: one endpoint per call
// that the client's Infrastructure services make. The employees, their documents, profiles, value
// lists and the translations come from data.json beside it; the employee is the subject of the
// bearer token. Document PDFs and the year zip are made from the documents' own data, and a
// profile write is applied when its state reaches "Finished".
using System.Buffers.Text;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EmployeeDossierApi;

public static class Program
{
    public static async Task Main(string[] args) => await Build(args).RunAsync();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddCors(options => options.AddDefaultPolicy(policy =>
            policy.WithOrigins(builder.Configuration["AppOrigin"]!).AllowAnyHeader().AllowAnyMethod()));
        var app = builder.Build();
        app.UseCors();

        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var data = JsonSerializer.Deserialize<BackendData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), options)!;
        var writes = new Dictionary<string, GenericWrite>();

        // The employee whose subject the bearer token names; null when there is none.
        Employee? Caller(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            var parts = header.StartsWith("Bearer ") ? header["Bearer ".Length..].Split('.') : [];
            if (parts.Length != 3)
                return null;
            try
            {
                using var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1]));
                return payload.RootElement.TryGetProperty("sub", out var sub) ? data.Employees.GetValueOrDefault(sub.GetString() ?? "") : null;
            }
            catch (FormatException) { return null; }
            catch (JsonException) { return null; }
        }

        IResult ForCaller(HttpRequest request, Func<Employee, IResult> result) =>
            Caller(request) is { } employee ? result(employee) : Results.Unauthorized();

        IResult ForEmployee(HttpRequest request, string clientId, string employeeId, Func<Employee, IResult> result) =>
            ForCaller(request, employee => employee.ClientId == clientId && employee.Id == employeeId ? result(employee) : Results.NotFound());

        app.MapGet("/api/localizations", (string? language) => Results.Ok(data.Translations
            .Where(translations => language is null || translations.Key == language)
            .ToDictionary(translations => translations.Key, translations => translations.Value
                .Select(item => new { item.Key, Translations = new[] { new { item.Value } } }))));

        app.MapGet("/api/session", (HttpRequest request) => ForCaller(request, employee => Results.Ok(new
        {
            Employee = new { employee.ClientId, employee.Id },
            employee.Language,
            employee.PayrollEnabled,
            employee.DossierEnabled
        })));

        app.MapGet("/api/documents", (HttpRequest request) => ForCaller(request, employee => Results.Ok(employee.Documents)));

        app.MapGet("/api/documents/{categoryNs}/{categoryType}/{id}", (HttpRequest request, string categoryNs, string categoryType, string id) =>
            ForCaller(request, employee => employee.Documents.FirstOrDefault(document =>
                    document.CategoryNs == categoryNs && document.CategoryType == categoryType && document.Id == id) is { } document
                ? Results.File(Pdf(document), "application/pdf", document.FileName)
                : Results.NotFound()));

        app.MapGet("/api/documents/years/{year}/zip", (HttpRequest request, int year) => ForCaller(request, employee =>
        {
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
            {
                foreach (var document in employee.Documents.Where(document => document.Year == year))
                {
                    using var entry = archive.CreateEntry(document.FileName).Open();
                    entry.Write(Pdf(document));
                }
            }
            return Results.File(zip.ToArray(), "application/zip", $"{year}.zip");
        }));

        app.MapGet("/api/clients/{clientId}/employees/{employeeId}/profile", (HttpRequest request, string clientId, string employeeId) =>
            ForEmployee(request, clientId, employeeId, employee => Results.Ok(employee.Profile)));

        app.MapGet("/api/clients/{clientId}/valuelists/{name}", (HttpRequest request, string clientId, string name, string language) =>
            ForCaller(request, employee => employee.ClientId == clientId && data.ValueLists.TryGetValue(name, out var lists) && lists.TryGetValue(language, out var items)
                ? Results.Ok(items)
                : Results.NotFound()));

        app.MapPost("/api/clients/{clientId}/employees/{employeeId}/writes", (HttpRequest request, string clientId, string employeeId, Profile profile) =>
            ForEmployee(request, clientId, employeeId, employee =>
            {
                var write = new GenericWrite(Guid.NewGuid().ToString("N"), employee, profile);
                lock (writes)
                    writes[write.RequestId] = write;
                return Results.Ok(write);
            }));

        // Each read of the state moves the write one step on: Queued, Processing, then Finished,
        // when the profile is stored.
        app.MapGet("/api/clients/{clientId}/writes/{requestId}", (HttpRequest request, string clientId, string requestId) => ForCaller(request, employee =>
        {
            lock (writes)
            {
                if (!writes.TryGetValue(requestId, out var write) || write.Employee != employee || employee.ClientId != clientId)
                    return Results.NotFound();
                if (write.Status.Status == "Queued")
                    write.Status = new WriteStatus("Processing");
                else if (write.Status.Status == "Processing")
                {
                    employee.Profile = write.Profile;
                    write.Status = new WriteStatus("Finished");
                }
                return Results.Ok(write);
            }
        }));

        return app;
    }

    /// <summary>
    /// A one-page PDF that names the document's type, year and period.
    /// </summary>
    public static byte[] Pdf(Document document)
    {
        var type = document.CategoryType == "s-105" ? "Annual statement" : "Salary specification";
        var lines = new[] { type, $"Year {document.Year}", $"Period {document.Period}", document.FileName };
        var text = string.Join(" ", lines.Select((line, index) =>
            $"BT /F1 {(index == 0 ? 20 : 14)} Tf 72 {760 - index * 30} Td ({line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET"));
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }
}

public record BackendData(
    Dictionary<string, Employee> Employees,
    Dictionary<string, Dictionary<string, List<ValueListItem>>> ValueLists,
    Dictionary<string, Dictionary<string, string>> Translations);

public class Employee
{
    public string ClientId { get; set; } = "";
    public string Id { get; set; } = "";
    public string Language { get; set; } = "";
    public bool PayrollEnabled { get; set; }
    public bool DossierEnabled { get; set; }
    public Profile Profile { get; set; } = new(null, null, null);
    public List<Document> Documents { get; set; } = [];
}

public record Document(string Id, int Year, int Period, int Seqnum, string CategoryNs, string CategoryType, string FileName, DateTime PublicationDate);

public record Profile(string? EmailAddressPrivate, string? NotificationsFromDigitalFile, string? EmailAddressForDigitalFileNotifications);

public record ValueListItem(string Code, string Description);

public record WriteStatus(string Status);

public class GenericWrite(string requestId, Employee employee, Profile profile)
{
    public string RequestId { get; } = requestId;
    [JsonIgnore] public Employee Employee { get; } = employee;
    [JsonIgnore] public Profile Profile { get; } = profile;
    public WriteStatus Status { get; set; } = new("Queued");
}
