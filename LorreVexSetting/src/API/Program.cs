using LorreVex.Setting.API.Application.CustomizeTable;
using LorreVex.Setting.API.Infrastructure;
using LorreVex.Setting.Infrastructure;

// The setting service: a SQLite file database (setting.db in the working folder unless the
// connection string SettingDb names another), created and seeded from Templates on start.
var builder = WebApplication.CreateBuilder(args);
var connectionString = builder.Configuration.GetConnectionString("SettingDb") ?? "Data Source=setting.db";

builder.Host.UseServiceProviderFactory(new BatchServiceProviderFactory(connectionString));
builder.Services.AddControllers(options => options.Filters.Add<DomainExceptionFilter>());

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var services = scope.ServiceProvider;
    var context = services.GetRequiredService<SettingContext>();
    context.Database.EnsureCreated();

    var templateDir = Path.Combine(AppContext.BaseDirectory, "Templates");
    new SettingContextSeed().Seed(context, services, app.Environment, templateDir, services.GetRequiredService<ILogger<SettingContextSeed>>());

    // The element types a customize table may name are those of the template table.
    using var elementTypes = File.OpenRead(Path.Combine(templateDir, "customize_table.csv"));
    await services.GetRequiredService<CustomizeTableHandler>().ImportUnregisteredElementTypes(elementTypes);
}

app.MapControllers();
app.Run();

public partial class Program
{
}
