/*
 * Maps lines to the line table, with the line id as the single key column.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class LineDtoMap : EntityTypeConfiguration<LineDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<LineDto> builder)
    {
        builder.ToTable("line");
        builder.HasKey(entity => entity.Id);
    }
}
