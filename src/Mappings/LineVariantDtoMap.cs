/*
 * Maps line variants to the line_variant table, with the variant id as the single key column.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class LineVariantDtoMap : EntityTypeConfiguration<LineVariantDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<LineVariantDto> builder)
    {
        builder.ToTable("line_variant");
        builder.HasKey(entity => entity.Id);
    }
}
