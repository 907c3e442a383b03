// A short host for the BelteVio module, as the Unibase platform runs it: it loads the module and serves
// its API (/api/{method}), form actions (/api/forms/{action}), the platform's upload and the /unidochub hub.
// Start: dotnet run --project example -- --urls http://127.0.0.1:5080
using Unibase.Platform.Hosting;

var app = UnibaseHost.Build(args, typeof(Collaboration.BelteVio.Managers.FileManager).Assembly);
app.Run();
