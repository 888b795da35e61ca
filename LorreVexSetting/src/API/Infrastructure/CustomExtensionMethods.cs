using LorreVex.Setting.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace LorreVex.Setting.API.Infrastructure
{
    static class CustomExtensionMethods
    {
        /// <summary>
        /// Registers SettingContext on the SQLite database of the connection string.
        /// </summary>
        public static IServiceCollection AddCustomDbContext(this IServiceCollection services, string connectionString)
        {
            services.AddDbContext<SettingContext>(options => options.UseSqlite(connectionString));
            return services;
        }
    }
}
