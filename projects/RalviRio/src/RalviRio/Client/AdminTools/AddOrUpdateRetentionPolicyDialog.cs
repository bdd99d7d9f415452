/*
 * Runs a modal WinForms dialog that creates, edits or just displays one RetentionPolicy. The
 * static ShowDialog builds the dialog through the private constructor. The constructor copies the
 * archive lists out of the policy, loads every control in InitializeUI, then sets the OK button
 * state in UpdateVariableUiItems. While the user edits, text and combo events rerun
 * UpdateVariableUiItems, and the archive lists are handed to ArchivesSelectionDialog to change. On
 * OK, btnOk_Click validates the query fields and the period. If anything fails it keeps the dialog
 * open and marks the failing fields; otherwise WriteRetentionPolicy copies the control values into
 * the policy object that ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools {
	/// <summary>
	/// Modal editor for a single retention policy. Its help topic comes from the attribute, and its
	/// only public entry point is the static ShowDialog.
	/// </summary>
	[HelpTopic ("comp_retention")]
	public class AddOrUpdateRetentionPolicyDialog : MSForm {
		/// <summary>
		/// Combo index i of msCmbDateInterval stands for DateIntervalFilter[i]. InitializeUI fills
		/// the combo from this array, and btnOk_Click and WriteRetentionPolicy index back into it,
		/// so the order here is the order shown and the mapping used.
		/// </summary>
		private static readonly DateInterval[] DateIntervalFilter = new[] {
			DateInterval.Day,
			DateInterval.Week,
			DateInterval.Month,
			DateInterval.Year,
		};

		/// <summary>
		/// Same index mapping as DateIntervalFilter, for msCmbReferenceDate. UpdateVariableUiItems
		/// compares the selected entry with MessageDate to show or hide the warning.
		/// </summary>
		private static readonly RetentionDateType[] ReferenceDateTypes = new[] {
			RetentionDateType.ArchiveDate,
			RetentionDateType.MessageDate
		};

		/// <summary>
		/// Chosen once in the constructor from whether a policy was passed and whether the dialog
		/// is read-only, then shown both as the window caption and as the large heading label.
		/// </summary>
		private readonly string dialogTitle;

		/// <summary>
		/// Either the caller's policy or a new one. WriteRetentionPolicy writes into this same
		/// instance, so an edited policy is changed in place and ShowDialog returns that same
		/// object.
		/// </summary>
		private readonly RetentionPolicy retentionPolicy;
		/// <summary>
		/// Set before InitializeUI runs, because MakeReadOnly, btnOk_Click, the Shown handler and
		/// the archive selection dialog all branch on it.
		/// </summary>
		private readonly bool readOnly;
		/// <summary>
		/// A working list built with ToList from the policy's arrays. ArchivesSelectionDialog
		/// receives it and may change it. It goes back into the policy only when
		/// WriteRetentionPolicy runs; an empty list is stored as null.
		/// </summary>
		private readonly List<string> includedArchives;
		/// <summary>
		/// Excluded counterpart of includedArchives, with the same ownership and the same rule that
		/// empty is written back as null.
		/// </summary>
		private readonly List<string> excludedArchives;
		/// <summary>
		/// A separate copy of the archive names the policy held when the dialog opened. It takes
		/// the included list if that has entries, otherwise the excluded list. Later changes to the
		/// working lists do not alter it; it is passed to ArchivesSelectionDialog as is.
		/// </summary>
		private readonly List<string> archivesMaybeNotInBackend;

		/// <summary>
		/// Owns the localizer (created with this container) and is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private MSLabel lblName;
		private MSTextBox edtRetentionPolicyName;
		private MSTextBox edtSearchQuery;
		private RadioButton rdbAllMessages;
		private RadioButton rdbOnlySomeMessages;
		private MSLabel lblSearchFor;
		private MSCheckBox chkQuerySubject;
		private MSCheckBox chkQueryAttachmentContents;
		private MSCheckBox chkQueryMessageBody;
		private MSCheckBox chkQueryAttachmentFileName;
		private GroupLabel grpTask;
		private PictureBox picture;
		private MSLabel lblDialogTitle;
		private MSLabel lblSearchIn;
		private GroupLabel grpRetentionPeriodLabel;
		private MSLabel lblRetentionPolicyDescription;
		private MSComboBox msCmbDateInterval;
		private GroupLabel groupLabel2;
		private MSCheckBox chkPolicyAutomaticDelete;
		private MSButton btnHelp;
		private MSButton btnOk;
		private MSButton btnCancel;
		private MSTextBox edtRetentionPolicyPeriod;
		private FormLocalizer localizer;
		private MSLabel lblToBccCCC;
		private MSLabel lblFrom;
		private MSTextBox edtSearchFrom;
		private MSTextBox edtSearchToCcBcc;
		private Button btnArchiveSelectionSettings;
		private MSLabel lbArchives;
		private MSTextBox edtArchives;
		private MSLabel lblReferenceDate;
		private MSComboBox msCmbReferenceDate;
		private MessageBoxControl msgMessageDateWarning;


		/// <summary>
		/// Exists only for the forms designer and the UI self test. Any other call throws
		/// InvalidOperationException, because this constructor never sets a policy, the archive
		/// lists or the combo contents that the rest of the class relies on.
		/// </summary>
		public AddOrUpdateRetentionPolicyDialog () {
			if ( !DesignMode && !UiSelfTest.__UISelfTestContext )
				throw new InvalidOperationException();

			InitializeComponent();

			localizer.Execute( GetType().Assembly );
		}

		/// <summary>
		/// The order of steps matters. InitializeComponent wires event handlers that call
		/// UpdateVariableUiItems, and setting control values in InitializeUI fires those handlers.
		/// So the archive lists must exist before InitializeUI, and the combo boxes must be filled
		/// before the final UpdateVariableUiItems.
		/// </summary>
		private AddOrUpdateRetentionPolicyDialog ( RetentionPolicy retentionPolicy, bool readOnly ) {
			// A null policy means "new". Otherwise readOnly picks the details title over the edit
			// title.
			dialogTitle =
				retentionPolicy == null ? StringResources.RetentionPolicyNewPolicy :
				readOnly ?                StringResources.RetentionPolicyDetails :
													StringResources.RetentionPolicyEditPolicy;
			this.readOnly = readOnly;

			// Everything below reads this.retentionPolicy rather than the parameter, so a new
			// dialog works on a fresh RetentionPolicy instead of null.
			this.retentionPolicy = retentionPolicy ?? new RetentionPolicy();
			InitializeComponent();

			localizer.Execute( GetType().Assembly );

			// The null-conditional chain treats a missing SearchCriteria or a missing archive
			// array as an empty list, so later code can call Any and ToList without null checks.
			includedArchives = this.retentionPolicy.SearchCriteria?.IncludedArchives?.ToList() ?? new List<string>();
			excludedArchives = this.retentionPolicy.SearchCriteria?.ExcludedArchives?.ToList() ?? new List<string>();
			// Example: included ["A"] with excluded ["B"] gives ["A"]; included empty with
			// excluded ["B"] gives ["B"]; both empty gives an empty list. ToList makes an
			// independent copy in each case.
			archivesMaybeNotInBackend = includedArchives.Any()
				? includedArchives.ToList()
				: excludedArchives.Any()
					? excludedArchives.ToList()
					: new List<string>();

			// Loads the policy into the controls and, in read-only mode, deactivates them.
			// Handlers fired along the way already use the archive lists built above.
			InitializeUI();

			// Final pass so the OK state, the warning visibility and the archive summary reflect
			// the loaded values.
			UpdateVariableUiItems();
		}

		/// <summary>Shows the <see cref="AddOrUpdateRetentionPolicyDialog"/>.</summary>
		/// <param name="owner">The owner window of the dialog.</param>
		/// <param name="policy">A <see cref="RetentionPolicy"/> if an existing one is to be edited, or <c>null</c> if a new one is to be created.</param>
		public static RetentionPolicy ShowDialog ( IWin32Window owner, RetentionPolicy policy, bool readOnly = false ) {
			// The using block disposes the form only after its fields have been read, so the
			// controls and the policy can still be inspected once ShowDialog returns.
			using ( var dlg = new AddOrUpdateRetentionPolicyDialog ( policy, readOnly ) ) {
				// OK comes from btnOk's designer DialogResult. btnOk_Click resets it to None when
				// validation fails, so reaching this branch means the policy was written, or that
				// the dialog is read-only.
				if ( dlg.ShowDialog ( owner ) == DialogResult.OK ) {
					// WriteRetentionPolicy only replaces SearchCriteria in "only some messages"
					// mode. Without this line, a policy switched to "all messages" would keep its
					// old criteria.
					if ( dlg.rdbAllMessages.Checked )
						dlg.retentionPolicy.SearchCriteria = null;

					if ( dlg.retentionPolicy != null )
						return dlg.retentionPolicy;
				}

				// Cancel, Escape or closing the window ends here, so callers get null and no new
				// policy.
				return null;
			}
		}

		/// <summary>
		/// Central refresh, called from the constructor, from edits to the name and period boxes,
		/// from the reference date combo and after the archive dialog. It needs msCmbReferenceDate
		/// to have a valid selection before its first call.
		/// </summary>
		private void UpdateVariableUiItems () {
			// The warning is shown only while the selected reference date maps to MessageDate.
			msgMessageDateWarning.Visible = ReferenceDateTypes[msCmbReferenceDate.SelectedIndex] == RetentionDateType.MessageDate;
			edtArchives.Text = RetentionSearchCriteria.ComposeArchiveSelectionSummary ( includedArchives, excludedArchives );
			var validName = !string.IsNullOrWhiteSpace ( edtRetentionPolicyName.Text );
			int retentionPeriod;
			// The period must parse as an int and be above zero. Example: "12" gives true; "0", ""
			// or "abc" gives false. MaxLength 4 on the box caps typed values at 9999.
			var validPeriod = int.TryParse ( edtRetentionPolicyPeriod.Text, out retentionPeriod ) && retentionPeriod > 0;

			// && binds tighter than ||, so this is (validName && validPeriod) || readOnly. In
			// read-only mode OK stays enabled because it is the only way left to close the dialog.
			btnOk.Enabled = validName && validPeriod || readOnly;
		}

		/// <summary>
		/// Used only in read-only mode. It deactivates everything, then makes OK the single visible
		/// button at the bottom right.
		/// </summary>
		private void MakeReadOnly () {
			DeactivateControls ( Controls );
			// Places OK's right edge where Help's right edge was. With designer values, Help at
			// 417 and width 80 has Right 497, so OK of width 80 moves to Left 417.
			btnOk.Left = btnHelp.Right - btnOk.Width;
			btnCancel.Visible = false;
			btnHelp.Visible = false;

			// The blanket deactivation disabled the archive button. It is turned back on when
			// Anything reports entries in either archive list, so the selection can still be
			// viewed; ArchivesSelectionDialog then receives readOnly as true.
			if ( CollectionExtensions.Anything ( includedArchives ) || CollectionExtensions.Anything ( excludedArchives ) )
				btnArchiveSelectionSettings.Enabled = true;
		}

		/// <summary>
		/// Walks the control tree depth-first. A null or empty collection ends that branch, which
		/// also ends the recursion at leaf controls.
		/// </summary>
		private void DeactivateControls ( Control.ControlCollection controls ) {
			if ( controls == null || controls.Count == 0 )
				return;

			foreach ( Control ctrl in controls ) {
				// Labels and group labels keep their normal look. OK is skipped because it must
				// stay clickable to close the dialog.
				if ( ctrl is Label || ctrl is GroupLabel || ctrl == btnOk )
					continue;

				// Text boxes become ReadOnly rather than disabled, so their contents stay readable
				// and selectable. Every other control is disabled.
				var textBox = ctrl as TextBox;
				if ( textBox != null )
					textBox.ReadOnly = true;
				else
					ctrl.Enabled = false;

				// Recurses into children too, including those of controls that were just disabled
				// or made read-only.
				DeactivateControls ( ctrl.Controls );
			}
		}

		/// <summary>
		/// btnOk has DialogResult OK, so the click closes the dialog unless this handler sets
		/// DialogResult to None. Validation must therefore finish inside this handler.
		/// </summary>
		private void btnOk_Click ( object sender, EventArgs e ) {
			// A read-only dialog closes with OK without validating or writing anything.
			if ( readOnly )
				return;

			// Despite their names, fromValidationError checks edtSearchQuery, toccValidationError
			// checks edtSearchFrom and bccValidationError checks edtSearchToCcBcc. The marking
			// code below relies on that same pairing.
			var fromValidationError = QueryValidator.ValidateQueryStringForRetentionPolicies ( edtSearchQuery.TextNormalized );
			var toccValidationError = QueryValidator.ValidateQueryStringForRetentionPolicies ( edtSearchFrom.TextNormalized );
			var bccValidationError = QueryValidator.ValidateQueryStringForRetentionPolicies ( edtSearchToCcBcc.TextNormalized );
			// The three flag sets are ORed only to build the combined message. The separate values
			// are kept so each text box can be marked on its own.
			var searchFieldsValidationError = fromValidationError | toccValidationError | bccValidationError;

			var searchQueryErrors = SearchQueryError.None;

			// Choosing archives counts as a query on its own, so it satisfies the "at least one
			// query" rule below.
			var archivesHaveBeenSelected = includedArchives.Any() || excludedArchives.Any();

			// These structural checks apply only when the policy is limited to some messages. In
			// "all messages" mode, SearchCriteria is dropped anyway.
			if ( rdbOnlySomeMessages.Checked ) {

				// SearchForIsEmpty: at least one "search in" box is ticked but there is no query
				// text to search for.
				if ( string.IsNullOrWhiteSpace ( edtSearchQuery.Text ) ) {
					if ( chkQueryAttachmentContents.Checked || chkQueryAttachmentFileName.Checked || chkQueryMessageBody.Checked || chkQuerySubject.Checked )
						searchQueryErrors |= SearchQueryError.SearchForIsEmpty;
				}
				// SearchForNoFieldsSelected is the opposite case. Example: query "invoice" with
				// all four boxes unticked sets this flag; "invoice" with Subject ticked sets
				// nothing.
				if ( !string.IsNullOrWhiteSpace ( edtSearchQuery.Text ) && !chkQueryAttachmentContents.Checked && !chkQueryAttachmentFileName.Checked && !chkQueryMessageBody.Checked && !chkQuerySubject.Checked )
					searchQueryErrors |= SearchQueryError.SearchForNoFieldsSelected;

				// NoQueryDefined: query, From and To/Cc/Bcc are all blank and no archives are
				// chosen. It can be set together with SearchForIsEmpty when a box is ticked.
				if ( string.IsNullOrWhiteSpace ( edtSearchQuery.Text ) && string.IsNullOrWhiteSpace ( edtSearchFrom.Text ) && string.IsNullOrWhiteSpace ( edtSearchToCcBcc.Text ) && !archivesHaveBeenSelected )
					searchQueryErrors |= SearchQueryError.NoQueryDefined;
			}

			int retentionPeriod;
			var periodTooLong = false;
			// The upper limit is checked only when the Year interval is selected. The same number
			// with Day, Week or Month passes. Text that does not parse is not flagged here, since
			// UpdateVariableUiItems already keeps OK disabled for it.
			if ( int.TryParse ( edtRetentionPolicyPeriod.Text, out retentionPeriod ) && DateIntervalFilter[msCmbDateInterval.SelectedIndex] == DateInterval.Year && retentionPeriod > RetentionPolicy.MaximumYears )
				periodTooLong = true;

			// On any failure, each relevant field is marked valid or invalid, the dialog is kept
			// open and one combined message is shown. Otherwise the controls are written into the
			// policy.
			if ( searchFieldsValidationError != 0 || searchQueryErrors != SearchQueryError.None || periodTooLong ) {
				// The query box is marked valid when its own validation passed and FlagsHelper.In
				// accepts the query errors against None and SearchForNoFieldsSelected. The "no
				// fields selected" case concerns the checkboxes rather than the text.
				ImageListFactory.Validate ( fromValidationError == 0 && FlagsHelper.In ( searchQueryErrors, SearchQueryError.None, SearchQueryError.SearchForNoFieldsSelected ), edtSearchQuery );
				// From and To/Cc/Bcc are marked invalid for their own validation errors, or when
				// no query at all was defined.
				ImageListFactory.Validate ( toccValidationError == 0 && !FlagsHelper.IsSet ( searchQueryErrors, SearchQueryError.NoQueryDefined ), edtSearchFrom );
				ImageListFactory.Validate ( bccValidationError == 0 && !FlagsHelper.IsSet ( searchQueryErrors, SearchQueryError.NoQueryDefined ), edtSearchToCcBcc );
				ImageListFactory.Validate ( !periodTooLong, edtRetentionPolicyPeriod );
				// Archives are marked only in the "no query at all" case. Archive selection has no
				// other rule here.
				ImageListFactory.Validate ( archivesHaveBeenSelected || !FlagsHelper.IsSet ( searchQueryErrors, SearchQueryError.NoQueryDefined ), edtArchives );
				// Cancels the close that btnOk's DialogResult would otherwise cause.
				DialogResult = DialogResult.None;
				MessageReporter.Error ( this, BuildErrorText ( searchFieldsValidationError, searchQueryErrors, periodTooLong ) );
			}
			else
				WriteRetentionPolicy();
		}

		/// <summary>
		/// Builds one message: a header, then one line per problem. Because the header ends with a
		/// newline and the join separator is newline plus bullet, the result is header, blank line,
		/// then "• A", "• B" and so on.
		/// </summary>
		private string BuildErrorText ( QueryValidator.QueryValidationFlags validationErrors,
										SearchQueryError searchQueryErrors,
										bool periodError ) {
			var errorLines = new List<string>
				{
					StringResources.RetentionPolicySearchQueryInvalidBegin + Environment.NewLine
				};

			// Each query validation flag adds its own line, in the fixed order checked below.
			if ( FlagsHelper.IsSet ( validationErrors, QueryValidator.QueryValidationFlags.ContainsIgnoredTerm ) )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDueToInvalidTerm );

			if ( FlagsHelper.IsSet ( validationErrors, QueryValidator.QueryValidationFlags.ContainsExclusions ) )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDueToExclusions );

			if ( FlagsHelper.IsSet ( validationErrors, QueryValidator.QueryValidationFlags.ContainsFields ) )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDueToFields );

			if ( FlagsHelper.IsSet ( validationErrors, QueryValidator.QueryValidationFlags.ContainsPhraseWithWildcards ) )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDueToPhraseWithWildcards );

			if ( FlagsHelper.IsSet ( validationErrors, QueryValidator.QueryValidationFlags.ContainsTermWithMultiCharWildcards ) )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDueToTermWithMultiCharWildcards );

			if ( FlagsHelper.IsSet ( validationErrors, QueryValidator.QueryValidationFlags.ContainsOpenPhrase ) )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDueToOpenPhrase );

			// All OR-list related flags are folded into one mask, so any of them yields a single
			// shared line instead of one per flag.
			const QueryValidator.QueryValidationFlags openOrList = QueryValidator.QueryValidationFlags.ContainsOrList | QueryValidator.QueryValidationFlags.ContainsOrListWithExclusion | QueryValidator.QueryValidationFlags.ContainsOrListWithInclusion
				| QueryValidator.QueryValidationFlags.ContainsOrListWithinOrList | QueryValidator.QueryValidationFlags.ContainsOrListOnAField | QueryValidator.QueryValidationFlags.ContainsOpenOrList;

			// Nonzero after masking means at least one OR-list flag was set.
			if ( (validationErrors & openOrList) > 0 )
				errorLines.Add ( StringResources.RetentionPolicySearchQueryInvalidDuetoContainedOrList );

			// When no query is defined at all, the more specific "search for" messages are left
			// out. SearchForIsEmpty can be set at the same time, and repeating it would be
			// redundant.
			if ( FlagsHelper.IsSet ( searchQueryErrors, SearchQueryError.NoQueryDefined ) ) {
				errorLines.Add ( StringResources.RetentionPolicyAtLeastOneQueryMustBeDefined );
			}
			else {
				if ( FlagsHelper.IsSet ( searchQueryErrors, SearchQueryError.SearchForIsEmpty ) )
					errorLines.Add ( StringResources.RetentionPolicySearchForEmpty ( lblSearchFor.Text ) );

				if ( FlagsHelper.IsSet ( searchQueryErrors, SearchQueryError.SearchForNoFieldsSelected ) )
					errorLines.Add ( StringResources.RetentionPolicySearchInNotSelected ( lblSearchIn.Text ) );
			}

			if ( periodError )
				errorLines.Add ( StringResources.RetentionPolicyPeriodTooLong ( RetentionPolicy.MaximumYears ) );

			// Environment.NewLine is read at run time, which is why the separator is built with
			// interpolation here.
			return String.Join ( $"{Environment.NewLine}• ", errorLines );
		}

		/// <summary>
		/// Powers of two let btnOk_Click OR several errors into one value and test them separately
		/// with FlagsHelper.
		/// </summary>
		[Flags]
		private enum SearchQueryError {
			None = 0,
			SearchForIsEmpty = 1,
			SearchForNoFieldsSelected = 2,
			NoQueryDefined = 4
		}

		/// <summary>
		/// CheckedChanged also fires when a button is unchecked, so each radio handler acts only on
		/// becoming checked and leaves the other state to its partner.
		/// </summary>
		private void rdbAllMessages_CheckedChanged ( object sender, EventArgs e ) {
			if ( !rdbAllMessages.Checked )
				return;

			// Clears any earlier error marks, since these fields no longer take part in
			// validation.
			ImageListFactory.Validate ( true, edtSearchFrom );
			ImageListFactory.Validate ( true, edtSearchToCcBcc );
			ImageListFactory.Validate ( true, edtSearchQuery );
			ImageListFactory.Validate ( true, edtArchives );
			// Clears the three query texts. The archive lists themselves are kept, so switching
			// back to "only some messages" still shows the earlier selection.
			edtSearchFrom.Text =
			edtSearchQuery.Text =
			edtSearchToCcBcc.Text = string.Empty;
			edtArchives.Text = RetentionSearchCriteria.ComposeArchiveSelectionSummary ( includedArchives, excludedArchives );
			// false also unticks all four "search in" boxes, besides disabling them.
			UpdateSearchQueryControls ( false );
		}

		private void rdbOnlySomeMessages_CheckedChanged ( object sender, EventArgs e ) {
			if ( !rdbOnlySomeMessages.Checked )
				return;

			UpdateSearchQueryControls ( true );
		}

		/// <summary>
		/// true enables the search controls and leaves the current ticks as they are. false unticks
		/// the four boxes and disables everything.
		/// </summary>
		private void UpdateSearchQueryControls ( bool state ) {
			if ( !state ) {
				chkQueryAttachmentFileName.Checked =
				chkQueryAttachmentContents.Checked =
				chkQuerySubject.Checked =
				chkQueryMessageBody.Checked = false;
			}

			// edtArchives is not in this chain. The designer disables it permanently, and it only
			// shows the summary text set from code.
			edtSearchFrom.Enabled =
			edtSearchQuery.Enabled =
			edtSearchToCcBcc.Enabled =
			chkQueryAttachmentFileName.Enabled =
			chkQueryAttachmentContents.Enabled =
			chkQueryMessageBody.Enabled =
			chkQuerySubject.Enabled =
			lblSearchFor.Enabled =
			lblSearchIn.Enabled =
			lblFrom.Enabled =
			lblToBccCCC.Enabled =
			lbArchives.Enabled =
			btnArchiveSelectionSettings.Enabled = state;
		}

		/// <summary>
		/// Key filtering for the period box is left to ForceNumericKeyPress. UpdateVariableUiItems
		/// still parses the text with TryParse before enabling OK.
		/// </summary>
		private void edtRetentionPolicyPeriod_KeyPress ( object sender, KeyPressEventArgs e ) {
			ImageListFactory.ForceNumericKeyPress ( e );
		}

		/// <summary>
		/// Shared TextChanged handler for the name and period boxes; the designer wires it up.
		/// </summary>
		private void text_Changed ( object sender, EventArgs e ) => UpdateVariableUiItems();

		/// <summary>
		/// Replaces the items and selects the first, so items must not be empty. For
		/// msCmbReferenceDate, that selection already fires its SelectedIndexChanged handler and so
		/// runs UpdateVariableUiItems.
		/// </summary>
		private static void FillCombobox ( ComboBox cb, IEnumerable<string> items ) {
			cb.Items.Clear();
			cb.Items.AddRange ( items.ToArray() );
			cb.SelectedIndex = 0;
		}

		private void InitializeUI () {
			// The caption and the heading show the same text chosen in the constructor.
			Text = dialogTitle;
			lblDialogTitle.Text = dialogTitle;
			// Display texts are produced per array entry in array order, which keeps combo index i
			// paired with DateIntervalFilter[i].
			FillCombobox ( msCmbDateInterval, DateIntervalFilter.Select ( item => DateIntervalFormatter.Format ( item, -1 ) ) );
			FillCombobox ( msCmbReferenceDate, ReferenceDateTypes.Select ( ReferenceDateTranslator.Translate ) );

			edtRetentionPolicyName.Text = retentionPolicy.Name;
			// Both buttons start unchecked from the designer. Checking "all messages" runs its
			// handler, which clears and disables the search fields. Checking the other button
			// enables them.
			rdbAllMessages.Checked = retentionPolicy.SearchCriteria == null;
			rdbOnlySomeMessages.Checked = !rdbAllMessages.Checked;

			// The criteria values are filled only after the radio setup, so the clearing done by
			// the "all messages" handler cannot overwrite them.
			if ( retentionPolicy.SearchCriteria != null ) {
				edtSearchFrom.Text = retentionPolicy.SearchCriteria.From;
				edtSearchToCcBcc.Text = retentionPolicy.SearchCriteria.To;
				edtSearchQuery.Text = retentionPolicy.SearchCriteria.Query;
				chkQuerySubject.Checked = retentionPolicy.SearchCriteria.QuerySubject;
				chkQueryAttachmentContents.Checked = retentionPolicy.SearchCriteria.QueryAttachmentContents;
				chkQueryAttachmentFileName.Checked = retentionPolicy.SearchCriteria.QueryAttachments;
				chkQueryMessageBody.Checked = retentionPolicy.SearchCriteria.QueryMessageBody;
			}
			// A period of 0 is shown as an empty box, so a new policy starts with OK disabled
			// until a positive number is typed.
			edtRetentionPolicyPeriod.Text = retentionPolicy.Period == 0 ? "" : retentionPolicy.Period.ToString ();
			chkPolicyAutomaticDelete.Checked = retentionPolicy.Delete;
			// Math.Max turns any negative IndexOf result into 0. An interval not in
			// DateIntervalFilter is therefore shown as the first entry, Day.
			msCmbDateInterval.SelectedIndex = Math.Max ( ArrayHelper.IndexOf ( DateIntervalFilter, retentionPolicy.PeriodInterval ), 0 );

			// A null ReferenceDateType is looked up as the enum's default value through
			// GetValueOrDefault.
			msCmbReferenceDate.SelectedIndex = ArrayHelper.IndexOf ( ReferenceDateTypes, retentionPolicy.ReferenceDateType.GetValueOrDefault () );

			// Applied last, after all values are loaded, so MakeReadOnly sees the final archive
			// lists and its control changes are not undone.
			if ( readOnly )
				MakeReadOnly ();
		}

		/// <summary>
		/// Runs only after validation passed. It writes into the existing policy instance rather
		/// than creating a new one.
		/// </summary>
		private void WriteRetentionPolicy () {
			retentionPolicy.Name = edtRetentionPolicyName.Text.Trim ();
			// A new criteria object replaces the old one only in "only some messages" mode.
			// ShowDialog clears it for the other mode. Empty archive lists become null, which the
			// constructor reads back as empty.
			if ( rdbOnlySomeMessages.Checked )
				retentionPolicy.SearchCriteria = new RetentionSearchCriteria {
					From = edtSearchFrom.TextNormalized,
					To = edtSearchToCcBcc.TextNormalized,
					Query = edtSearchQuery.TextNormalized,
					QuerySubject = chkQuerySubject.Checked,
					QueryAttachmentContents = chkQueryAttachmentContents.Checked,
					QueryAttachments = chkQueryAttachmentFileName.Checked,
					QueryMessageBody = chkQueryMessageBody.Checked,
					IncludedArchives = includedArchives.Any () ? includedArchives.ToArray () : null,
					ExcludedArchives = excludedArchives.Any () ? excludedArchives.ToArray () : null
				};

			int retentionPeriod;
			// OK can only be clicked with a positive parsed period, so the guard keeps the earlier
			// Period only for text that does not parse.
			if ( int.TryParse ( edtRetentionPolicyPeriod.Text, out retentionPeriod ) )
				retentionPolicy.Period = retentionPeriod;

			// Combo indexes map back through the same arrays used to fill the combos.
			retentionPolicy.PeriodInterval = DateIntervalFilter[msCmbDateInterval.SelectedIndex];
			retentionPolicy.ReferenceDateType = ReferenceDateTypes[msCmbReferenceDate.SelectedIndex];
			retentionPolicy.Delete = chkPolicyAutomaticDelete.Checked;
		}

		private void btnHelp_Click ( object sender, EventArgs e ) {
			// Passes the form itself to the help requester, unlike the warning click below, which
			// names a fixed topic.
			HelpRequester.ProcessHelpRequest ( this );
		}

		/// <summary>
		/// In read-only mode the other inputs are disabled or read-only, so focus goes to OK, the
		/// one active button.
		/// </summary>
		private void AddOrUpdateRetentionPolicyDialog_Shown ( object sender, EventArgs e ) {
			if ( readOnly )
				btnOk.Focus();
		}

		/// <summary>
		/// The archive dialog works directly on the shared lists. When it returns true, the refresh
		/// rebuilds the summary text from them.
		/// </summary>
		private void btnArchiveSelectionSettings_Click ( object sender, EventArgs e ) {
			if ( ArchivesSelectionDialog.ShowDialog ( this, includedArchives, excludedArchives, archivesMaybeNotInBackend, readOnly ) )
				UpdateVariableUiItems();
		}

		/// <summary>
		/// Changing the reference date shows or hides the message date warning.
		/// </summary>
		private void msCmbReferenceDate_SelectedIndexChanged ( object sender, EventArgs e ) {
			UpdateVariableUiItems();
		}

		private void msgMessageDateWarning_Click ( object sender, EventArgs e ) {
			// Clicking the warning opens a help topic fixed by name instead of the form's own
			// topic.
			HelpRequester.ProcessHelpRequest ( "comp_message_date" );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose ( bool disposing ) {
			// Disposing components also disposes the localizer, which was created with this
			// container.
			if ( disposing && components != null )
				components.Dispose();
			base.Dispose ( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent () {
			// The container is created first, because the localizer constructor below takes it.
			this.components = new System.ComponentModel.Container();
			this.lblName = new RalviRio.Controls.MSLabel();
			this.edtRetentionPolicyName = new RalviRio.Controls.MSTextBox();
			this.edtSearchQuery = new RalviRio.Controls.MSTextBox();
			this.rdbAllMessages = new System.Windows.Forms.RadioButton();
			this.rdbOnlySomeMessages = new System.Windows.Forms.RadioButton();
			this.lblSearchFor = new RalviRio.Controls.MSLabel();
			this.chkQuerySubject = new RalviRio.Controls.MSCheckBox();
			this.chkQueryAttachmentContents = new RalviRio.Controls.MSCheckBox();
			this.chkQueryMessageBody = new RalviRio.Controls.MSCheckBox();
			this.chkQueryAttachmentFileName = new RalviRio.Controls.MSCheckBox();
			this.grpTask = new RalviRio.Controls.GroupLabel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.lblDialogTitle = new RalviRio.Controls.MSLabel();
			this.lblSearchIn = new RalviRio.Controls.MSLabel();
			this.grpRetentionPeriodLabel = new RalviRio.Controls.GroupLabel();
			this.lblRetentionPolicyDescription = new RalviRio.Controls.MSLabel();
			this.msCmbDateInterval = new RalviRio.Controls.MSComboBox();
			this.groupLabel2 = new RalviRio.Controls.GroupLabel();
			this.chkPolicyAutomaticDelete = new RalviRio.Controls.MSCheckBox();
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.btnOk = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.edtRetentionPolicyPeriod = new RalviRio.Controls.MSTextBox();
			// Created with the components container, so Dispose releases it along with the form.
			this.localizer = new RalviRio.FormLocalizer(this.components);
			this.lblToBccCCC = new RalviRio.Controls.MSLabel();
			this.lblFrom = new RalviRio.Controls.MSLabel();
			this.edtSearchFrom = new RalviRio.Controls.MSTextBox();
			this.edtSearchToCcBcc = new RalviRio.Controls.MSTextBox();
			this.btnArchiveSelectionSettings = new System.Windows.Forms.Button();
			this.lbArchives = new RalviRio.Controls.MSLabel();
			this.edtArchives = new RalviRio.Controls.MSTextBox();
			this.lblReferenceDate = new RalviRio.Controls.MSLabel();
			this.msCmbReferenceDate = new RalviRio.Controls.MSComboBox();
			this.msgMessageDateWarning = new RalviRio.Controls.MessageBoxControl();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			// Layout is suspended while properties are set, and resumed with ResumeLayout(false)
			// plus PerformLayout at the end.
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point(78, 74);
			this.lblName.Name = "lblName";
			this.localizer.SetPropertyName(this.lblName, "");
			// Labels carry a resource name for the localizer to use. Input boxes get an empty one
			// below, since their text comes from the policy.
			this.localizer.SetResourceName(this.lblName, "Name");
			this.lblName.Size = new System.Drawing.Size(50, 13);
			this.lblName.TabIndex = 1;
			// 
			// edtRetentionPolicyName
			// 
			this.edtRetentionPolicyName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.edtRetentionPolicyName.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtRetentionPolicyName.Location = new System.Drawing.Point(150, 71);
			this.edtRetentionPolicyName.Name = "edtRetentionPolicyName";
			this.localizer.SetPropertyName(this.edtRetentionPolicyName, "");
			this.localizer.SetResourceName(this.edtRetentionPolicyName, "");
			this.edtRetentionPolicyName.Size = new System.Drawing.Size(345, 21);
			this.edtRetentionPolicyName.TabIndex = 2;
			// Each edit to the name reruns UpdateVariableUiItems, which keeps OK disabled while
			// the name is blank.
			this.edtRetentionPolicyName.TextChanged += new System.EventHandler(this.text_Changed);
			// 
			// edtSearchQuery
			// 
			this.edtSearchQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.edtSearchQuery.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtSearchQuery.Location = new System.Drawing.Point(190, 186);
			this.edtSearchQuery.Name = "edtSearchQuery";
			this.localizer.SetPropertyName(this.edtSearchQuery, "");
			this.localizer.SetResourceName(this.edtSearchQuery, "");
			this.edtSearchQuery.Size = new System.Drawing.Size(305, 21);
			this.edtSearchQuery.TabIndex = 7;
			// 
			// rdbAllMessages
			// 
			this.rdbAllMessages.AutoSize = true;
			this.rdbAllMessages.Location = new System.Drawing.Point(80, 135);
			this.rdbAllMessages.Name = "rdbAllMessages";
			this.localizer.SetPropertyName(this.rdbAllMessages, "");
			this.localizer.SetResourceName(this.rdbAllMessages, "AllMessages");
			this.rdbAllMessages.Size = new System.Drawing.Size(99, 17);
			this.rdbAllMessages.TabIndex = 4;
			this.rdbAllMessages.TabStop = true;
			this.rdbAllMessages.UseVisualStyleBackColor = true;
			// Both radio buttons have CheckedChanged handlers that toggle the search controls. In
			// read-only mode, DeactivateControls leaves their state but disables them.
			this.rdbAllMessages.CheckedChanged += new System.EventHandler(this.rdbAllMessages_CheckedChanged);
			// 
			// rdbOnlySomeMessages
			// 
			this.rdbOnlySomeMessages.AutoSize = true;
			this.rdbOnlySomeMessages.Location = new System.Drawing.Point(80, 158);
			this.rdbOnlySomeMessages.Name = "rdbOnlySomeMessages";
			this.localizer.SetPropertyName(this.rdbOnlySomeMessages, "");
			this.localizer.SetResourceName(this.rdbOnlySomeMessages, "OnlyMessagesThatMeetCriteria ");
			this.rdbOnlySomeMessages.Size = new System.Drawing.Size(191, 17);
			this.rdbOnlySomeMessages.TabIndex = 5;
			this.rdbOnlySomeMessages.TabStop = true;
			this.rdbOnlySomeMessages.UseVisualStyleBackColor = true;
			this.rdbOnlySomeMessages.CheckedChanged += new System.EventHandler(this.rdbOnlySomeMessages_CheckedChanged);
			// 
			// lblSearchFor
			// 
			this.lblSearchFor.AutoSize = true;
			this.lblSearchFor.Location = new System.Drawing.Point(96, 189);
			this.lblSearchFor.Name = "lblSearchFor";
			this.localizer.SetPropertyName(this.lblSearchFor, "");
			this.localizer.SetResourceName(this.lblSearchFor, "SearchFor");
			this.lblSearchFor.Size = new System.Drawing.Size(72, 13);
			this.lblSearchFor.TabIndex = 6;
			// 
			// chkQuerySubject
			// 
			this.chkQuerySubject.AutoSize = true;
			this.chkQuerySubject.Location = new System.Drawing.Point(190, 216);
			this.chkQuerySubject.Name = "chkQuerySubject";
			this.localizer.SetPropertyName(this.chkQuerySubject, "");
			this.localizer.SetResourceName(this.chkQuerySubject, "Subject");
			this.chkQuerySubject.Size = new System.Drawing.Size(78, 17);
			this.chkQuerySubject.TabIndex = 9;
			this.chkQuerySubject.UseVisualStyleBackColor = true;
			// 
			// chkQueryAttachmentContents
			// 
			this.chkQueryAttachmentContents.AutoSize = true;
			this.chkQueryAttachmentContents.Location = new System.Drawing.Point(342, 216);
			this.chkQueryAttachmentContents.Name = "chkQueryAttachmentContents";
			this.localizer.SetPropertyName(this.chkQueryAttachmentContents, "");
			this.localizer.SetResourceName(this.chkQueryAttachmentContents, "AttachmentContents");
			this.chkQueryAttachmentContents.Size = new System.Drawing.Size(142, 17);
			this.chkQueryAttachmentContents.TabIndex = 10;
			this.chkQueryAttachmentContents.UseVisualStyleBackColor = true;
			// 
			// chkQueryMessageBody
			// 
			this.chkQueryMessageBody.AutoSize = true;
			this.chkQueryMessageBody.Location = new System.Drawing.Point(190, 239);
			this.chkQueryMessageBody.Name = "chkQueryMessageBody";
			this.localizer.SetPropertyName(this.chkQueryMessageBody, "");
			this.localizer.SetResourceName(this.chkQueryMessageBody, "MessageBody");
			this.chkQueryMessageBody.Size = new System.Drawing.Size(108, 17);
			this.chkQueryMessageBody.TabIndex = 11;
			this.chkQueryMessageBody.UseVisualStyleBackColor = true;
			// 
			// chkQueryAttachmentFileName
			// 
			this.chkQueryAttachmentFileName.AutoSize = true;
			this.chkQueryAttachmentFileName.Location = new System.Drawing.Point(342, 239);
			this.chkQueryAttachmentFileName.Name = "chkQueryAttachmentFileName";
			this.localizer.SetPropertyName(this.chkQueryAttachmentFileName, "");
			this.localizer.SetResourceName(this.chkQueryAttachmentFileName, "AttachmentFileName");
			this.chkQueryAttachmentFileName.Size = new System.Drawing.Size(141, 17);
			this.chkQueryAttachmentFileName.TabIndex = 12;
			this.chkQueryAttachmentFileName.UseVisualStyleBackColor = true;
			// 
			// grpTask
			// 
			this.grpTask.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.grpTask.Location = new System.Drawing.Point(77, 110);
			this.grpTask.Name = "grpTask";
			this.localizer.SetPropertyName(this.grpTask, "");
			this.localizer.SetResourceName(this.grpTask, "Scope");
			this.grpTask.Size = new System.Drawing.Size(417, 20);
			this.grpTask.TabIndex = 3;
			// 
			// picture
			// 
			this.picture.Image = global::RalviRio.Resources.Icons.SymbolParagraph48;
			this.picture.Location = new System.Drawing.Point(13, 10);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 61;
			this.picture.TabStop = false;
			// 
			// lblDialogTitle
			// 
			this.lblDialogTitle.AutoSize = true;
			this.lblDialogTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
			this.lblDialogTitle.Location = new System.Drawing.Point(75, 18);
			this.lblDialogTitle.Name = "lblDialogTitle";
			this.localizer.SetPropertyName(this.lblDialogTitle, "");
			this.localizer.SetResourceName(this.lblDialogTitle, "");
			this.lblDialogTitle.Size = new System.Drawing.Size(65, 22);
			this.lblDialogTitle.TabIndex = 0;
			// Placeholder only; InitializeUI replaces it with dialogTitle.
			this.lblDialogTitle.Text = "[Title]";
			// 
			// lblSearchIn
			// 
			this.lblSearchIn.AutoSize = true;
			this.lblSearchIn.Location = new System.Drawing.Point(96, 216);
			this.lblSearchIn.Name = "lblSearchIn";
			this.localizer.SetPropertyName(this.lblSearchIn, "");
			this.localizer.SetResourceName(this.lblSearchIn, "SearchIn");
			this.lblSearchIn.Size = new System.Drawing.Size(66, 13);
			this.lblSearchIn.TabIndex = 8;
			// 
			// grpRetentionPeriodLabel
			// 
			this.grpRetentionPeriodLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpRetentionPeriodLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.grpRetentionPeriodLabel.Location = new System.Drawing.Point(77, 366);
			this.grpRetentionPeriodLabel.Name = "grpRetentionPeriodLabel";
			this.localizer.SetPropertyName(this.grpRetentionPeriodLabel, "");
			this.localizer.SetResourceName(this.grpRetentionPeriodLabel, "RetentionPeriod");
			this.grpRetentionPeriodLabel.Size = new System.Drawing.Size(417, 20);
			this.grpRetentionPeriodLabel.TabIndex = 20;
			// 
			// lblRetentionPolicyDescription
			// 
			this.lblRetentionPolicyDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.lblRetentionPolicyDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblRetentionPolicyDescription.Location = new System.Drawing.Point(77, 390);
			this.lblRetentionPolicyDescription.Name = "lblRetentionPolicyDescription";
			this.localizer.SetPropertyName(this.lblRetentionPolicyDescription, "");
			this.localizer.SetResourceName(this.lblRetentionPolicyDescription, "RetentionPeriodDescription");
			this.lblRetentionPolicyDescription.Size = new System.Drawing.Size(404, 42);
			this.lblRetentionPolicyDescription.TabIndex = 21;
			// 
			// msCmbDateInterval
			// 
			this.msCmbDateInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.msCmbDateInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.msCmbDateInterval.FormattingEnabled = true;
			this.msCmbDateInterval.Location = new System.Drawing.Point(200, 438);
			this.msCmbDateInterval.Name = "msCmbDateInterval";
			this.localizer.SetPropertyName(this.msCmbDateInterval, "");
			this.localizer.SetResourceName(this.msCmbDateInterval, "");
			this.msCmbDateInterval.Size = new System.Drawing.Size(135, 21);
			this.msCmbDateInterval.TabIndex = 23;
			// 
			// groupLabel2
			// 
			this.groupLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.groupLabel2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupLabel2.Location = new System.Drawing.Point(77, 554);
			this.groupLabel2.Name = "groupLabel2";
			this.localizer.SetPropertyName(this.groupLabel2, "");
			this.localizer.SetResourceName(this.groupLabel2, "AutomaticDelete");
			this.groupLabel2.Size = new System.Drawing.Size(417, 20);
			this.groupLabel2.TabIndex = 27;
			// 
			// chkPolicyAutomaticDelete
			// 
			this.chkPolicyAutomaticDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkPolicyAutomaticDelete.AutoSize = true;
			this.chkPolicyAutomaticDelete.Location = new System.Drawing.Point(80, 580);
			this.chkPolicyAutomaticDelete.Name = "chkPolicyAutomaticDelete";
			this.localizer.SetPropertyName(this.chkPolicyAutomaticDelete, "");
			this.localizer.SetResourceName(this.chkPolicyAutomaticDelete, "DeleteMessageAtTheEndOfRetentionPeriod");
			this.chkPolicyAutomaticDelete.Size = new System.Drawing.Size(251, 17);
			this.chkPolicyAutomaticDelete.TabIndex = 28;
			this.chkPolicyAutomaticDelete.UseVisualStyleBackColor = true;
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(417, 614);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 31;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			// This DialogResult closes the dialog on click unless btnOk_Click resets it to None.
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(245, 614);
			this.btnOk.Name = "btnOk";
			this.localizer.SetPropertyName(this.btnOk, "");
			this.localizer.SetResourceName(this.btnOk, "OK");
			this.btnOk.Size = new System.Drawing.Size(80, 23);
			this.btnOk.TabIndex = 29;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			// Closes with Cancel, so ShowDialog returns null. It is also the form's CancelButton,
			// so Escape does the same.
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(331, 614);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 30;
			// 
			// edtRetentionPolicyPeriod
			// 
			this.edtRetentionPolicyPeriod.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.edtRetentionPolicyPeriod.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtRetentionPolicyPeriod.Location = new System.Drawing.Point(80, 438);
			// Four digits at most, so the typed period cannot exceed 9999 before the year limit in
			// btnOk_Click applies.
			this.edtRetentionPolicyPeriod.MaxLength = 4;
			this.edtRetentionPolicyPeriod.Name = "edtRetentionPolicyPeriod";
			this.localizer.SetPropertyName(this.edtRetentionPolicyPeriod, "");
			this.localizer.SetResourceName(this.edtRetentionPolicyPeriod, "");
			this.edtRetentionPolicyPeriod.Size = new System.Drawing.Size(109, 21);
			this.edtRetentionPolicyPeriod.TabIndex = 22;
			// The period box feeds both the OK enablement, through text_Changed, and the key
			// filter.
			this.edtRetentionPolicyPeriod.TextChanged += new System.EventHandler(this.text_Changed);
			this.edtRetentionPolicyPeriod.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtRetentionPolicyPeriod_KeyPress);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "AddOrUpdateRetentionPoliciesDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.RetentionPolicies.UI";
			// 
			// lblToBccCCC
			// 
			this.lblToBccCCC.AutoSize = true;
			this.lblToBccCCC.Location = new System.Drawing.Point(96, 302);
			this.lblToBccCCC.Name = "lblToBccCCC";
			this.localizer.SetPropertyName(this.lblToBccCCC, "");
			this.localizer.SetResourceName(this.lblToBccCCC, "ToCcBcc");
			this.lblToBccCCC.Size = new System.Drawing.Size(63, 13);
			this.lblToBccCCC.TabIndex = 15;
			// 
			// lblFrom
			// 
			this.lblFrom.AutoSize = true;
			this.lblFrom.Location = new System.Drawing.Point(96, 275);
			this.lblFrom.Name = "lblFrom";
			this.localizer.SetPropertyName(this.lblFrom, "");
			this.localizer.SetResourceName(this.lblFrom, "From");
			this.lblFrom.Size = new System.Drawing.Size(47, 13);
			this.lblFrom.TabIndex = 13;
			// 
			// edtSearchFrom
			// 
			this.edtSearchFrom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.edtSearchFrom.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtSearchFrom.Location = new System.Drawing.Point(190, 272);
			this.edtSearchFrom.Name = "edtSearchFrom";
			this.localizer.SetPropertyName(this.edtSearchFrom, "");
			this.localizer.SetResourceName(this.edtSearchFrom, "");
			this.edtSearchFrom.Size = new System.Drawing.Size(305, 21);
			this.edtSearchFrom.TabIndex = 14;
			// 
			// edtSearchToCcBcc
			// 
			this.edtSearchToCcBcc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.edtSearchToCcBcc.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtSearchToCcBcc.Location = new System.Drawing.Point(190, 299);
			this.edtSearchToCcBcc.Name = "edtSearchToCcBcc";
			this.localizer.SetPropertyName(this.edtSearchToCcBcc, "");
			this.localizer.SetResourceName(this.edtSearchToCcBcc, "");
			this.edtSearchToCcBcc.Size = new System.Drawing.Size(305, 21);
			this.edtSearchToCcBcc.TabIndex = 16;
			// 
			// btnArchiveSelectionSettings
			// 
			this.btnArchiveSelectionSettings.Location = new System.Drawing.Point(464, 326);
			this.btnArchiveSelectionSettings.Name = "btnArchiveSelectionSettings";
			this.localizer.SetPropertyName(this.btnArchiveSelectionSettings, "");
			this.localizer.SetResourceName(this.btnArchiveSelectionSettings, "");
			this.btnArchiveSelectionSettings.Size = new System.Drawing.Size(31, 23);
			this.btnArchiveSelectionSettings.TabIndex = 19;
			// Fixed text and no resource name, so this button is not localized.
			this.btnArchiveSelectionSettings.Text = "...";
			this.btnArchiveSelectionSettings.UseVisualStyleBackColor = true;
			this.btnArchiveSelectionSettings.Click += new System.EventHandler(this.btnArchiveSelectionSettings_Click);
			// 
			// lbArchives
			// 
			this.lbArchives.AutoSize = true;
			this.lbArchives.Location = new System.Drawing.Point(96, 331);
			this.lbArchives.Name = "lbArchives";
			this.localizer.SetPropertyName(this.lbArchives, "");
			this.localizer.SetResourceName(this.lbArchives, "Archives");
			this.lbArchives.Size = new System.Drawing.Size(64, 13);
			this.lbArchives.TabIndex = 17;
			// 
			// edtArchives
			// 
			this.edtArchives.Enabled = false;
			this.edtArchives.Location = new System.Drawing.Point(190, 327);
			this.edtArchives.Name = "edtArchives";
			this.localizer.SetPropertyName(this.edtArchives, "");
			// Both read-only and disabled. UpdateSearchQueryControls never re-enables it; only
			// code writes its text.
			this.edtArchives.ReadOnly = true;
			this.localizer.SetResourceName(this.edtArchives, "");
			this.edtArchives.Size = new System.Drawing.Size(268, 21);
			this.edtArchives.TabIndex = 18;
			// 
			// lblReferenceDate
			// 
			this.lblReferenceDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.lblReferenceDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblReferenceDate.Location = new System.Drawing.Point(77, 469);
			this.lblReferenceDate.Name = "lblReferenceDate";
			this.localizer.SetPropertyName(this.lblReferenceDate, "");
			this.localizer.SetResourceName(this.lblReferenceDate, "RetentionPeriodReferenceDate");
			this.lblReferenceDate.Size = new System.Drawing.Size(109, 17);
			this.lblReferenceDate.TabIndex = 24;
			// 
			// msCmbReferenceDate
			// 
			this.msCmbReferenceDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.msCmbReferenceDate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.msCmbReferenceDate.FormattingEnabled = true;
			this.msCmbReferenceDate.Location = new System.Drawing.Point(200, 465);
			this.msCmbReferenceDate.Name = "msCmbReferenceDate";
			this.localizer.SetPropertyName(this.msCmbReferenceDate, "");
			this.localizer.SetResourceName(this.msCmbReferenceDate, "");
			this.msCmbReferenceDate.Size = new System.Drawing.Size(135, 21);
			this.msCmbReferenceDate.TabIndex = 25;
			// Selecting a reference date, including the first selection made by FillCombobox,
			// reruns UpdateVariableUiItems.
			this.msCmbReferenceDate.SelectedIndexChanged += new System.EventHandler(this.msCmbReferenceDate_SelectedIndexChanged);
			// 
			// msgMessageDateWarning
			// 
			this.msgMessageDateWarning.Cursor = System.Windows.Forms.Cursors.Hand;
			this.msgMessageDateWarning.Location = new System.Drawing.Point(80, 492);
			this.msgMessageDateWarning.Name = "msgMessageDateWarning";
			this.localizer.SetPropertyName(this.msgMessageDateWarning, "");
			this.localizer.SetResourceName(this.msgMessageDateWarning, "MessageDateWarning");
			this.msgMessageDateWarning.Size = new System.Drawing.Size(415, 56);
			this.msgMessageDateWarning.TabIndex = 26;
			// Hidden at first; UpdateVariableUiItems decides its visibility once the combo has a
			// selection.
			this.msgMessageDateWarning.Visible = false;
			this.msgMessageDateWarning.Click += new System.EventHandler(this.msgMessageDateWarning_Click);
			// 
			// AddOrUpdateRetentionPolicyDialog
			// 
			this.AcceptButton = this.btnOk;
			// Sizes are given for 96 DPI and scaled by the DPI scaling mode set below.
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			// Escape triggers btnCancel, which closes the dialog and makes ShowDialog return null.
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(509, 648);
			// DeactivateControls walks this Controls collection in read-only mode, so every
			// control added here is deactivated apart from labels, group labels and OK.
			this.Controls.Add(this.lblToBccCCC);
			this.Controls.Add(this.msgMessageDateWarning);
			this.Controls.Add(this.msCmbReferenceDate);
			this.Controls.Add(this.lblReferenceDate);
			this.Controls.Add(this.edtArchives);
			this.Controls.Add(this.lbArchives);
			this.Controls.Add(this.btnArchiveSelectionSettings);
			this.Controls.Add(this.edtSearchFrom);
			this.Controls.Add(this.edtSearchToCcBcc);
			this.Controls.Add(this.edtRetentionPolicyPeriod);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.chkPolicyAutomaticDelete);
			this.Controls.Add(this.groupLabel2);
			this.Controls.Add(this.msCmbDateInterval);
			this.Controls.Add(this.lblRetentionPolicyDescription);
			this.Controls.Add(this.grpRetentionPeriodLabel);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.lblDialogTitle);
			this.Controls.Add(this.grpTask);
			this.Controls.Add(this.chkQueryAttachmentFileName);
			this.Controls.Add(this.chkQueryMessageBody);
			this.Controls.Add(this.chkQueryAttachmentContents);
			this.Controls.Add(this.chkQuerySubject);
			this.Controls.Add(this.rdbOnlySomeMessages);
			this.Controls.Add(this.rdbAllMessages);
			this.Controls.Add(this.edtSearchQuery);
			this.Controls.Add(this.edtRetentionPolicyName);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblSearchFor);
			this.Controls.Add(this.lblSearchIn);
			this.Controls.Add(this.lblFrom);
			// The border is fixed and maximize is off, so the designer layout and anchors stay at
			// this size.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddOrUpdateRetentionPolicyDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			// Overwritten by InitializeUI with the title chosen in the constructor.
			this.Text = "AddOrUpdateRetentionPolicyDialog";
			// The Shown handler moves focus to OK in read-only mode.
			this.Shown += new System.EventHandler(this.AddOrUpdateRetentionPolicyDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			// Applies the layout that was suspended while the controls were being configured.
			this.PerformLayout();

		}
		#endregion
	}
}
