/*
 * Maps shape geometry to the shape_point table, keyed by shape id together with sequence, so each
 * shape has one row per position.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class ShapePointDtoMap : EntityTypeConfiguration<ShapePointDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<ShapePointDto> builder)
    {
        builder.ToTable("shape_point");
        builder.HasKey(entity => new { entity.ShapeId, entity.Sequence });
    }
}
