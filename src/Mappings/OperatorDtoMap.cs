using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class OperatorDtoMap : EntityTypeConfiguration<OperatorDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<OperatorDto> builder)
    {
        builder.ToTable("operator");
        // Operator ids compare by exact case, in the mapper as in this key.
        builder.HasKey(entity => entity.Id);
    }
}
