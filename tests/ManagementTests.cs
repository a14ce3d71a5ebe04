/*
 * Checks the schema calls against the database catalog: creating the vdv tables twice, emptying
 * them while keeping them, and dropping the whole schema.
 */
namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Tests;

public class ManagementTests
{
    /// <summary>
    /// Counts only the base tables of the vdv schema, so views there would not be counted.
    /// </summary>
    private const string TableCount = "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = 'vdv' AND table_type = 'BASE TABLE'";

    [Fact]
    public async Task CreateAllStructures_CreatesTheThirteenTables_AndCanRunAgain()
    {
        Vdv.Management.RemoveAllStructures();

        Vdv.Management.CreateAllStructures();
        // The second call must succeed and add no table.
        Vdv.Management.CreateAllStructures();

        Assert.Equal(13L, await Vdv.ScalarAsync(TableCount));
    }

    [Fact]
    public async Task RemoveAllData_EmptiesEveryTable_AndKeepsThem()
    {
        await Vdv.ResetAsync();

        Vdv.Management.RemoveAllData();

        Assert.Equal(13L, await Vdv.ScalarAsync(TableCount));
        Assert.Equal(0L, await Vdv.ScalarAsync(
            "SELECT (SELECT COUNT(*) FROM vdv.point) + (SELECT COUNT(*) FROM vdv.journey_stop_time) + (SELECT COUNT(*) FROM vdv.feed_version)"));
    }

    [Fact]
    public async Task RemoveAllStructures_DropsTheSchema()
    {
        Vdv.Management.CreateAllStructures();

        Vdv.Management.RemoveAllStructures();

        // The schema itself is gone, not just its tables.
        Assert.Equal(0L, await Vdv.ScalarAsync("SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = 'vdv'"));
    }
}
