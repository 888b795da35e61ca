using LorreVex.Report.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;

namespace LorreVex.Report.API.Infrastructure
{
    static class CustomExtensionMethods
    {
        /// <summary>
        /// Registers ReportContext on the SQLite database of the connection string. The schema comes
        /// from the hand-written InitialCreate migration, which has no model snapshot to compare the
        /// model with, so the pending-changes check of Migrate is not applied.
        /// </summary>
        public static IServiceCollection AddCustomDbContext(this IServiceCollection services, string connectionString)
        {
            services.AddDbContext<ReportContext>(options => options.UseSqlite(connectionString)
                .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning)));
            return services;
        }
    }
}
