/*
 * Maps day types to the day_type table, with the day type number as the single key column.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class DayTypeDtoMap : EntityTypeConfiguration<DayTypeDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<DayTypeDto> builder)
    {
        builder.ToTable("day_type");
        builder.HasKey(entity => entity.DayTypeNo);
    }
}
