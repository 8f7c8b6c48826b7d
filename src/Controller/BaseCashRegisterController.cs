/*
 * Lists cash registers with their card readers and lets a user add, edit and remove them. Each
 * register from the projection shows as a card, unless an edit form for its ID is held in
 * ActiveForms. Forms for registers not yet created live in NewForms and carry a default ID. That
 * default ID decides both which collection a form is removed from and whether Apply registers a
 * new register or changes an existing one. Derived classes render a card reader and the picker
 * used to choose one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.CashRegister.Command;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Form;
using ALBELOR.UI.React;
using static ALBELOR.MUI.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public abstract class BaseCashRegisterController
{
  /// <summary>
  /// Once an ID is added here, its card is replaced by the form, so the edit icon is not shown and
  /// cannot add the same ID twice.
  /// </summary>
  private readonly Dictionary<AggregateID<CashRegister>, CashRegisterForm> ActiveForms = [];
  /// <summary>
  /// All new forms share the default ID, so they are kept in a list and removed by reference.
  /// </summary>
  private readonly List<CashRegisterForm>                                  NewForms     = [];

  public VNode Render() => Div(Fragment(ES.Projection<CashRegisterProjection>.Instance.Select(RenderForm)),
                               Fragment(NewForms.Select(f => f.Render())),
                               Button(T.Add2(Tr.CashRegister), ButtonType.Action, () => NewForms.Add(new CashRegisterForm(this, default))));

  private VNode RenderForm(CashRegisterProjection.CashRegisterEntry entry)
  {
    // An open edit form takes the place of the read-only card.
    if (ActiveForms.TryGetValue(entry.CashRegisterID, out var form)) return form.Render();

    return Div(CashRegisterStyles.RenderCashRegisterCard,
               Row(BasicStyles.AlignItemsBaseline, H4(entry.Info.Name, CashRegisterStyles.TitleText),
                   IconButton(IconButtonType.EditEdge, () => ActiveForms.Add(entry.CashRegisterID, new CashRegisterForm(this, entry.CashRegisterID, entry.Info)), CashRegisterStyles.EditIconWrapper)),
               Fragment(entry.Info.CardReaderIDs.Select(t => Div(CashRegisterStyles.CardReaderText, RenderCardReader(t)))));
  }

  protected abstract VNode RenderCardReaderSelection(EditField<Guid> cardReaderIDs);
  protected abstract VNode RenderCardReader(Guid         cardReaderID);

  private class CashRegisterForm : Form
  {
    private readonly BaseCashRegisterController      Controller;
    private readonly EditField<string>               Name;
    private readonly EditFieldList<EditField<Guid>>  CardReaderIDs;
    public           AggregateID<CashRegister>       CashRegisterID { get; }

    /// <summary>
    /// A new register starts with a null name and no card readers.
    /// </summary>
    public CashRegisterForm(BaseCashRegisterController controller, AggregateID<CashRegister> cashRegisterID) : this(controller, cashRegisterID, new CashRegisterInfo(null, []))
    {
    }

    public CashRegisterForm(BaseCashRegisterController controller, AggregateID<CashRegister> cashRegisterID, CashRegisterInfo info) : base(false)
    {
      Controller         = controller;
      CashRegisterID     = cashRegisterID;
      Name            = new EditField<string>(() => info.Name, s => s, ErroneousState.NoWhiteSpaceString);
      // Each reader field is checked by CheckCardReaderID. The list is passed to RegisterForms.
      CardReaderIDs = new EditFieldList<EditField<Guid>>(() => info.CardReaderIDs.Select(id => new EditField<Guid>(() => id, null, CheckCardReaderID)));
      RegisterForms(CardReaderIDs);
    }

    private ErroneousState CheckCardReaderID(Guid cardReaderID)
    {
      // An unselected reader (Guid.Empty) is an error, so a row added with the add button must be
      // picked before Apply sends anything.
      if (cardReaderID == default) return new ErroneousState(true, T.Select2(Tr.CardReader));

      return ErroneousState.False;
    }

    public VNode Render()
      => Div(BasicStyles.CardChild,
             Row(Name.Render(T.Name), Button(T.Add2(Tr.CardReader), ButtonType.Action, () => CardReaderIDs.Add(new EditField<Guid>(() => default, null, CheckCardReaderID))), Button(T.Cancel, ButtonType.Raised, RemoveForm),
                 RenderRemoveButton(), Button(T.Apply, action: Apply)),
             Div(CashRegisterStyles.RegisterContainer,
                 CardReaderIDs.Select(t => Col(CashRegisterStyles.SingleRegisterColumn,
                                               Row(CashRegisterStyles.SingleRegisterRow,
                                                   Controller.RenderCardReaderSelection(t),
                                                   IconButton(IconButtonType.Delete, () => CardReaderIDs.Remove(t), CashRegisterStyles.RegisterTrashIconWrapper)),
                                               Text(t.ErrorText, BasicStyles.DangerText)))));

    public VNode RenderRemoveButton()
    {
      var btn = Button(T.Remove, ButtonType.Icon);

      // A form for a register not yet created just closes locally. For an existing register, a
      // removal command is sent and then the form closes.
      if (CashRegisterID == default) btn.OnClick = RemoveForm;
      else btn.OnClick                           = () => new CommandAction(new RemoveCashRegister(CashRegisterID), closeForm: RemoveForm);

      return btn;
    }

    public CommandAction? Apply()
    {
      // Returns no action when any field is invalid or nothing was edited.
      if (HasErrors || !HasChanged) return null;

      // Reader IDs are copied in the order the rows appear.
      var info = new CashRegisterInfo(Name.Value, [..CardReaderIDs.Select(f => f.Value)]);

      ICommand cmd;
      // A new register gets its ID only here, when it is applied.
      if (CashRegisterID == default) cmd = new RegisterCashRegister(AggregateID<CashRegister>.Create(), info);
      else cmd                           = new ChangeCashRegister(CashRegisterID, info);

      return new CommandAction(cmd, closeForm: RemoveForm);
    }

    private void RemoveForm() => Controller.RemoveForm(this);
  }

  private void RemoveForm(CashRegisterForm form)
  {
    // The default-ID check picks the collection the form was stored in.
    if (form.CashRegisterID == default) NewForms.Remove(form);
    else ActiveForms.Remove(form.CashRegisterID);
  }
}
