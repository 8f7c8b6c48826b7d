using System.Collections;
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC.Account;

/// <summary>Aggregate marker of an account holding money for its owner.</summary>
public class Account
{
}

/// <summary>Whoever an account belongs to (e.g. a customer); owners are told apart by equality.</summary>
public interface IAccountOwner
{
}

public enum BalanceType { deposit, payOut, payment }

/// <summary>A change of an account's balance; Amount is signed (it is added to the balance).</summary>
public abstract record BalanceChangeInfo(BalanceType Type, string? Comment, decimal Amount);

/// <summary>Money leaving the account (negative Amount).</summary>
public record DebitInfo(BalanceType Type, string? Comment, decimal Amount) : BalanceChangeInfo(Type, Comment, Amount);

/// <summary>Money coming into the account (positive Amount).</summary>
public record CreditInfo(BalanceType Type, string? Comment, decimal Amount) : BalanceChangeInfo(Type, Comment, Amount);

public static class BalanceTypeTranslations
{
    public static string T(BalanceType type) => Infrastructure.EnumTexts.Of(type);
}

public class AccountProjection : Projection<AccountProjection>, IEnumerable<AccountProjection.AccountEntry>
{
    public record BalanceEntry(DateTimeOffset Timestamp, BalanceChangeInfo Change);

    public class AccountEntry(AggregateID<Account> accountID, IAccountOwner owner)
    {
        internal readonly List<BalanceEntry> Changes = new();

        public AggregateID<Account> AccountID { get; } = accountID;
        public IAccountOwner Owner { get; } = owner;
        public decimal Balance => Changes.Sum(c => c.Change.Amount);

        /// <summary>The changes made on the days from..to (both included), oldest first.</summary>
        public IEnumerable<BalanceEntry> GetChanges(DateOnly from, DateOnly to)
            => Changes.Where(c => DateOnly.FromDateTime(c.Timestamp.DateTime) is var d && d >= from && d <= to);
    }

    internal readonly Dictionary<AggregateID<Account>, AccountEntry> Entries = new();

    /// <summary>An unknown or default ID gives null.</summary>
    public AccountEntry? this[AggregateID<Account> id] => Entries.GetValueOrDefault(id);

    /// <summary>The owner's account; null if the owner has none.</summary>
    public AccountEntry? this[IAccountOwner? owner] => Entries.Values.FirstOrDefault(e => Equals(e.Owner, owner));

    public IEnumerator<AccountEntry> GetEnumerator() => Entries.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>Adds a change to an existing account (the handling of orders and payments uses this).</summary>
    internal void Change(AggregateID<Account> id, BalanceChangeInfo change)
        => Entries.Known(id).Changes.Add(new(DateTimeOffset.Now, change));
}
