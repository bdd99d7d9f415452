/*
 * Checks three client building blocks, each on its own. A two-page WizardPanel is driven with stub
 * pages that count how often they are accepted. The ExtendedSearch page's date range is read on a
 * fresh page, after a relative range is set, and after saved criteria are restored through its
 * non-public members. A message archived straight into the store under a top-level folder is found
 * through the connection's folder tree and turned into an export scope by that folder's full name.
 */
extern alias client;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using RalviRio.Client;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Tests.Config;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>The rules under the client's message jobs: the profile wizards' first page, the extended search's date ranges, the export scope of a top-level folder.</summary>
    [Collection("EmbeddedFirebird")]
    public class MessageJobTests
    {
        /// <summary>
        /// Stub page that always lets itself be shown and counts each PageAccepting call, so the
        /// test can tell whether leaving the first page went through its acceptance.
        /// </summary>
        private sealed class Page : Control, client::IPageValidation
        {
            public int Accepted;
            public bool PageShowing(bool testOnly) => true;
            public bool PageAccepting() { Accepted++; return true; }
        }

        [Fact]
        public void AWizardStartsOnItsFirstPageAndLeavesItOnlyThroughItsAcceptance()
        {
            XvfbDisplay.Ensure();
            var first = new Page();
            var second = new Page();
            using (var wizard = new WizardPanel())
            {
                wizard.SetPages(first, second);
                // Accepted is still 1 after two GoNext calls, so this first call only moves onto
                // the first page and accepts nothing.
                wizard.GoNext(); // as every wizard dialog starts
                Assert.Same(first, wizard.CurrentPage);
                // The && runs GoNext only when the final checks pass; one of the two calls reaches
                // PageAccepting, as Accepted becoming 1 shows.
                Assert.True(wizard.CurrentPageFinalChecksPassed() && wizard.GoNext()); // Next, as ProfileEditorDialog's button does
                Assert.Equal(1, first.Accepted);
                Assert.Same(second, wizard.CurrentPage);
            }
        }

        [Fact]
        public void TheExtendedSearchStartsWithoutRangesSendsThemEvaluatedAndRestoresASavedOne()
        {
            XvfbDisplay.Ensure();
            using (var page = new ExtendedSearch())
            {
                // A fresh page has no date range, so the evaluated criteria carry NotSpecified.
                Assert.Equal(MessageSearchCriteria.DateRangeEnum.NotSpecified, page.GetEvaluatedCriteria().DateRange);
                // The range control is the first DateRangeControl among the controls of the page's
                // first child; Today is a relative range.
                page.Controls[0].Controls.OfType<DateRangeControl>().First().SetDateRange(new DateRange(DateRangeType.Today));
                MessageSearchCriteria evaluated = page.GetEvaluatedCriteria();
                // A relative range is sent evaluated, as UTC From and To values; for Today they
                // must enclose the current UTC time.
                Assert.Equal(MessageSearchCriteria.DateRangeEnum.EvaluatedUtc, evaluated.DateRange);
                Assert.InRange(DateTime.UtcNow, evaluated.DateRangeFrom, evaluated.DateRangeTo);

                var saved = new MessageSearchCriteria { ArchiveDateRange = MessageSearchCriteria.DateRangeEnum.Custom, ArchiveDateRangeFrom = new DateTime(2026, 3, 1), ArchiveDateRangeTo = new DateTime(2026, 3, 31) };
                // SetCriteria and GetCriteria are non-public, so they are reached by reflection. A
                // saved custom archive-date range must come back with its type and both bounds
                // unchanged, while the message date range stays NotSpecified.
                typeof(ExtendedSearch).GetMethod("SetCriteria", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { saved });
                var restored = (MessageSearchCriteria)typeof(ExtendedSearch).GetMethod("GetCriteria", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
                Assert.Equal(MessageSearchCriteria.DateRangeEnum.NotSpecified, restored.DateRange);
                Assert.Equal((saved.ArchiveDateRange, saved.ArchiveDateRangeFrom, saved.ArchiveDateRangeTo), (restored.ArchiveDateRange, restored.ArchiveDateRangeFrom, restored.ArchiveDateRangeTo));
            }
        }

        [Fact]
        public void AnArchivesTopLevelFolderOpenedInTheTreeIsExportedByItsFullName()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            {
                // The message goes straight into the store under "admin/Top" before any client
                // connects, so the archive "admin" has exactly one top-level folder.
                var job = new ArchiveJob { Folder = "admin/Top", DateUtc = DateTime.UtcNow };
                server.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes("From: a@example.org\r\nSubject: top\r\n\r\nTop.\r\n")), new[] { job }, null);
                using (var connection = server.ConnectAsAdministrator())
                {
                    // the main tree and the folder browser list the archives, and read an archive's folders when it is expanded
                    FolderTreeNode archive = connection.Intf.FolderGetChildFolders(null, 1, true).ChildFolders.Single(f => f.Name == "admin");
                    // Wrapping the archive node in FolderNode2 lists its child folders, as
                    // expanding it in the tree does; the single child must carry the full name
                    // "admin/Top".
                    var top = (FolderTreeNode)new client::FolderNode2(connection.Intf, archive, null).Children.Single().UnderlyingObject;
                    Assert.Equal("admin/Top", top.FullName);
                    // The scope string is "folder:" followed by the full name. The cast requires
                    // it to deserialize into a FullScopeFolder, and that scope must produce a
                    // virtual folder.
                    var scope = (client::FullScopeFolder)client::ExportScope.Deserialize(new client::RpcProfileAdapter(connection), "folder:" + top.FullName);
                    Assert.NotNull(scope.CreateVirtualFolder());
                }
            }
        }
    }
}
