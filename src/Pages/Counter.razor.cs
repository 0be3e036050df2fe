/*
 * Keeps a click count that starts at zero and goes up by one on each IncrementCount call.
 */
using Microsoft.AspNetCore.Components;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Pages;

public partial class Counter : ComponentBase
{
    private int currentCount = 0;

    private void IncrementCount()
    {
        currentCount++;
    }
}
