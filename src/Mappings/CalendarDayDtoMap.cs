/*
 * Maps calendar days to the calendar_day table, keyed by operating day together with day type, so
 * one date can hold several day types.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.VDV.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappings;

public class CalendarDayDtoMap : EntityTypeConfiguration<CalendarDayDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<CalendarDayDto> builder)
    {
        builder.ToTable("calendar_day");
        builder.HasKey(entity => new { entity.OperatingDay, entity.DayTypeNo });
    }
}
