/*
 * Shows an editable list of retention policies in a grid, with a side panel that summarizes the
 * single selected policy and a context menu for moving, toggling, cutting, copying, pasting,
 * deleting and renaming. The dialog works directly on the collection passed in, so every edit
 * changes that same instance. After each change to the collection, UpdateUI rebuilds the grid so
 * that each row's key equals the policy's index in the collection; GetSelectedRetentionPolicies
 * relies on that match. Selection changes drive grid_rowSelected, which refreshes the menu state,
 * the summary panel and the move buttons. On OK the policies are validated, and the user must
 * confirm if any policy added in this session is disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using RalviRio.Common.Dialogs;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
  [HelpTopic ("comp_retention")]
  public partial class RetentionPoliciesDialog : MSForm
  {
    /// <summary>
    /// Private clipboard format name for serialized policies. Copy writes under it, and both the
    /// paste handler and the paste menu state check for it, so all three must use the same name.
    /// </summary>
    private const string ClipboardFormatId = "RalviRioRetentionPolicyV1";
    /// <summary>
    /// Policies created or pasted while this dialog is open, minus any later deleted or cut.
    /// btnOK_Click uses it only to decide whether to ask about new disabled policies.
    /// </summary>
    private readonly List<RetentionPolicy> addedPolicies = new List<RetentionPolicy> ();
    private readonly RetentionPolicyCollection retentionPolicies;

    /// <summary>
    /// Parameterless constructor for the designer and UI self-test only; anywhere else it throws.
    /// The policy collection stays null on this path.
    /// </summary>
    public RetentionPoliciesDialog ()
    {
      if (!DesignMode && !UiSelfTest.__UISelfTestContext)
      {
        throw new InvalidOperationException ();
      }

      InitializeComponent ();
      localizer.Execute (GetType ().Assembly);
    }

    /// <summary>
    /// Builds the grid from the given collection and sets the initial context menu state. The
    /// collection is held by reference, not copied.
    /// </summary>
    public RetentionPoliciesDialog (RetentionPolicyCollection retentionPolicies)
    {
      InitializeComponent ();
      localizer.Execute (GetType ().Assembly);
      this.retentionPolicies = retentionPolicies;
      InitializeGrid ();
      UpdateUI ();
      UpdateContextMenu ();
    }

    /// <summary>
    /// Returns the same collection instance, edited in place, when the user confirms with OK;
    /// otherwise returns null. The dialog is disposed either way.
    /// </summary>
    public static RetentionPolicyCollection ShowDialog (IWin32Window owner, RetentionPolicyCollection retentionPolicies)
    {
      using (var dlg = new RetentionPoliciesDialog (retentionPolicies))
      {
        return dlg.ShowDialog (owner) == DialogResult.OK ? dlg.retentionPolicies : null;
      }
    }

    private void InitializeGrid ()
    {
      // Six widths, one per column; they match the six header titles and the six cell values that
      // UpdateUI adds per row.
      grid.ColumnWidths = "65;200;150;200;145;150";
      // Image index 0 is the delete icon and index 1 is the tick icon; UpdateUI picks between
      // these by passing 1 or 0 for each row.
      grid.SmallImageList = ImageListFactory.CreateSmallImageList (new[] { Icons.Delete16, Icons.Tick16 });
    }

    private void UpdateUI ()
    {
      // Rebuilds every row from scratch. Row keys come from the counter below, starting at 0, so
      // each key equals the policy's current position in retentionPolicies.
      grid.Rows.Clear ();
      // The grid text holds the column titles; btnCopyToClipboard_Click splits the same resource
      // on '|' to get the headers.
      grid.Text = StringResources.RetentionPolicyGridHeaderAll;

      var order = 0;
      foreach (var policy in retentionPolicies)
      {
        // The first cell is null, and the enabled state is shown only through the image index. The
        // last cell reports the Delete flag, not the Enabled flag.
        grid.Rows.Add (order++, policy.Enabled != false ? 1 : 0, 0, new[]
                                                                  {
                                                                    null,
                                                                    policy.Name,
                                                                    RetentionSearchCriteria.ComposeArchiveSelectionSummary (policy.SearchCriteria?.IncludedArchives, policy.SearchCriteria?.ExcludedArchives),
                                                                    DateIntervalFormatter.Format (policy.PeriodInterval, policy.Period),
                                                                    ReferenceDateTranslator.Translate (policy.ReferenceDateType),
                                                                    policy.Delete ? StringResources.RetentionPolicyEnabled : StringResources.RetentionPolicyDisabled
                                                                  });
      }

      grid.Populate ();

      // The side panel is refreshed only when exactly one row is selected; with zero or several
      // rows selected, it keeps its previous content.
      var selectedRetentionPolicy = GetSingleSelectedRetentionPolicy ();
      if (selectedRetentionPolicy != null)
      {
        UpdateInfoContainer (selectedRetentionPolicy);
      }
    }

    private void UpdateInfoContainer (RetentionPolicy retentionPolicy)
    {
      lblPolicyNameAsTitle.Text = retentionPolicy.Name;

      // y tracks the next free vertical position inside pnlPolicySummary. Each summary item
      // advances it past its own bottom, and a scaled gap is added between items.
      var itemDistanceY = DpiScaler.Apply (4);
      var y = 0;
      pnlPolicySummary.Controls.Clear ();

      InternalCreatePolicySummaryItem (ref y, Icons.Filter16, BuildFilterText (retentionPolicy.SearchCriteria));

      y += itemDistanceY;
      InternalCreatePolicySummaryItem (ref y, Icons.FolderClosed16, RetentionSearchCriteria.ComposeArchiveSelectionSummary (retentionPolicy.SearchCriteria?.IncludedArchives, retentionPolicy.SearchCriteria?.ExcludedArchives));

      y += itemDistanceY;
      InternalCreatePolicySummaryItem (ref y, Icons.FilterDate16, DateIntervalFormatter.Format (retentionPolicy.PeriodInterval, retentionPolicy.Period));

      y += itemDistanceY;
      InternalCreatePolicySummaryItem (ref y, Icons.RebuildIndex16, ReferenceDateTranslator.Translate (retentionPolicy.ReferenceDateType));

      // The automatic-deletion line appears only for policies with Delete set, so the panel height
      // below differs between policies.
      if (retentionPolicy.Delete)
      {
        y += itemDistanceY;
        InternalCreatePolicySummaryItem (ref y, Icons.Delete16, StringResources.RetentionPolicyAutomaticallyDeletionDetails);
      }

      // Sizes the panel to fit exactly the items just stacked; LayoutInfoContainer then moves the
      // controls below it to follow the new height.
      pnlPolicySummary.Height = y;

      lblPolicyStatus.Text = retentionPolicy.Enabled ? StringResources.RetentionPolicyIsEnabled : StringResources.RetentionPolicyIsDisabled;
      miPolicyEnabled.Checked = retentionPolicy.Enabled;

      LayoutInfoContainer ();
    }

    /// <summary>
    /// Stacks the side panel rows from the summary title downward, because the summary panel's
    /// height changes with each policy. Each call places one row and moves y below it.
    /// </summary>
    private void LayoutInfoContainer ()
    {
      var y = lblPolicySummary.Top;

      LayoutInfoContainer (ref y, lblPolicySummary);

      LayoutInfoContainer (ref y, pnlPolicySummary);

      LayoutInfoContainer (ref y, btnRetentionPoliciesProperties, btnRetentionPoliciesCommands);

      LayoutInfoContainer (ref y, lblPolicyPriorityTitle);

      LayoutInfoContainer (ref y, btnMoveUp, btnMoveDown);

      LayoutInfoContainer (ref y, lblPolicyStatusTitle);

      LayoutInfoContainer (ref y, lblPolicyStatus);
    }

    /// <summary>
    /// Places every control in the row at the same top, then advances top by the tallest control
    /// plus a scaled 8-pixel gap. For example, with top 100 and buttons 23 high, the next row
    /// starts at 131 at a scale factor of 1.
    /// </summary>
    private static void LayoutInfoContainer (ref int top, params Control[] controls)
    {
      var height = 0;

      foreach (var control in controls)
      {
        control.Top = top;
        height = Math.Max (height, control.Height);
      }

      top += height + DpiScaler.Apply (8);
    }

    private void InternalCreatePolicySummaryItem (ref int top, Image image, string text)
    {
      // The picture is added before the label, so for the first item the picture name ends in 0
      // and the label name ends in 1. This keeps control names unique within the panel.
      var pictureBox = new PictureBox
                       {
                         Name = "pnlPolicySummaryPictureBox" + pnlPolicySummary.Controls.Count,
                         SizeMode = PictureBoxSizeMode.StretchImage,
                         Size = new Size (DpiScaler.Apply (16), DpiScaler.Apply (16))
                       };
      pictureBox.Image = image;
      pictureBox.Location = new Point (0, top);
      pnlPolicySummary.Controls.Add (pictureBox);

      // Setting equal minimum and maximum widths with a zero height, together with AutoSize, fixes
      // the label width so long text wraps and only the height grows.
      var label = new MSLabel
                  {
                    Name = "pnlPolicySummaryLabel" + pnlPolicySummary.Controls.Count,
                    Font = pnlPolicySummary.Font,
                    UseMnemonic = false,
                    MinimumSize = new Size (pnlPolicySummary.Width - DpiScaler.Apply (22), 0),
                    MaximumSize = new Size (pnlPolicySummary.Width - DpiScaler.Apply (22), 0),
                    Location = new Point (DpiScaler.Apply (22), top + DpiScaler.Apply (1)),
                    Text = text,
                    AutoSize = true
                  };
      pnlPolicySummary.Controls.Add (label);

      // The next item starts below whichever is lower, the label or the icon. At a scale factor of
      // 1 and top 0, a one-line label ending at 14 gives 16 from the icon, while a wrapped label
      // ending at 27 gives 27.
      top = label.Bottom;
      if (pictureBox.Bottom > top)
      {
        top = pictureBox.Bottom;
      }
    }

    /// <summary>
    /// Most commands need exactly one selected policy, and delete accepts one or more. The enable
    /// toggle is offered only when all selected policies share the same state, so one click sets
    /// them all to the opposite state.
    /// </summary>
    private void UpdateContextMenu ()
    {
      var selectedPolicies = GetSelectedRetentionPolicies ();
      miCutPolicy.Enabled = selectedPolicies.Length == 1;
      miCopyPolicy.Enabled = selectedPolicies.Length == 1;
      miDeletePolicy.Enabled = selectedPolicies.Length >= 1;
      miRenamePolicy.Enabled = selectedPolicies.Length == 1;
      miMoveDownPolicy.Enabled = selectedPolicies.Length == 1;
      miMoveUpPolicy.Enabled = selectedPolicies.Length == 1;
      miPolicyEnabled.Enabled = selectedPolicies.Length >= 1 &&
                                (selectedPolicies.All (p => !p.Enabled) || selectedPolicies.All (p => p.Enabled));
      miPolicyProperties.Enabled = selectedPolicies.Length == 1;
      // Paste availability reflects the clipboard only at the moment this runs;
      // miPastePolicy_Click checks the clipboard again before reading.
      miPastePolicy.Enabled = Clipboard.ContainsData (ClipboardFormatId);
    }

    private void grid_rowSelected (object sender, EventArgs e)
    {
      // UpdateContextMenu runs first, and the move items are then narrowed further. The order
      // matters, because the later lines would otherwise be overwritten.
      var retentionPolicy = GetSingleSelectedRetentionPolicy ();
      UpdateContextMenu ();
      if (retentionPolicy != null)
      {
        UpdateInfoContainer (retentionPolicy);
        infoInnerPanel.Visible = true;
        var index = retentionPolicies.IndexOf (retentionPolicy);

        // The last policy cannot move down and the first cannot move up; the menu items mirror the
        // buttons.
        btnMoveDown.Enabled = index != retentionPolicies.Count - 1;
        miMoveDownPolicy.Enabled = btnMoveDown.Enabled;

        btnMoveUp.Enabled = index != 0;
        miMoveUpPolicy.Enabled = btnMoveUp.Enabled;
      }
      else
      {
        // With no single selection, the side panel is hidden. The move menu items stay as
        // UpdateContextMenu left them, which is disabled for any count other than one.
        infoInnerPanel.Visible = false;
        btnMoveDown.Enabled = false;
        btnMoveUp.Enabled = false;
      }
    }

    private void grid_ItemActivate (object sender, EventArgs e)
    {
      EditRetentionPolicy ();
    }

    private void EditRetentionPolicy ()
    {
      var policy = GetSingleSelectedRetentionPolicy ();
      if (policy == null)
      {
        return;
      }

      // The returned value is only tested for null, so any change must show up through the policy
      // instance already held in the collection.
      if (AddOrUpdateRetentionPolicyDialog.ShowDialog (this, policy, false) != null)
      {
        UpdateUI ();
      }
    }

    private static string BuildFilterText (RetentionSearchCriteria criteria)
    {
      // A missing criteria object, or one with empty From, To and Query, is summarized as a search
      // over all messages.
      if (criteria == null || (string.IsNullOrEmpty (criteria.From) && string.IsNullOrEmpty (criteria.To) &&
                               string.IsNullOrEmpty (criteria.Query)))
      {
        return StringResources.RetentionPolicySearchQueryAllMessages;
      }

      var sb = new StringBuilder ();
      if (!string.IsNullOrEmpty (criteria.From))
      {
        sb.AppendLine (StringResources.RetentionPolicySearchQueryFrom + " " + criteria.From);
      }

      if (!string.IsNullOrEmpty (criteria.To))
      {
        sb.AppendLine (StringResources.RetentionPolicySearchQueryToCcBcc + " " + criteria.To);
      }

      if (!string.IsNullOrEmpty (criteria.Query))
      {
        sb.AppendLine (StringResources.RetentionPolicySearchQuerySearchFor + " " + criteria.Query);

        // Each flag line is written only when its flag is set.
        if (criteria.QuerySubject)
        {
          sb.Append (StringResources.RetentionPolicySearchQueryQuerySubject + " ");
          sb.Append (criteria.QuerySubject ? StringResources.RetentionPolicyYes : StringResources.RetentionPolicyNo);
          sb.AppendLine ();
        }

        if (criteria.QueryAttachmentContents)
        {
          sb.Append (StringResources.RetentionPolicySearchQueryQueryAttachmentContents + " ");
          sb.Append (criteria.QueryAttachmentContents ? StringResources.RetentionPolicyYes : StringResources.RetentionPolicyNo);
          sb.AppendLine ();
        }

        if (criteria.QueryMessageBody)
        {
          sb.Append (StringResources.RetentionPolicySearchQueryQueryMessageBody + " ");
          sb.Append (criteria.QueryMessageBody ? StringResources.RetentionPolicyYes : StringResources.RetentionPolicyNo);
          sb.AppendLine ();
        }

        if (criteria.QueryAttachments)
        {
          sb.Append (StringResources.RetentionPolicySearchQueryQueryAttachmentsFileName + " ");
          sb.Append (criteria.QueryAttachments ? StringResources.RetentionPolicyYes : StringResources.RetentionPolicyNo);
          sb.AppendLine ();
        }
      }

      return sb.ToString ();
    }

    private RetentionPolicy GetSingleSelectedRetentionPolicy ()
    {
      var policies = GetSelectedRetentionPolicies ();
      if (policies.Length != 1)
      {
        return null;
      }

      return policies[0];
    }

    /// <summary>
    /// Maps grid keys back to policies by position. This holds only while the keys that UpdateUI
    /// assigned still match the collection's order.
    /// </summary>
    private RetentionPolicy[] GetSelectedRetentionPolicies ()
    {
      var indices = grid.SelectedKeys.Cast<int> ().ToArray ();
      var selectedPolicies = new RetentionPolicy[indices.Length];
      for (var i = 0; i < indices.Length; i++)
      {
        selectedPolicies[i] = retentionPolicies[indices[i]];
      }

      return selectedPolicies;
    }

    private static void CopyPolicyToClipboard (RetentionPolicy policy)
    {
      // The policy is serialized to bytes and stored under the private format. Passing true to
      // SetDataObject keeps the data on the clipboard after the application exits.
      var ms = new MemoryStream ();
      using (var bw = new BinaryWriter (ms))
      {
        policy.Serialize (bw);
        var dataObject = new DataObject ();
        dataObject.SetData (ClipboardFormatId, ms.ToArray ());

        Clipboard.SetDataObject (dataObject, true);
      }
    }

    /// <summary>
    /// Appends a counter starting at 2 until no existing policy has that exact, case-sensitive
    /// name. For example, if "Archive" and "Archive (2)" exist, "Archive" becomes "Archive (3)".
    /// </summary>
    private string CreateUniqueRetentionPolicyName (string retentionPolicyName)
    {
      if (retentionPolicies == null || retentionPolicies.Count == 0)
      {
        return retentionPolicyName;
      }

      var counter = 2;
      var result = retentionPolicyName;
      while (retentionPolicies.Any (x => string.Equals (x.Name, result)))
      {
        result = string.Format ("{0} ({1})", retentionPolicyName, counter);
        counter++;
      }

      return result;
    }

    private void btnHelp_Click (object sender, EventArgs e)
    {
      HelpRequester.ProcessHelpRequest (this);
    }

    private void btnNewPolicy_Click (object sender, EventArgs e)
    {
      var policy = AddOrUpdateRetentionPolicyDialog.ShowDialog (this, null, false);
      if (policy != null)
      {
        // A new policy sorts after all others: for orders 1, 3 and 7 it gets 8, and in an empty
        // list it gets 1.
        policy.Order = retentionPolicies.Count == 0 ? 1 : retentionPolicies.Max (p => p.Order) + 1;
        retentionPolicies.Add (policy);
        addedPolicies.Add (policy);
        UpdateUI ();

        // Selects the new row; its key equals its index because UpdateUI has just rebuilt the
        // keys.
        grid.SelectedKeys = new object[] { retentionPolicies.IndexOf (policy) };
      }
    }

    private void btnRetentionPoliciesProperties_Click (object sender, EventArgs e)
    {
      EditRetentionPolicy ();
    }

    private void btnCopyToClipboard_Click (object sender, EventArgs e)
    {
      using (var writer = new StringWriter ())
      {
        // Writes one tab-separated header line, then one line per policy in collection order, so
        // the text pastes into a spreadsheet as columns.
        writer.WriteLine (string.Join ("\t", StringResources.RetentionPolicyGridHeaderAll.Split ('|')));

        foreach (var policy in retentionPolicies)
        {
          writer.WriteLine (string.Join ("\t",
                                         policy.Enabled ? StringResources.RetentionPolicyEnabled : StringResources.RetentionPolicyDisabled,
                                         policy.Name,
                                         RetentionSearchCriteria.ComposeArchiveSelectionSummary (policy.SearchCriteria?.IncludedArchives, policy.SearchCriteria?.ExcludedArchives),
                                         DateIntervalFormatter.Format (policy.PeriodInterval, policy.Period),
                                         ReferenceDateTranslator.Translate (policy.ReferenceDateType),
                                         policy.Delete ? StringResources.RetentionPolicyEnabled : StringResources.RetentionPolicyDisabled));
        }

        Clipboard.SetText (writer.ToString ());
      }

      MessageReporter.Information (this, StringResources.GridCopiedToClipboard);
    }

    private void btnMoveUpPolicy_Click (object sender, EventArgs e)
    {
      MovePolicy (false);
    }

    private void btnMoveDownPolicy_Click (object sender, EventArgs e)
    {
      MovePolicy (true);
    }

    private void btnOK_Click (object sender, EventArgs e)
    {
      // A policy without search criteria counts as valid. The check stops at the first invalid
      // policy, names it in a warning, and keeps the dialog open.
      var invalidPolicy = retentionPolicies.FirstOrDefault (x => !(x.SearchCriteria?.IsValid () ?? true));
      if (invalidPolicy != null)
      {
        MessageReporter.Warning (this, StringResources.RetentionPolicyInvalidSearchCriteria (invalidPolicy.Name));
        return;
      }

      // OK without a prompt when no policy was added in this session or all added policies are
      // enabled. If the user answers no to the prompt, DialogResult stays unset and the dialog
      // remains open.
      if (addedPolicies.Count == 0 || addedPolicies.All (x => x.Enabled))
      {
        DialogResult = DialogResult.OK;
      }
      else if (MessageReporter.ConfirmYesNo (this, StringResources.RetentionPolicyConfirmNewDisabledPolicy))
      {
        DialogResult = DialogResult.OK;
      }
    }

    private void miPolicyEnabled_Click (object sender, EventArgs e)
    {
      var selectedPolicies = GetSelectedRetentionPolicies ();
      // Each selected policy is flipped individually. The menu item is enabled only for selections
      // that share one state, so the result is uniform.
      foreach (var policy in selectedPolicies)
      {
        policy.Enabled = !policy.Enabled;
      }

      UpdateUI ();
    }

    private void miDeletePolicy_Click (object sender, EventArgs e)
    {
      var selectedPolicies = GetSelectedRetentionPolicies ();
      // The confirmation text names the single policy, or gives the count when several are
      // selected.
      var formatString = selectedPolicies.Length == 1
                           ? StringResources.RetentionPolicyConfirmDelete (selectedPolicies[0].Name)
                           : StringResources.RetentionPolicyConfirmMultipleDelete (selectedPolicies.Length);

      if (MessageReporter.ConfirmYesNo (this, formatString))
      {
        // The policies are removed from both lists, so a deleted new policy no longer triggers the
        // disabled-policy prompt on OK.
        retentionPolicies.RemoveAll (p => selectedPolicies.Contains (p));
        addedPolicies.RemoveAll (p => selectedPolicies.Contains (p));

        UpdateUI ();
      }
    }

    private void MovePolicy (bool moveDown)
    {
      // The sign is chosen so that newIndex is the neighbour's position. Moving down from index 2
      // gives order -1, newIndex 3, and the swap between positions 3 and 2. Moving up from 2 gives
      // order 1, newIndex 1, and the swap between positions 1 and 2.
      var order = moveDown ? -1 : 1;
      var retentionPolicy = GetSingleSelectedRetentionPolicy ();
      var newIndex = retentionPolicies.IndexOf (retentionPolicy) - order;
      if (newIndex >= 0 && newIndex <= retentionPolicies.Count - 1)
      {
        // Both the Order values and the list positions are swapped, so the collection order and
        // the stored priority stay consistent.
        var previousOrder = retentionPolicy.Order;
        retentionPolicy.Order = retentionPolicies[newIndex].Order;
        retentionPolicies[newIndex].Order = previousOrder;

        var temp = retentionPolicies[newIndex];
        retentionPolicies[newIndex] = retentionPolicies[newIndex + order];
        retentionPolicies[newIndex + order] = temp;

        UpdateUI ();

        // Reselects and focuses the moved policy at its new row, since UpdateUI has just rebuilt
        // all rows and keys.
        grid.SelectedKey = newIndex;
        grid.InnerControl.Items[newIndex].Focused = true;
        grid.InnerControl.Focus ();
      }
    }

    private void miPastePolicy_Click (object sender, EventArgs e)
    {
      if (!Clipboard.ContainsData (ClipboardFormatId))
      {
        return;
      }

      using (var br = new BinaryReader (new MemoryStream ((byte[]) Clipboard.GetData (ClipboardFormatId))))
      {
        // A pasted policy is treated as new: it is placed last, renamed if its name is already
        // taken, and tracked as added.
        var policy = RetentionPolicy.Deserialize (br);
        policy.Order = retentionPolicies.Count == 0 ? 1 :
                       retentionPolicies.Max (p => p.Order) + 1;
        policy.Name = CreateUniqueRetentionPolicyName (policy.Name);
        retentionPolicies.Add (policy);
        addedPolicies.Add (policy);

        UpdateUI ();

        grid.SelectedKeys = new object[] { retentionPolicies.IndexOf (policy) };
      }
    }

    private void miCopyPolicy_Click (object sender, EventArgs e)
    {
      var policy = GetSingleSelectedRetentionPolicy ();
      if (policy == null)
      {
        return;
      }

      CopyPolicyToClipboard (policy);
    }

    private void miCutPolicy_Click (object sender, EventArgs e)
    {
      var policy = GetSingleSelectedRetentionPolicy ();
      if (policy == null)
      {
        return;
      }

      // Cut copies first, then removes the policy from both lists, without asking for
      // confirmation.
      CopyPolicyToClipboard (policy);
      retentionPolicies.Remove (policy);
      addedPolicies.Remove (policy);

      UpdateUI ();
    }

    private void miRenamePolicy_Click (object sender, EventArgs e)
    {
      var policy = GetSingleSelectedRetentionPolicy ();
      if (policy == null)
      {
        return;
      }

      // A null result leaves the policy unchanged. Unlike paste, rename does not pass the name
      // through CreateUniqueRetentionPolicyName.
      var name = InputBox.Show (this, StringResources.RetentionPolicyRenamePrompt, policy.Name, null, null, false);
      if (name == null)
      {
        return;
      }

      policy.Name = name;
      UpdateUI ();
    }
  }
}
