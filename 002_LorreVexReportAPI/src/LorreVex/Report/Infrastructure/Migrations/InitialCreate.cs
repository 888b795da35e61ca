using LorreVex.Report.Infrastructure;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LorreVex.Report.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ReportContext))]
    [Migration("20240522125543_Initial-Create")]
    public partial class InitialCreate : Migration
    {
    }
}
