using DataDash.IO;
using DataDash.Pages;
using MudBlazor.Services;

var builder = WebApplication.CreateBuilder(args);
// Serves MudBlazor's and the framework's files from the build output in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
builder.Services.AddDataDashServices();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
