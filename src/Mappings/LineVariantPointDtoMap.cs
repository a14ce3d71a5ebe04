/*
 * Maps variant stop lists to the line_variant_point table, keyed by variant id together with
 * sequence, so each variant has one row per position.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class LineVariantPointDtoMap : EntityTypeConfiguration<LineVariantPointDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<LineVariantPointDto> builder)
    {
        builder.ToTable("line_variant_point");
        builder.HasKey(entity => new { entity.VariantId, entity.Sequence });
    }
}
