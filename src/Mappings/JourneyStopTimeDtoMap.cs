/*
 * Maps stop times to the journey_stop_time table, keyed by journey id together with sequence, so
 * each journey has one row per sequence.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class JourneyStopTimeDtoMap : EntityTypeConfiguration<JourneyStopTimeDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<JourneyStopTimeDto> builder)
    {
        builder.ToTable("journey_stop_time");
        builder.HasKey(entity => new { entity.JourneyId, entity.Sequence });
    }
}
