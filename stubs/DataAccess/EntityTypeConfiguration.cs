// Stand-in for the common library's entity map base: Configure runs the map's BaseConfigure.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Common.DataAccess;

public abstract class EntityTypeConfiguration<T> : IEntityTypeConfiguration<T> where T : class
{
    public void Configure(EntityTypeBuilder<T> builder) => BaseConfigure(builder);

    protected abstract void BaseConfigure(EntityTypeBuilder<T> builder);
}
