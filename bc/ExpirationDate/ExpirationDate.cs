using System.Collections;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC.ExpirationDate;

/// <summary>Aggregate marker of an expiry rule.</summary>
public class ExpirationDate
{
}

/// <summary>One step of an expiry rule: gives a date from the date the step before gave.</summary>
public interface IExpirationDefinition
{
    DateOnly GetExpirationDate(DateOnly date);
}

internal static class Dates
{
    public static DateOnly EndOfMonth(DateOnly date) => new(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
}

/// <summary>Whole years later: on the same day (KeepExactDay), else at the end of that month.</summary>
public record RelativeYearExpiration(int Years, bool KeepExactDay) : IExpirationDefinition
{
    public DateOnly GetExpirationDate(DateOnly date)
        => KeepExactDay ? date.AddYears(Years) : Dates.EndOfMonth(date.AddYears(Years));
}

/// <summary>Whole months later: on the same day (KeepExactDay; clipped to a shorter month's last day), else at the end of that month.</summary>
public record RelativeMonthExpiration(int Months, bool KeepExactDay) : IExpirationDefinition
{
    public DateOnly GetExpirationDate(DateOnly date)
        => KeepExactDay ? date.AddMonths(Months) : Dates.EndOfMonth(date.AddMonths(Months));
}

/// <summary>
/// The end of the next given month (1 to 12) at least NeededBufferMonths months on: from 15 Oct, month 12 with
/// a buffer of 0 gives 31 Dec of that year, with a buffer of 3 the 31 Dec a year later. The date's own month
/// counts when no buffer is needed.
/// </summary>
public record AbsoluteMonthExpiration(int Month, int NeededBufferMonths) : IExpirationDefinition
{
    public DateOnly GetExpirationDate(DateOnly date)
    {
        var monthsAhead = ((Month - date.Month) % 12 + 12) % 12;
        while (monthsAhead < NeededBufferMonths)
            monthsAhead += 12;
        return Dates.EndOfMonth(new DateOnly(date.Year, date.Month, 1).AddMonths(monthsAhead));
    }
}

/// <summary>A fixed date, whatever the date before.</summary>
public record AbsoluteDateExpiration(DateOnly ExpirationDate) : IExpirationDefinition
{
    public DateOnly GetExpirationDate(DateOnly date) => ExpirationDate;
}

/// <summary>A named rule: its steps apply in order.</summary>
public record ExpirationDateInfo(string? Title, IExpirationDefinition[] ExpirationDefinitions)
{
    /// <summary>Applies each step to the date the step before gave, starting from the issue date.</summary>
    public DateOnly GetExpirationDate(DateOnly issueDate)
        => ExpirationDefinitions.Aggregate(issueDate, (date, step) => step.GetExpirationDate(date));
}

/// <summary>Makes a rule the default for tickets and/or vouchers.</summary>
public record DefaultSetting(bool IsTicketDefault, bool IsVoucherDefault);

public class ExpirationDateProjection : Projection<ExpirationDateProjection>, IEnumerable<ExpirationDateProjection.ExpirationDateEntry>
{
    public record ExpirationDateEntry(AggregateID<ExpirationDate> ExpirationDateID, ExpirationDateInfo Info);

    internal readonly Dictionary<AggregateID<ExpirationDate>, ExpirationDateEntry> Entries = new();
    internal AggregateID<ExpirationDate> TicketDefaultID;
    internal AggregateID<ExpirationDate> VoucherDefaultID;

    public int Count => Entries.Count;

    /// <summary>The stored entry of the ticket default rule, or null.</summary>
    public ExpirationDateEntry? TicketDefault => Entries.GetValueOrDefault(TicketDefaultID);

    /// <summary>The stored entry of the voucher default rule, or null.</summary>
    public ExpirationDateEntry? VoucherDefault => Entries.GetValueOrDefault(VoucherDefaultID);

    public IEnumerator<ExpirationDateEntry> GetEnumerator() => Entries.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
