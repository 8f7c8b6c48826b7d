/*
 * Tracks which cash register this client uses by storing an ID and resolving it against a shared
 * projection on each access. With one register, that register counts as selected; with several, a
 * dropdown lets the user choose one and announces the choice on the application bus.
 */
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;

namespace ALBELOR.ContextComponents.Shop.UI.Controller {

  public class CashRegisterModule {

    private readonly ISessionInfo SessionInfo;

    private ES.AggregateID<BC.CashRegister.CashRegister> _SelectedCashRegisterID;

    public ES.AggregateID<BC.CashRegister.CashRegister> SelectedCashRegisterID {
      // Returns the resolved entry's ID rather than the stored field, so an ID not found in the
      // projection yields default.
      get => SelectedEntry?.CashRegisterID ?? default;
      private set => _SelectedCashRegisterID = value;
    }

    /// <summary>
    /// With one register and no match, SingleOrDefault returns that register; with three, the
    /// result stays default until a known ID is stored.
    /// </summary>
    public CashRegisterProjection.CashRegisterEntry SelectedEntry =>
      ES.Projection<CashRegisterProjection>.Instance[_SelectedCashRegisterID] ??
      ( NeedsSelection ? default : ES.Projection<CashRegisterProjection>.Instance.SingleOrDefault() );

    private static bool NeedsSelection =>
      ES.Projection<CashRegisterProjection>.Instance.Count > 1;

    public bool SelectionDone => !NeedsSelection || SelectedEntry != default;

    public CashRegisterModule(){}

    public CashRegisterModule( ISessionInfo sessionInfo ) {
      SessionInfo = sessionInfo;
      _SelectedCashRegisterID = ES.Projection<CashRegisterProjection>.Instance[ SessionInfo.ClientEnvironment.MachineId ];
    }

    public VNode Render() {
      if ( ES.Projection<CashRegisterProjection>.Instance.Count < 2 ) return default;
      return DropdownPickerComponent<CashRegisterProjection.CashRegisterEntry>.Use(
        trigger: SelectedEntry?.Info.Name ?? T.Select2( Tr.CashRegister ),
        entries: ES.Projection<CashRegisterProjection>.Instance.Prepend<CashRegisterProjection.CashRegisterEntry>( null ),
        renderFunction: e => DOM.Text( e == null ? Tr.NoCashRegister : e.Info.Name ),
        setEntry: entry => {
          SelectedCashRegisterID = entry?.CashRegisterID ?? default;
          // Choosing the prepended null entry only clears the local selection; no command is sent.
          if(entry != null) Application.Bus.Send( new BC.CashRegister.Command.SelectCashRegister( entry.CashRegisterID, SessionInfo?.ClientEnvironment.MachineId! ) );
        },
        placement: PopperComponent.Placement.BottomEnd
      );
    }
  }
}
