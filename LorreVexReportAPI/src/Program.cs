using LorreVex.Report.API.Controllers;
using LorreVex.Report.API.Infrastructure;
using LorreVex.Report.Infrastructure;
using McMaster.Extensions.CommandLineUtils;
using Microsoft.EntityFrameworkCore;

// The report service. With -i it runs a batch on an in-memory database and exits with the batch's
// code: -i and -o write the presenter cache into the folder -o; with -g as well, the file is
// imported and exported again to the files -o (configurator) and -g (grouping result).
// Otherwise it serves the web API on the SQLite file database report.db in the working folder
// (the connection string ReportDb names another), migrated on start. Arguments this program does
// not know (such as --urls) go on to the web host.
var commandLineApp = new CommandLineApplication { UnrecognizedArgumentHandling = UnrecognizedArgumentHandling.CollectAndContinue };
commandLineApp.Option("--cvWorkFolder", "Folder the validator tool works in (default: under the temp folder).", CommandOptionType.SingleValue);
commandLineApp.Option("-e|--settingServiceUrl", "URL of the Setting service.", CommandOptionType.SingleValue);
commandLineApp.Option("-a|--validatorFolder", "Folder holding tools/win/cadvalidator/bin.", CommandOptionType.SingleValue);
var input = commandLineApp.Option("-i|--input", "Batch: the configurator file to import.", CommandOptionType.SingleValue);
var output = commandLineApp.Option("-o|--output", "Batch: the cache folder, or with -g the configurator file to write.", CommandOptionType.SingleValue);
var groupingResultOutput = commandLineApp.Option("-g|--groupingResultOutput", "Batch: the grouping result file to write.", CommandOptionType.SingleValue);
commandLineApp.Parse(args);

if (input.HasValue())
{
    var factory = new BatchServiceProviderFactory(null);
    var services = new ServiceCollection().AddLogging(x => x.AddConsole().SetMinimumLevel(LogLevel.Warning));
    var provider = factory.CreateServiceProvider(factory.CreateBuilder(services));
    using var container = (IDisposable)provider;
    using var scope = provider.CreateScope();
    using var batch = new BatchController(scope.ServiceProvider);
    return groupingResultOutput.HasValue()
        ? await batch.ImportAndExportAsync(input.Value(), output.Value(), groupingResultOutput.Value())
        : await batch.CreatePresenterCacheAsync(input.Value(), output.Value());
}

var builder = WebApplication.CreateBuilder(commandLineApp.RemainingArguments.ToArray());
var connectionString = builder.Configuration.GetConnectionString("ReportDb") ?? "Data Source=report.db";

builder.Host.UseServiceProviderFactory(new BatchServiceProviderFactory(connectionString));
builder.Services.AddSingleton(commandLineApp);
builder.Services.AddControllers();
builder.Services.AddSwaggerGen();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ReportContext>().Database.Migrate();
}

app.UseSwagger();
app.UseSwaggerUI();
// GET / reaches HomeController, which redirects to the Swagger UI.
app.MapDefaultControllerRoute();
await app.RunAsync();
return 0;

public partial class Program
{
}
