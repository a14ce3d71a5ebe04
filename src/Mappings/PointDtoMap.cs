/*
 * Maps stop points to the point table, with the point id as the single key column.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class PointDtoMap : EntityTypeConfiguration<PointDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<PointDto> builder)
    {
        builder.ToTable("point");
        builder.HasKey(entity => entity.Id);
    }
}
