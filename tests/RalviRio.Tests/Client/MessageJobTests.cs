using System.Windows.Forms;
using RalviRio.Controls;
using RalviRio.Tests.Config;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>The rules under the client's message jobs: the profile wizards' first page, the extended search's date ranges, the export scope of a top-level folder.</summary>
    public class MessageJobTests
    {
        private sealed class Page : Control, IPageValidation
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
                wizard.GoNext(); // as every wizard dialog starts
                Assert.Same(first, wizard.CurrentPage);
                Assert.True(wizard.CurrentPageFinalChecksPassed() && wizard.GoNext()); // Next, as ProfileEditorDialog's button does
                Assert.Equal(1, first.Accepted);
                Assert.Same(second, wizard.CurrentPage);
            }
        }
    }
}
