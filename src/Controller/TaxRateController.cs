/*
 * Lists, creates and edits tax rates through a generic edit-list component fed by
 * TaxRateProjection. TaxRateForm edits one rate either as a single tax or as a named group of
 * partial taxes, each held in its own TaxForm. Apply turns the form into a register or change
 * command. The constructor builds EditArgs, which binds counting, rendering, form creation,
 * filtering and applying to the list.
 */
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.TaxRate;
using ALBELOR.ContextComponents.Shop.BC.TaxRate.Command;
using static ALBELOR.ContextComponents.Shop.BC.TaxRate.TaxRateProjection;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.UI.React;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using static ALBELOR.MUI.DOM;
using static ALBELOR.ContextComponents.Shop.BC.Tr;
using static ALBELOR.MUI.T;
using TaxRate = ALBELOR.ContextComponents.Shop.BC.TaxRate;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public class TaxRateController
{
    public class TaxRateForm : Form<TaxRateEntry>
    {
        private readonly EditField<string> Name;
        private readonly FormList<TaxForm> Taxes;
        private readonly BoolEditField IsPartialTax;

        public TaxRateForm() : this(new TaxRateEntry(default, default))
        {

        }

        public TaxRateForm(TaxRateEntry entry) : base(entry, false, true)
        {
            // The rate name is checked only in partial mode, because single mode takes its name
            // from the one tax. IsPartialTax is read when validation runs, after the constructor
            // has assigned it.
            Name = new EditField<string>(() => Entry.TaxRateInfo.Name, s => s, s => IsPartialTax.Value ? ErroneousState.NoWhiteSpaceString(s) : ErroneousState.False);
            Taxes = new FormList<TaxForm>(() => Entry.TaxRateInfo.Taxes?.Select(s => new TaxForm(s)));
            // A stored rate counts as partial only when it has more than one tax. If Taxes is
            // null, the comparison is false.
            IsPartialTax = new BoolEditField(() => Entry.TaxRateInfo.Taxes?.Length > 1);
            // Keeps at least one TaxForm, so single mode always has a tax to render and to read.
            if (Taxes.Count == 0) Taxes.Add(new TaxForm());
            IsPartialTax.ValueChanged += (sender, e) =>
            {
                var isPartial = e.NewValue;
                // Turning partial on with one tax adds a second one. Turning it off with no taxes
                // adds one, and the loop below trims the list to the first tax.
                if (isPartial && Taxes.Count == 1 || !isPartial && Taxes.Count == 0) Taxes.Add(new TaxForm());
                while (!isPartial && Taxes.Count > 1) Taxes.Remove(Taxes.Last());
            };
            RegisterForms(Taxes);
        }

        public VNode Render()
        {
            // Single mode shows only the first tax and the toggle. The group name and the add
            // button appear only in partial mode.
            if (!IsPartialTax.Value)
                return Row(Taxes.FirstOrDefault()?.Render(), IsPartialTax.Render(Tr.IsPartialTax));
            return Div(
                Row(BasicStyles.AlignItemsBaseline, Name.Render(T.Name), IsPartialTax.Render(Tr.IsPartialTax)),
                Fragment(Taxes.Select(TaxFormRow)),
                Button(Tr.AddPartialTax, ButtonType.Text, () => Taxes.Add(new TaxForm())));
        }

        private VNode TaxFormRow(TaxForm taxForm)
            => Row(BasicStyles.AlignItemsBaseline, taxForm.Render(), IconButton(IconButtonType.Remove, () => Taxes.Remove(taxForm)));

        public ICommand Apply()
        {
            // A default ID marks an entry that was never saved, so it gets a new aggregate ID and
            // a register command.
            if (Entry.TaxRateID == default)
                return new RegisterTaxRate(AggregateID<TaxRate.TaxRate>.Create(), GetNewInfo());
            return new ChangeTaxRate(Entry.TaxRateID, GetNewInfo());
        }

        private TaxRateInfo GetNewInfo()
        {
            if (!IsPartialTax.Value)
            {
                var tax = Taxes.FirstOrDefault()?.GetNewTax();
                // In single mode the rate takes its name and rate from its only tax. With no tax,
                // the name is null, the list is empty and the rate is zero.
                return new TaxRateInfo(tax?.Name, tax?.Yield().ToArray() ?? Array.Empty<Tax>(), tax?.TaxRate ?? decimal.Zero);
            }


            var taxes = Taxes.Select(s => s.GetNewTax()).ToArray();
            // A group's rate is the sum of its parts, so 0.05 and 0.02 give 0.07.
            return new TaxRateInfo(Name.Value, taxes, taxes.Sum(s => s.TaxRate));
        }

        /// <summary>
        /// Keeps the existing ID and rebuilds the info from the current field values.
        /// </summary>
        protected override TaxRateEntry GetCurrentEntry()
            => new TaxRateEntry(Entry.TaxRateID, GetNewInfo());
    }

    public class TaxForm : Form<Tax>
    {
        private readonly EditField<string> Name;
        private readonly EditField<decimal> TaxRate;

        public TaxForm() : this(new Tax())
        {
        }

        public TaxForm(Tax tax) : base(tax)
        {
            Name = new EditField<string>(() => Entry.Name, s => s, ErroneousState.NoWhiteSpaceString);
            // Shown as a percent, so 0.19 appears as 19. The value must be above zero.
            TaxRate = new EditField<decimal>(() => Entry.TaxRate * 100, decimal.Parse, ErroneousState.NoLowerOrEqual0Number);
        }

        public VNode Render() => Row([Name.Render(T.Name), TaxRate.Render(Tr.TaxPercent)]);

        public Tax GetNewTax() => new Tax(Name.Value, TaxRate.Value/100);
    }

    private readonly EditListComponent<TaxRateEntry, TaxRateForm, AggregateID<TaxRate.TaxRate>>.Args EditArgs;

    public VNode Render() => Div(EditListComponent<TaxRateEntry, TaxRateForm, AggregateID<TaxRate.TaxRate>>.Use(EditArgs));

    public TaxRateController()
    {
        EditArgs = new EditListComponent<TaxRateEntry, TaxRateForm, AggregateID<TaxRate.TaxRate>>.Args(
            () => Projection<TaxRateProjection>.Instance.Count,
            () => Projection<TaxRateProjection>.Instance,
            args => args.Form?.Render(),
            entry => new TaxRateForm(entry),
            new TableComponent<TaxRateEntry>.BaseColumn[]
            {
                new TableComponent<TaxRateEntry>.TextColumn(Name, e => e.TaxRateInfo.Name, 13),
                new TableComponent<TaxRateEntry>.RenderedColumn(Tr.Tax, e => Text(e.TaxRateInfo.TaxRate.ToString("P2"), TaxRateStyles.TaxPercent), 13, e => e.TaxRateInfo.Name)
            })
        {
            // The list filter matches on the rate name only.
            GetFilterMatchStrings = entry => [entry.TaxRateInfo.Name],
            ApplyChanges = form => form.Apply(),
            Create = new EditListComponent<TaxRateEntry, TaxRateForm, AggregateID<TaxRate.TaxRate>>.CreateParams(() => new TaxRateForm())
        };
    }
}
