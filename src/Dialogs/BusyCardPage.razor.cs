using Microsoft.AspNetCore.Components;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Dialogs
{
    public partial class BusyCardPage : ComponentBase
    {
    }
}
