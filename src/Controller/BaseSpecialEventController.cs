/*
 * Lists special events from the SpecialEventProjection, filtered by a show-disabled toggle and a
 * search query, and opens one editing form when an event card, its copy button or the add button
 * is clicked. The CurrentForm field holds the open form; Render draws it next to the list and
 * hands it a callback that clears the field again. The nested BaseSpecialEventForm fills its edit
 * fields and sub-form lists for products, days with times, and managers from an entry. Apply then
 * rebuilds a SpecialEventInfo from them and sends an open or edit command, depending on whether
 * the entry had a default ID. Subclasses supply the concrete form, the offered languages and the
 * products allowed per event type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC.SpecialEvent.Command;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.ContextComponents.Shop.BC.SpecialEvent;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using static ALBELOR.MUI.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Controller
{
	/// <summary>
	/// Keeps the UI state that must survive between Render calls: the open form, the list query and
	/// the disabled toggle.
	/// </summary>
	public abstract class BaseSpecialEventController
	{
		/// <summary>
		/// Null means no form is shown. The card click, the copy button and the header add button
		/// set it. The close callback passed to the form's Render clears it.
		/// </summary>
		private BaseSpecialEventForm? CurrentForm;
		/// <summary>
		/// Replaced by the header search input and applied to the list in Render.
		/// </summary>
		private SearchQuery Query = SearchQuery.Empty;
		/// <summary>
		/// While false, entries with IsDisabled set are left out of the list.
		/// </summary>
		private bool ShowDisabled = false;



		/// <summary>
		/// An entry whose SpecialEventID is default makes the returned form treat itself as new, so
		/// it sends OpenSpecialEvent rather than EditSpecialEvent.
		/// </summary>
		protected abstract BaseSpecialEventForm GetSpecialEventForm(SpecialEventEntry entry);


		/// <summary>
		/// Reads all entries again on each call, then drops disabled ones unless ShowDisabled is
		/// set, then applies the query. For example, three events with one disabled, the toggle off
		/// and an empty query give two cards. The form column is null, and so absent, while
		/// CurrentForm is null.
		/// </summary>
		public VNode Render()
		{
			IEnumerable<SpecialEventEntry> specialEvents = Projection<SpecialEventProjection>.Instance.GetAllEventEntries();
			IEnumerable<SpecialEventEntry> filteredEvents = ShowDisabled ? specialEvents : specialEvents.Where(se => !se.IsDisabled);
			// An empty query leaves the list unfiltered.
			if (!Query.IsEmpty) filteredEvents = filteredEvents.Where(se => Query.Matches(se));

			return Row
			(
				Col
				(
					SpecialEventStyles.EventListContainer,
					Fragment
					(
						filteredEvents.Select(RenderSpecialEvent)
					)
				),
				CurrentForm?.Render(() => CurrentForm = null)
			);
		}

		/// <summary>
		/// Clicking the card opens a form on the stored entry. The date shown is the earliest event
		/// day after sorting by Date. With no days, FirstOrDefault gives null and the date text is
		/// null. The button picks Enable or Disable from the current IsDisabled state and sends the
		/// matching command for this entry's ID.
		/// </summary>
		private VNode RenderSpecialEvent(SpecialEventEntry entry)
		{
			return Row
			(
				SpecialEventStyles.EventOverviewCard,
				() => CurrentForm = GetSpecialEventForm(entry),
				Text(entry.Info.Title, SpecialEventStyles.Text),
				Text(entry.Info.EventDays.OrderBy(day => day.Date).FirstOrDefault()?.Date.ToShortDateString(), SpecialEventStyles.Text),
				Button
				(
					entry.IsDisabled ? T.Enable : T.Disable,
					ButtonType.Info,
					() => new CommandAction
					(
						entry.IsDisabled
						? new EnableSpecialEvent(entry.SpecialEventID)
						: new DisableSpecialEvent(entry.SpecialEventID)
					)
				),
				IconButton(IconButtonType.Copy, () => CurrentForm = GetCopy(entry))
			);
		}


		/// <summary>
		/// A copy gets a default ID, so its form counts as new and Apply sends OpenSpecialEvent
		/// under the fresh ID the form creates. SiteIdentity is cleared so the copy does not carry over
		/// the source's site identity.
		/// </summary>
		protected virtual BaseSpecialEventForm GetCopy(SpecialEventEntry entry) => GetSpecialEventForm(new SpecialEventEntry(default, entry.Info with { SiteIdentity = null }));


		/// <summary>
		/// The add button opens a form on a default-ID entry built from SpecialEventInfo.Default(),
		/// so Apply creates a new event.
		/// </summary>
		public VNode RenderHeader()
		{
			return Row
			(
				BasicStyles.AlignItemsBaseline,
				SearchInput(T.Search, Query.Query, s => Query = s),
				CheckBox(Tr.ShowDisabled, () => ShowDisabled, state => ShowDisabled = state),
				Button(T.AddEvent, ButtonType.Primary, () => CurrentForm = GetSpecialEventForm(new SpecialEventEntry(default, SpecialEventInfo.Default())), true)
			);
		}

		/// <summary>
		/// Edits a single event entry. The initial values come from the entry through lambdas, and
		/// Apply assembles the result only from the current field values.
		/// </summary>
		protected abstract class BaseSpecialEventForm : Form<SpecialEventEntry>
		{
			private readonly LanguagePicker Language;
			private readonly LocalizableStringEditField Title;
			private readonly LocalizableStringEditField EventDescription;
			private readonly BaseProductController.PriceForm RegistrationFee;
			private readonly FormList<EventProductForm> Products;
			private readonly FormList<EventDayForm> EventDays;
			private readonly EditField<int> AllowedQuantity;
			private readonly EditField<string> SiteIdentity;
			private readonly EditField<EventType> EventType;
			private readonly FormList<EventManagerForm> EventManagers;
			/// <summary>
			/// Fixed when the form is built, so repeated Apply calls on a new form reuse the same
			/// freshly created ID.
			/// </summary>
			private readonly AggregateID<SpecialEvent> SpecialEventID;
			/// <summary>
			/// Chooses between OpenSpecialEvent and EditSpecialEvent in Apply.
			/// </summary>
			private readonly bool IsNew;

			/// <summary>
			/// Search text for picking an existing event manager inside this form. It is separate
			/// from the controller's list query.
			/// </summary>
			private SearchQuery Query = SearchQuery.Empty;

			/// <summary>
			/// Read once in the constructor to build the LanguagePicker that the title, the
			/// description and every product form share.
			/// </summary>
			protected abstract IEnumerable<Languages> Languages { get; }

			public BaseSpecialEventForm(SpecialEventEntry entry) : base(entry, isDeleted: false)
			{
				// A default ID marks the entry as new. A copy from GetCopy or the header add
				// button therefore gets a newly created AggregateID here.
				IsNew = entry.SpecialEventID == default;
				SpecialEventID = IsNew ? AggregateID<SpecialEvent>.Create() : entry.SpecialEventID;

				Language = new LanguagePicker(Languages);
				Title = new LocalizableStringEditField(() => entry.Info.Title, Language, ErroneousState.NoWhiteSpaceString);
				EventDescription = new LocalizableStringEditField(() => entry.Info.EventDescription, Language);
				RegistrationFee = new BaseProductController.PriceForm(entry.Info.RegistrationFee, PriceDefinitionOverride.None);

				EventType = new EditField<EventType>(() => entry.Info.EventType);

				// Each product form gets a lambda rather than a list, so its dropdown choices
				// follow the event type currently picked in EventType, not the one the entry
				// started with.
				Products = new FormList<EventProductForm>
				(
					() => entry.Info.Products.Select(p => new EventProductForm(p, Language, () => GetProducts(EventType.Value)))
				);

				EventDays = new FormList<EventDayForm>
				(
					() => entry.Info.EventDays.Select(d => new EventDayForm(d))
				);

				// Typed text is converted with int.Parse, and no error state is given for this
				// field.
				AllowedQuantity = new EditField<int>(() => entry.Info.AllowedQuantity, int.Parse);
				SiteIdentity = new EditField<string>(() => entry.Info.SiteIdentity, s => s);

				EventManagers = new FormList<EventManagerForm>
				(
					() => entry.Info.EventManagers.Select(em => new EventManagerForm(em))
				);


				// The three sub-form lists and the price form are registered with the base Form.
				// The plain edit fields are not passed here.
				RegisterForms(EventManagers, EventDays, Products, RegistrationFee);
			}


			/// <summary>
			/// Apply is enabled only while the form reports no errors and a change. A new product
			/// row starts with a default product ID, shown as "Default", and quantity 1. A new day
			/// is set to today with one time entry holding default values. A blank manager form
			/// opens in edit mode.
			/// </summary>
			public VNode Render(Action close)
			{
				// Suggestions appear only for a non-empty query. They list projection managers
				// matching it whose email is not already among the form's managers. The check
				// compares case-insensitively against each manager form's current edited email, so
				// "A@x" hides "a@x".
				return Div
				(
					SpecialEventStyles.OuterContainer,
					Language.Render(),
					Title.Render(T.Title, style: null),
					EventDescription.RenderTextArea(T.Description),
					Div
					(
						SpecialEventStyles.FormListWrapper,
						H4(T.RegistrationFee, SpecialEventStyles.Text),
						RegistrationFee.Render()
					),
					Row
					(
						EnumPicker<BC.SpecialEvent.EventType>
						(
							EventType,
							placement: PopperComponent.Placement.right
						),
						AllowedQuantity.Render(T.AllowedQuantity, BasicStyles.W6C),
						SiteIdentity.Render(T.SiteIdentity, BasicStyles.W10C)
					),
					Div
					(
						SpecialEventStyles.FormListWrapper,
						Row
						(
							BasicStyles.AlignItemsBaseline,
							H4(T.RelatedProducts),
							IconButton
							(
								IconButtonType.Add,
								() => Products.Add
								(
									new EventProductForm
									(
										new EventProduct(default, default, 1, null, null, false),
										Language,
										() => GetProducts(EventType.Value)
									)
								)
							)
						),
						Fragment
						(
							Products.Select
							(
								p => p.Render(() => Products.Remove(p))
							)
						)
					),
					Div
					(
						SpecialEventStyles.FormListWrapper,
						Row
						(
							BasicStyles.AlignItemsBaseline,
							H4(T.EventDays),
							IconButton
							(
								IconButtonType.Add,
								() => EventDays.Add
								(
									new EventDayForm(new EventDay(Time.Today, new[] { new EventTime(default, default) }))
								)
							)
						),
						Fragment
						(
							EventDays.Select
							(
								ed => ed.Render(EventDays.Remove)
							)
						)
					),
					Div
					(
						SpecialEventStyles.FormListWrapper,
						Row
						(
							BasicStyles.AlignItemsBaseline,
							H4(T.EventManagers),
							SearchInput(T.Search, Query.Query, s => Query = s, BasicStyles.W10C),
							IconButton
							(
								IconButtonType.Add,
								() => EventManagers.Add
								(
									new EventManagerForm(new EventManager(null, null, null, null, EventNotificationType.None), true)
								)
							)
						),
						Col
						(
							Query.IsEmpty ? null : Fragment
							(	
								Projection<SpecialEventProjection>.Instance.GetEventManagers()
								.Where(em => Query.Matches(em) && !EventManagers.Any(m => string.Equals(m.GetNewEntry().EmailAddress, em.EmailAddress, StringComparison.OrdinalIgnoreCase)))
								.Select(RenderEventManagerOverview)
							)
						),
						Fragment
						(
							EventManagers.Select
							(
								ev => ev.Render(EventManagers.Remove)
							)
						)
					),
					Button
					(
						T.Apply,
						ButtonType.Primary,
						() => Apply(close),
						!HasErrors && HasChanged
					),
					Button
					(
						T.Close,
						ButtonType.Primary,
						close
					)
				);
			}


			/// <summary>
			/// Clicking a suggestion adds it as a manager form in edit mode and resets the query,
			/// which hides the suggestion list.
			/// </summary>
			private VNode RenderEventManagerOverview(IEventManager manager)
			{
				return Row
				(
					BasicStyles.SelectableCardChild,
					() =>
					{
						EventManagers.Add(new EventManagerForm(EventManager.FromIEventManager(manager), true));
						Query = SearchQuery.Empty;
					},
					Text(manager.FirstName, SpecialEventStyles.Text),
					Text(manager.LastName)
				);
			}


			/// <summary>
			/// Both commands carry the SpecialEventInfo rebuilt from the fields at click time and
			/// the close callback.
			/// </summary>
			private CommandAction Apply(Action close)
			{
				if (IsNew) return new CommandAction(new OpenSpecialEvent(SpecialEventID, GetSpecialEventInfo()), closeForm: close);
				return new CommandAction(new EditSpecialEvent(SpecialEventID, GetSpecialEventInfo()), closeForm: close);
			}


			/// <summary>
			/// Supplies the dropdown choices for each product row, given the currently picked event
			/// type.
			/// </summary>
			public abstract IEnumerable<AggregateID<Product>> GetProducts(EventType eventType);


			/// <summary>
			/// Arguments are positional and must stay in the order of SpecialEventInfo's
			/// constructor. The list contents become arrays in their on-screen order.
			/// </summary>
			private SpecialEventInfo GetSpecialEventInfo() => new
			(
				Title.Value,
				EventDescription.Value,
				RegistrationFee.GetNewPrice(),
				Products.Select(p => p.GetNewEntry()).ToArray(),
				EventDays.Select(edf => edf.GetNewEntry()).ToArray(),
				AllowedQuantity.Value,
				SiteIdentity.Value,
				EventType.Value,
				EventManagers.Select(emf => emf.GetNewEntry()).ToArray()
			);
		}


		/// <summary>
		/// Edits one product attached to the event. The parent form owns the language picker and
		/// the product source, and both are passed in.
		/// </summary>
		private class EventProductForm : Form<EventProduct>
		{
			private readonly LanguagePicker Language;
			/// <summary>
			/// Evaluated on each Render, so the choices reflect the parent's current event type.
			/// </summary>
			private readonly Func<IEnumerable<AggregateID<Product>>> GetProducts;
			private readonly EditField<AggregateID<Product>> ProductID;
			private readonly EditField<IncludeOption> IncludeOptionField;
			private readonly EditField<int> Quantity;
			private readonly LocalizableStringEditField AlternativeTitle;
			private readonly LocalizableStringEditField AlternativeDescription;
			private readonly BoolEditField UsesFixedQuantity;

			public EventProductForm(EventProduct entry, LanguagePicker language, Func<IEnumerable<AggregateID<Product>>> getProducts) : base(entry, isDeleted: false)
			{
				Language = language;
				GetProducts = getProducts;
				ProductID = new EditField<AggregateID<Product>>(() => entry.ProductID);
				IncludeOptionField = new EditField<IncludeOption>(() => entry.IncludeOption);
				// Quantities below 1 are flagged through ErroneousState.NoLower1Number.
				Quantity = new EditField<int>(() => entry.Quantity, int.Parse, ErroneousState.NoLower1Number);
				AlternativeTitle = new LocalizableStringEditField(() => entry.AlternativeTitle, Language);
				AlternativeDescription = new LocalizableStringEditField(() => entry.AlternativeDesription, language);
				UsesFixedQuantity = new BoolEditField(() => entry.UsesFixedQuantity);
			}


			/// <summary>
			/// The dropdown's label and item texts come from GetProductTitle. Choosing an item
			/// writes it into ProductID. The remove callback from the parent removes this row.
			/// </summary>
			public VNode Render(Action remove)
			{
				return Div
				(
					SpecialEventStyles.FormListWrapperWhite,
					Row
					(
						BasicStyles.AlignItemsBaseline,
						DropdownPickerComponent<AggregateID<Product>>.Use
						(
							GetProductTitle(ProductID.Value),
							GetProducts(),
							id => Text(GetProductTitle(id)),
							id => ProductID.Value = id,
							placement: PopperComponent.Placement.right
						),
						EnumPicker<IncludeOption>
						(
							IncludeOptionField,
							placement: PopperComponent.Placement.right
						),
						Quantity.Render(T.Quantity, BasicStyles.W5C),
						IconButton(IconButtonType.Delete, remove, SpecialEventStyles.MarginLeftAuto)
					),
					UsesFixedQuantity.Render(T.UsesFixedQuantity),
					AlternativeTitle.Render(T.AlternativeTitle),
					AlternativeDescription.RenderTextArea(T.AlternativeDescription)
				);
			}


			/// <summary>
			/// Builds the product from the current field values in EventProduct's constructor
			/// order.
			/// </summary>
			public EventProduct GetNewEntry() => new
			(
				ProductID.Value,
				IncludeOptionField.Value,
				Quantity.Value,
				AlternativeTitle.Value,
				AlternativeDescription.Value,
				UsesFixedQuantity.Value
			);


			/// <summary>
			/// A default ID yields the literal "Default". Any other ID is looked up in the product
			/// catalog projection, and the result is null when the product or its info is missing.
			/// </summary>
			internal static string? GetProductTitle(AggregateID<Product> id) => id == default ? "Default" : (string?)Projection<ProductCatalogProjection>.Instance[id]?.Product.ProductInfo?.Title;
		}


		/// <summary>
		/// Edits a single event day with its own nested list of start times.
		/// </summary>
		private class EventDayForm : Form<EventDay>
		{
			private readonly DateEditField Date;
			private readonly FormList<EventTimeForm> EventTimes;

			public EventDayForm(EventDay entry) : base(entry, isDeleted: false)
			{
				Date = new DateEditField(() => entry.Date);
				EventTimes = new FormList<EventTimeForm>
				(
					() => entry.EventTimes.Select(et => new EventTimeForm(et))
				);

				// Registers the times list with the base Form, just as the event form registers
				// its lists.
				RegisterForms(EventTimes);
			}


			/// <summary>
			/// Passes itself to the parent's remove action, which is EventDays.Remove in the event
			/// form.
			/// </summary>
			public VNode Render(Action<EventDayForm> remove)
			{
				return Row
				(
					SpecialEventStyles.FormListWrapperWhite,
					Col
					(
						Date.Render(Tr.Date),
						Row
						(
							BasicStyles.AlignItemsBaseline,
							H4(T.EventTimes),
							IconButton
							(
								IconButtonType.Add,
								() => EventTimes.Add(new EventTimeForm(new EventTime(default, default)))
							)
						),
						Fragment
						(
							EventTimes.Select(etf => etf.Render(EventTimes.Remove))
						)
					),
					Col
					(
						SpecialEventStyles.MarginLeftAuto,
						IconButton(IconButtonType.Delete, () => remove(this))
					)
				);
			}


			/// <summary>
			/// Collects the date and the times in their on-screen order.
			/// </summary>
			public EventDay GetNewEntry() => new
			(
				Date.Value,
				EventTimes.Select(et => et.GetNewEntry()).ToArray()
			);
		}

		/// <summary>
		/// Edits a single start time and duration pair.
		/// </summary>
		private class EventTimeForm : Form<EventTime>
		{
			private readonly TimeEditField Start;
			private readonly TimeSpanEditField Duration;

			public EventTimeForm(EventTime entry) : base(entry, isDeleted: false)
			{
				Start = new TimeEditField(() => entry.Start);
				Duration = new TimeSpanEditField(() => entry.Duration);
			}


			/// <summary>
			/// Passes itself to the day form's EventTimes.Remove.
			/// </summary>
			public VNode Render(Action<EventTimeForm> remove)
			{
				return Row
				(
					BasicStyles.AlignItemsBaseline,
					Start.Render(T.Start),
					Duration.Render(T.Duration),
					IconButton(IconButtonType.Delete, () => remove(this))
				);
			}

			public EventTime GetNewEntry() => new(Start.Value, Duration.Value);
		}

		/// <summary>
		/// Edits a single event manager, either as a compact card or with an expanded edit panel.
		/// </summary>
		private class EventManagerForm : Form<EventManager>
		{
			private readonly EditField<string> FirstName;
			private readonly EditField<string> LastName;
			private readonly EditField<string> Email;
			private readonly EditField<string> PhoneNumber;
			private readonly EditField<EventNotificationType> NotificationType;

			/// <summary>
			/// Starts true for blank or picked managers and false for those loaded with the entry.
			/// The edit button sets it, and the panel's close button clears it.
			/// </summary>
			private bool ShowEdit;

			public EventManagerForm(EventManager entry, bool showEdit = false) : base(entry, isDeleted: false)
			{
				ShowEdit = showEdit;
				// First name, last name, email and phone number are each flagged when empty or
				// whitespace.
				FirstName = new EditField<string>(() => entry.FirstName, s => s, ErroneousState.NoWhiteSpaceString);
				LastName = new EditField<string>(() => entry.LastName, s => s, ErroneousState.NoWhiteSpaceString);
				Email = new EditField<string>(() => entry.EmailAddress, s => s, ErroneousState.NoWhiteSpaceString);
				PhoneNumber = new EditField<string>(() => entry.PhoneNumber, s => s, ErroneousState.NoWhiteSpaceString);
				NotificationType = new EditField<EventNotificationType>(() => entry.EventNotificationType);
			}


			/// <summary>
			/// The edit panel appears below the card only while ShowEdit is true.
			/// </summary>
			public VNode Render(Action<EventManagerForm> remove)
			{
				return Div
				(
					SpecialEventStyles.FormListWrapperWhite,
					RenderCard(remove),
					ShowEdit ? RenderEdit() : null
				);
			}


			private VNode RenderCard(Action<EventManagerForm> remove)
			{
				// EventNotificationType.None and any value not listed get an empty label.
				string notificationType = NotificationType.Value switch
				{
					EventNotificationType.Email => "Email",
					EventNotificationType.Sms => "SMS",
					EventNotificationType.Both => "Email & SMS",
					_ => ""
				};

				// The auto margin always goes to whichever button is rightmost. With the panel
				// closed it is the edit button. With it open the edit button is hidden, so the
				// delete button takes the margin.
				ALBELOR.UI.React.Style? marginLeft = ShowEdit ? null : SpecialEventStyles.MarginLeftAuto;
				ALBELOR.UI.React.Style? marginRight = ShowEdit ? SpecialEventStyles.MarginLeftAuto : null;

				return Row
				(
					Text(FirstName.Value + " " + LastName.Value, SpecialEventStyles.Text & BasicStyles.W10C),
					Text(notificationType),
					ShowEdit ? null : IconButton(IconButtonType.Edit, () => ShowEdit = true, marginLeft),
					IconButton(IconButtonType.Delete, () => remove(this), marginRight)
				);
			}

			/// <summary>
			/// Close stays disabled while this form reports errors, such as any blank name, email
			/// or phone field.
			/// </summary>
			private VNode RenderEdit()
			{
				return Div
				(
					Row
					(
						FirstName.Render(T.FirstName, BasicStyles.W10C),
						LastName.Render(T.LastName, BasicStyles.W10C)
					),
					Row
					(
						Email.Render(T.Email, BasicStyles.W10C),
						PhoneNumber.Render(T.PhoneNumber, BasicStyles.W10C)
					),
					EnumPicker<EventNotificationType>
					(
						NotificationType,
						placement: PopperComponent.Placement.right
					),
					Button
					(
						T.Close,
						ButtonType.Primary,
						() => ShowEdit = false,
						!HasErrors
					)
				);
			}


			/// <summary>
			/// Builds the manager from the current field values in EventManager's constructor
			/// order.
			/// </summary>
			public EventManager GetNewEntry() => new
			(
				FirstName.Value,
				LastName.Value,
				Email.Value,
				PhoneNumber.Value,
				NotificationType.Value
			);
		}


	}
}
