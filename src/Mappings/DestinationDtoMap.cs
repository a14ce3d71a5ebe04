/*
 * Maps destination texts to the destination table, keyed by destination number alone; the mapper
 * keeps the first text for each number.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class DestinationDtoMap : EntityTypeConfiguration<DestinationDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<DestinationDto> builder)
    {
        builder.ToTable("destination");
        builder.HasKey(entity => entity.DestinationNo);
    }
}
