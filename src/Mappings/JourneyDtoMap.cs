/*
 * Maps journeys to the journey table, keyed by journey id alone; repeated ids are dropped by the
 * mapper.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class JourneyDtoMap : EntityTypeConfiguration<JourneyDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<JourneyDto> builder)
    {
        builder.ToTable("journey");
        builder.HasKey(entity => entity.Id);
    }
}
