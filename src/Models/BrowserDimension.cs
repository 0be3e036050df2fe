/*
 * Holds a browser width and height as two integers.
 */
namespace Norsaro.EmployeeDossier.WebAssembly.Client.Models;

public class BrowserDimension
{
    public int Width { get; set; }
    public int Height { get; set; }
}
