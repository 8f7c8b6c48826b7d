/*
 * Builds the edit-list screen for expiration-date definitions. The controller hands the shared
 * edit-list component an Args bundle that reads entries from the projection singleton and wraps
 * the selected entry, or null when creating, in an ExpirationDateForm. That form holds a title,
 * ticket and voucher default flags, and an ordered list of sub-forms, one per definition kind.
 * Those sub-forms come from FormFactory when editing or from the add buttons. Apply turns the
 * current field values into a SetExpirationDate command, and a test area evaluates the unsaved
 * definitions against issuance dates the user picks.
 */
using ALBELOR.ContextComponents.Shop.BC.ExpirationDate;
using ALBELOR.ContextComponents.Shop.BC.ExpirationDate.Command;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.UI.React;
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.MUI;
using static ALBELOR.ContextComponents.Shop.BC.ExpirationDate.ExpirationDateProjection;
using static ALBELOR.MUI.Form.EditListComponent<ALBELOR.ContextComponents.Shop.BC.ExpirationDate.ExpirationDateProjection.ExpirationDateEntry, ALBELOR.ContextComponents.Shop.UI.Controller.ExpirationDateController.ExpirationDateForm, ALBELOR.ES.AggregateID<ALBELOR.ContextComponents.Shop.BC.ExpirationDate.ExpirationDate>>;
using ALBELOR.Sys;
using T = ALBELOR.MUI.T;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public class ExpirationDateController {
  private Args Args { get; }

  public VNode Render() => Use(Args);

  public ExpirationDateController() {
    // Count and entries are supplied as delegates, so each call reads the projection as it is at
    // that moment. The create path builds a form with a null entry, while the edit path passes the
    // chosen entry to the same constructor.
    Args = new Args(
      GetCount: () => Projection<ExpirationDateProjection>.Instance.Count,
      GetEntrys: () => Projection<ExpirationDateProjection>.Instance,
      Render: args => args.Form?.Render(),
      GetTitles: e => new[] { e.Info.Title },
      Apply: f => f.Apply(),
      null,
      null,
      CreateParams: new CreateParams(() => new ExpirationDateForm(null)),
      e => new ExpirationDateForm(e),
      new TableComponent<ExpirationDateEntry>.BaseColumn[] {
        new TableComponent<ExpirationDateEntry>.TextColumn(T.Title, e => e.Info.Title,
          Width: 10),
        new TableComponent<ExpirationDateEntry>.TextColumn(Tr.ExpirationIfAppliedToday,
          e => e.Info.GetExpirationDate(Time.Today).ToString("d"), Width: 15)
      });
  }

  internal class ExpirationDateForm : Form<ExpirationDateEntry> {
    private readonly EditField<string> Title;
    private readonly FormList<ExpirationDataForm> Expirations;

    /// <summary>
    /// Test dates live only in this form instance: Apply never reads them, so they are lost when
    /// the form is discarded.
    /// </summary>
    private readonly List<DateOnly> TestDates = new();

    private readonly BoolEditField IsTicketDefault;

    private readonly BoolEditField IsVoucherDefault;

    public ExpirationDateForm(ExpirationDateEntry entry) : base(entry) {
      Title = new EditField<string>(() => Entry?.Info.Title,
        s => s, ErroneousState.NoWhiteSpaceString);
      Expirations = new FormList<ExpirationDataForm>(
        () => Entry?.Info.ExpirationDefinitions.Select(FormFactory));
      // Each flag starts true only when this entry compares equal, with ==, to the projection's
      // current ticket or voucher default. With a null entry, both flags start false.
      IsTicketDefault =
        new BoolEditField(() => entry != null && entry == Projection<ExpirationDateProjection>.Instance.TicketDefault);
      IsVoucherDefault =
        new BoolEditField(() => entry != null && entry == Projection<ExpirationDateProjection>.Instance.VoucherDefault);

      RegisterForms(Expirations);
    }

    /// <summary>
    /// The preview text calls GetInfo on every render, so it reflects unsaved edits to the title
    /// and definition rows. Each row can be removed or moved up and down, which changes the order
    /// GetInfo produces.
    /// </summary>
    public VNode Render() {
      return DOM.Div(
        Title.Render(T.Title),
        DOM.Row(IsTicketDefault.Render(Tr.UseAsTicketDefault),
          IsVoucherDefault.Render(Tr.UseAsVoucherDefault)),
        DOM.Fragment(Expirations.Select(e => DOM.Row(BasicStyles.AlignItemsBaseline,
          DOM.IconButton(DOM.IconButtonType.Close, () => Expirations.Remove(e)),
          Expirations.RenderUpDownHorizontal(e),
          e.Render()))),
        DOM.Row(
          DOM.Button(Tr.Years, DOM.ButtonType.Secondary,
            () => Expirations.Add(new YearExpirationForm(null)), Size: DOM.Size.small),
          DOM.Button(Tr.Months, DOM.ButtonType.Secondary,
            () => Expirations.Add(new MonthExpirationForm(null)), Size: DOM.Size.small),
          DOM.Button(Tr.AbsMonth, DOM.ButtonType.Secondary,
            () => Expirations.Add(new AbsMonthExpirationForm(null)), Size: DOM.Size.small),
          DOM.Button(Tr.AbsDate, DOM.ButtonType.Secondary,
            () => Expirations.Add(new AbsDateExpirationForm(null)), Size: DOM.Size.small)),
        DOM.Div(BasicStyles.CardSubChild,
          DOM.Row(DOM.H2(Tr.TestArea), DOM.IconButton(DOM.IconButtonType.Add, () => TestDates.Add(new DateOnly()))),
          DOM.Fragment(TestDates.Select(
            (testDate, index) => DOM.Row(BasicStyles.AlignItemsBaseline,
              DOM.DateInput(Tr.IssuanceDate, testDate, d => TestDates[index] = d),
              DOM.Text($"{Tr.ExpirationDate}: {GetInfo().GetExpirationDate(testDate)}"),
              DOM.DeleteButton(() => TestDates.RemoveAt(index)))))));
    }

    /// <summary>
    /// Each subclass renders its own fields and turns their current values into one
    /// IExpirationDefinition.
    /// </summary>
    private abstract class ExpirationDataForm : Form {
      protected ExpirationDataForm() : base(false) { }

      public abstract VNode Render();
      public abstract IExpirationDefinition GetInfo();
    }

    private class YearExpirationForm : ExpirationDataForm {
      private readonly EditField<int> Years;
      private readonly BoolEditField KeepExactDay;

      public YearExpirationForm(RelativeYearExpiration info) {
        // A fresh year row defaults to 1 year with KeepExactDay off. Text is parsed with int.Parse
        // and flagged by NoNegativeNumber.
        Years = new EditField<int>(() => info?.Years ?? 1, int.Parse, ErroneousState.NoNegativeNumber);
        KeepExactDay = new BoolEditField(() => info?.KeepExactDay ?? false);
      }

      public override VNode Render() {
        return DOM.Fragment(
          Years.Render(Tr.Years, BasicStyles.W10C),
          KeepExactDay.Render(Tr.KeepExactDay));
      }

      public override RelativeYearExpiration GetInfo() {
        return new RelativeYearExpiration(Years.Value, KeepExactDay.Value);
      }
    }

    private class MonthExpirationForm : ExpirationDataForm {
      private readonly EditField<int> Months;
      private readonly BoolEditField KeepExactDay;

      public MonthExpirationForm(RelativeMonthExpiration info) {
        // A fresh month row mirrors the year row: 1 month, KeepExactDay off.
        Months = new EditField<int>(() => info?.Months ?? 1, int.Parse, ErroneousState.NoNegativeNumber);
        KeepExactDay = new BoolEditField(() => info?.KeepExactDay ?? false);
      }

      public override VNode Render() {
        return DOM.Fragment(
          Months.Render(Tr.Months, BasicStyles.W10C),
          KeepExactDay.Render(Tr.KeepExactDay));
      }

      public override IExpirationDefinition GetInfo() {
        return new RelativeMonthExpiration(Months.Value, KeepExactDay.Value);
      }
    }

    private class AbsMonthExpirationForm : ExpirationDataForm {
      private readonly EditField<int> Month;
      private readonly EditField<int> NeededBufferMonths;

      /// <summary>
      /// Dropdown values are the month numbers 1 to 12, and each name is looked up at index value
      /// minus one. For example, Month 3 shows monthNames[2]. The thirteenth, empty entry of
      /// MonthNames is therefore never shown.
      /// </summary>
      private readonly int[] months = Enumerable.Range(1, 12).ToArray();
      private readonly string[] monthNames = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;

      public AbsMonthExpirationForm(AbsoluteMonthExpiration info) {
        // No parser or error state is given, because this value is only ever set through the month
        // dropdown.
        Month = new EditField<int>(() => info?.Month ?? 1);
        NeededBufferMonths = new EditField<int>(
          () => info?.NeededBufferMonths ?? 0,
          int.Parse, ErroneousState.NoNegativeNumber);
      }

      public override VNode Render() {
        return DOM.Fragment(
          DropdownPickerComponent<int>.Use(monthNames[Month.Value - 1], months,
            i => DOM.Text(monthNames[i - 1]), i => Month.Value = i),
          NeededBufferMonths.Render(Tr.MinMonthsBuffer, BasicStyles.W10C));
      }

      public override IExpirationDefinition GetInfo() {
        return new AbsoluteMonthExpiration(Month.Value, NeededBufferMonths.Value);
      }
    }

    private class AbsDateExpirationForm : ExpirationDataForm {
      private readonly DateEditField Date;

      public AbsDateExpirationForm(AbsoluteDateExpiration info) {
        // A new absolute-date row starts at default(DateOnly), and DateInFuture supplies its error
        // state.
        Date = new DateEditField(() => info?.ExpirationDate ?? default, ErroneousState.DateInFuture);
      }

      public override VNode Render() => Date.Render(Tr.Date);

      public override IExpirationDefinition GetInfo() => new AbsoluteDateExpiration(Date.Value);
    }


    /// <summary>
    /// Maps a stored definition to its editing sub-form, taking the first matching arm. Any other
    /// definition type throws, so each new definition kind needs an arm here.
    /// </summary>
    private static ExpirationDataForm FormFactory(IExpirationDefinition expirationDefinition) {
      return expirationDefinition switch {
        RelativeYearExpiration info => new YearExpirationForm(info),
        AbsoluteMonthExpiration info => new AbsMonthExpirationForm(info),
        RelativeMonthExpiration info => new MonthExpirationForm(info),
        AbsoluteDateExpiration info => new AbsDateExpirationForm(info),
        _ => throw new NotImplementedException($"{expirationDefinition.GetType()} not implemented in FormFactory")
      };
    }

    /// <summary>
    /// Reusing the entry's ID makes the command target the existing aggregate, while a new form
    /// gets a fresh ID. A DefaultSetting is attached only when at least one flag is on. For
    /// example, ticket on and voucher off gives DefaultSetting(true, false), and both off gives
    /// null.
    /// </summary>
    public SetExpirationDate Apply() =>
      new(Entry?.ExpirationDateID ?? AggregateID<ExpirationDate>.Create(), GetInfo(),
        IsTicketDefault.Value || IsVoucherDefault.Value
          ? new DefaultSetting(IsTicketDefault.Value, IsVoucherDefault.Value)
          : null);

    /// <summary>
    /// Definitions are collected in their current on-screen order.
    /// </summary>
    private ExpirationDateInfo GetInfo() =>
      new(Title.Value, Expirations.Select(e => e.GetInfo()).ToArray());
  }
}
