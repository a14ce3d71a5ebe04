/*
 * Maps transfers to the transfer table, with the transfer number as the single key column.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class TransferDtoMap : EntityTypeConfiguration<TransferDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<TransferDto> builder)
    {
        builder.ToTable("transfer");
        builder.HasKey(entity => entity.TransferNo);
    }
}
