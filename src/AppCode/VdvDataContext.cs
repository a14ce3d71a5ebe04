/*
 * Defines the Entity Framework Core context for the VDV tables: one set per entity, and a model
 * built by applying one mapping class per entity on top of the base PostgreSQL context. The
 * constructor passes its connection inputs to the base and calls SetSchemaName with "vdv".
 * OnModelCreating then makes the base's SchemaName the default schema, so mapped tables that name
 * no schema of their own are placed there.
 */
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Integration.VDV.DataAccess.Domain;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;

public class VdvDataContext : PostgreSQLDbContext
{
    /// <summary>
    /// The value handed to SetSchemaName; none of the mapping classes names a schema in its ToTable
    /// call.
    /// </summary>
    public const string Schema = "vdv";

    /// <summary>
    /// Each set here is matched by a Configure call in OnModelCreating, so a new entity needs an
    /// entry in both places.
    /// </summary>
    public DbSet<FeedVersionDto> FeedVersions { get; set; }
    public DbSet<OperatorDto> Operators { get; set; }
    public DbSet<PointDto> Points { get; set; }
    public DbSet<LineDto> Lines { get; set; }
    public DbSet<LineVariantDto> LineVariants { get; set; }
    public DbSet<LineVariantPointDto> LineVariantPoints { get; set; }
    public DbSet<ShapePointDto> ShapePoints { get; set; }
    public DbSet<DayTypeDto> DayTypes { get; set; }
    public DbSet<CalendarDayDto> CalendarDays { get; set; }
    public DbSet<DestinationDto> Destinations { get; set; }
    public DbSet<JourneyDto> Journeys { get; set; }
    public DbSet<JourneyStopTimeDto> JourneyStopTimes { get; set; }
    public DbSet<TransferDto> Transfers { get; set; }

    public VdvDataContext(
            IDataContextRegistry dbContextRegistry,
            string connectionString,
            NpgsqlDataSource dataSource,
            ILoggerFactory loggerFactory,
            string context = "")
            : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
    {
        SetSchemaName(Schema);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base model is configured first; the default schema and the entity maps below are
        // applied after it, and any later setting for the same entity takes precedence over an
        // earlier one.
        base.OnModelCreating(modelBuilder);
        // SchemaName is read when the model is built, not when the context is constructed.
        modelBuilder.HasDefaultSchema(SchemaName);

        new FeedVersionDtoMap().Configure(modelBuilder.Entity<FeedVersionDto>());
        new OperatorDtoMap().Configure(modelBuilder.Entity<OperatorDto>());
        new PointDtoMap().Configure(modelBuilder.Entity<PointDto>());
        new LineDtoMap().Configure(modelBuilder.Entity<LineDto>());
        new LineVariantDtoMap().Configure(modelBuilder.Entity<LineVariantDto>());
        new LineVariantPointDtoMap().Configure(modelBuilder.Entity<LineVariantPointDto>());
        new ShapePointDtoMap().Configure(modelBuilder.Entity<ShapePointDto>());
        new DayTypeDtoMap().Configure(modelBuilder.Entity<DayTypeDto>());
        new CalendarDayDtoMap().Configure(modelBuilder.Entity<CalendarDayDto>());
        new DestinationDtoMap().Configure(modelBuilder.Entity<DestinationDto>());
        new JourneyDtoMap().Configure(modelBuilder.Entity<JourneyDto>());
        new JourneyStopTimeDtoMap().Configure(modelBuilder.Entity<JourneyStopTimeDto>());
        new TransferDtoMap().Configure(modelBuilder.Entity<TransferDto>());
    }
}
