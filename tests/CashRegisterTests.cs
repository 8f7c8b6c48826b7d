/*
 * Drives the till setup screen, the till selection module and the payment fee form only through
 * their rendered node trees: a test renders, clicks and types, then checks the cash register
 * projection or what the form returns. Each step renders anew, because a click or input changes
 * state that only the next render shows. Tills are created through the screen's add form, or
 * registered by command when only selection is under test.
 */
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.CashRegister.Command;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.UI.ConfigForms;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ES;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;

namespace Shop.Tests;

public class CashRegisterTests : ShopTest
{
    /// <summary>
    /// Two readers under fresh ids, made once for the class; the later key is Reader B's, which the
    /// first test expects to be stored.
    /// </summary>
    private static readonly Dictionary<Guid, string> Readers = new() { [Guid.NewGuid()] = "Reader A", [Guid.NewGuid()] = "Reader B" };

    /// <summary>
    /// Supplies the reader hooks: a dropdown over Readers labelled with the picked reader's name,
    /// or Pick while the field holds no known id, whose choice writes the field.
    /// </summary>
    private class Tills : BaseCashRegisterController
    {
        protected override VNode RenderCardReaderSelection(EditField<Guid> f)
            => DropdownPickerComponent<Guid>.Use(Readers.GetValueOrDefault(f.Value, "Pick"), Readers.Keys, RenderCardReader, g => f.Value = g);

        protected override VNode RenderCardReader(Guid id) => DOM.Text(Readers[id]);
    }

    private record Session(string MachineId) : ISessionInfo
    {
        public ClientEnvironment ClientEnvironment => new(MachineId);
    }

    /// <summary>
    /// ToArray copies the entries, so a snapshot taken before a later command keeps its contents.
    /// </summary>
    private static CashRegisterProjection.CashRegisterEntry[] All => Projection<CashRegisterProjection>.Instance.ToArray();

    /// <summary>
    /// Registers a till with no card readers by command, without going through the screen.
    /// </summary>
    private static AggregateID<CashRegister> Register(string name)
    {
        var id = AggregateID<CashRegister>.Create();
        Application.Bus.Send(new RegisterCashRegister(id, new CashRegisterInfo(name, [])));
        return id;
    }

    /// <summary>
    /// Runs the whole add flow; without pickReader the added reader row stays unpicked, and Apply
    /// is clicked anyway so the tests can check what was refused.
    /// </summary>
    private static Tills NewTill(string name, bool pickReader)
    {
        var screen = new Tills();
        Get(screen.Render(), "Add Cash register", "button").Click();
        Get(screen.Render(), "Name", "input").Type(name);
        Get(screen.Render(), "Add Card reader", "button").Click();
        if (pickReader) Get(screen.Render(), "Reader B", "option").Click();
        Get(screen.Render(), "Apply", "button").Click();
        return screen;
    }

    [Fact]
    public void ATillIsAddedEditedAndRemovedAsACardWithItsReaders()
    {
        var screen = NewTill("Front", true);
        var till = Assert.Single(All);
        Assert.Equal(("Front", Readers.Keys.Last()), (till.Info.Name, Assert.Single(till.Info.CardReaderIDs)));
        var card = screen.Render();
        // No Apply button left means the form closed after the registration was sent.
        Assert.Null(card.Find("Apply"));
        Assert.Equal(["Front", "Reader B"], card.Texts().Where(t => t is "Front" or "Reader B"));

        // Editing reopens the form filled from the stored till; Delete drops its only reader row,
        // so Apply stores the new name with no readers.
        Get(card, "EditEdge", "button").Click();
        Assert.Equal("Front", Get(screen.Render(), "Name", "input").Value);
        Get(screen.Render(), "Name", "input").Type("Back");
        Get(screen.Render(), "Delete", "button").Click();
        Get(screen.Render(), "Apply", "button").Click();
        Assert.Equal(("Back", 0), (All[0].Info.Name, All[0].Info.CardReaderIDs.Length));
        Assert.NotNull(Get(screen.Render(), "Back", "h4"));

        Get(screen.Render(), "EditEdge", "button").Click();
        Get(screen.Render(), "Remove", "button").Click();
        Assert.Empty(All);
        Assert.Null(screen.Render().Find("Back"));
    }

    /// <summary>
    /// Either refusal keeps the form open with its error text and registers nothing; "Must not be
    /// empty" is the text ErroneousState gives a blank string.
    /// </summary>
    [Theory]
    [InlineData("", true, "Must not be empty")]
    [InlineData("Front", false, "Select Card reader")]
    public void AnEmptyNameOrAnUnpickedReaderRowSendsNothing(string name, bool pickReader, string error)
    {
        var form = NewTill(name, pickReader).Render();

        Assert.Empty(All);
        Assert.NotNull(Get(form, "Apply", "button"));
        Assert.Contains(error, form.Texts());
    }

    [Fact]
    public void WithSeveralTillsThePickedOneIsSentForThisMachineAndSelectedNextTime()
    {
        Register("Front");
        var back = Register("Back");
        var module = new CashRegisterModule(new Session("m1"));
        Assert.False(module.SelectionDone);
        var picker = module.Render();
        // The picker offers the no-till choice first, then the tills in the order they were
        // registered.
        Assert.Equal(["No cash register", "Front", "Back"], picker.FindAll(n => n.Kind == "option").Select(n => n.Text));

        Get(picker, "Back", "option").Click();

        // The pick is held by the module, stored for machine m1 and restored by any later module
        // for m1, whose render is then just the till's name; m2 stays unselected.
        Assert.Equal(back, module.SelectedCashRegisterID);
        Assert.Equal(back, Projection<CashRegisterProjection>.Instance["m1"]);
        Assert.Equal(back, new CashRegisterModule(new Session("m1")).SelectedCashRegisterID);
        Assert.Equal("Back", new CashRegisterModule(new Session("m1")).Render().Text);
        Assert.False(new CashRegisterModule(new Session("m2")).SelectionDone);
    }

    [Fact]
    public void ALoneTillIsSelectedByItself()
    {
        var front = Register("Front");
        var module = new CashRegisterModule(new Session("m1"));

        // With one till there is nothing to pick: it is selected at once and no picker is
        // rendered.
        Assert.Equal(front, module.SelectedCashRegisterID);
        Assert.True(module.SelectionDone);
        Assert.Null(module.Render());
    }

    [Fact]
    public void AModuleWithoutSessionPicksATill()
    {
        Register("Front");
        var back = Register("Back");
        var module = new CashRegisterModule();

        Get(module.Render(), "Back", "option").Click();

        Assert.Equal(back, module.SelectedCashRegisterID);
    }
}

public class PaymentFeeTests : ShopTest
{
    private static readonly IPaymentType Card = new ManualPaymentType(ManualPaymentHandlingType.card);

    /// <summary>
    /// Sets a 10 to 100 range and a 2.5 percent fee, then the flat fee and the amount to try.
    /// </summary>
    private static PaymentFeeConfigForm Edit(string flat, string amount)
    {
        var form = new PaymentFeeConfigForm(Card);
        var view = Render(form);
        Get(view, "Fee from", "input").Type("10");
        Get(view, "Fee to", "input").Type("100");
        Get(view, "Flat fee", "input").Type(flat);
        Get(view, "Percent fee", "input").Type("2.5");
        Get(view, "Test amount", "input").Type(amount);
        return form;
    }

    /// <summary>
    /// Amounts are formatted with two decimals, which the fee texts below expect.
    /// </summary>
    private static VNode Render(PaymentFeeConfigForm form) => form.Render(() => { }, d => d.ToString("0.00"));

    /// <summary>
    /// The fee is flat plus percent of the amount inside the range, both ends included, else zero:
    /// 50 gives 0.5 + 1.25 = 1.75, 100 gives 0.5 + 2.5 = 3.00, while 9.99 and 100.01 fall outside
    /// and give 0.00.
    /// </summary>
    [Theory]
    [InlineData("50", "Fee: 1.75")]
    [InlineData("100", "Fee: 3.00")]
    [InlineData("9.99", "Fee: 0.00")]
    [InlineData("100.01", "Fee: 0.00")]
    public void TheTestAmountShowsTheFeeWithinItsRangeAndGetInfoGivesTheFee(string amount, string fee)
    {
        var form = Edit("0.5", amount);

        var view = Render(form);
        Assert.NotNull(Get(view, "Card", "h4"));
        Assert.NotNull(Get(view, fee, "text"));
        // The typed 2.5 percent is stored as the fraction 0.025; a form built from that info shows
        // 2.5 again and returns equal info.
        Assert.Equal(new PaymentFee(Card, 0.5m, 0.025m, 10m, 100m), form.GetInfo());
        Assert.False(form.HasErrors);
        var again = new PaymentFeeConfigForm(form.GetInfo());
        Assert.Equal(2.5m, decimal.Parse(Get(Render(again), "Percent fee", "input").Value!));
        Assert.Equal(form.GetInfo(), again.GetInfo());
    }

    [Fact]
    public void ANegativeFeeIsAnError()
    {
        var form = Edit("-1", "50");

        Assert.True(form.HasErrors);
        Assert.Contains("Must not be negative", Render(form).Texts());
    }
}
