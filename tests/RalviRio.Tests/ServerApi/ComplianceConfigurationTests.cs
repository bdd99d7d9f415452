using System;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.ServerApi
{
    /// <summary>
    /// The compliance settings the management API reads and writes (Get/SetComplianceConfiguration): the audited
    /// event types round-trip through the compliance.* properties, locked ones are always on, and a list that drops
    /// a locked event or names another edition's event is refused before anything is written.
    /// </summary>
    public class ComplianceConfigurationTests
    {
        [Fact]
        public void AuditedEventsRoundTripAndLockedEventsStayOn()
        {
            var store = new PropertyBag();
            var config = new ComplianceConfiguration();
            config.ReadProperties(ProductType.Server, store);
            Assert.Contains("UserAdd", config.LogSuccessfulUserActivities);
            Assert.DoesNotContain("MessageSearch", config.LogSuccessfulUserActivities);
            Assert.Null(config.PasswordPolicyEnabled);

            config.LogSuccessfulUserActivities = new System.Collections.Generic.List<string>(config.LogSuccessfulUserActivities) { "MessageSearch" }.ToArray();
            config.LegalHoldEnabled = true;
            config.WriteProperties(ProductType.Server, store);

            var read = new ComplianceConfiguration();
            read.ReadProperties(ProductType.Server, store);
            Assert.Contains("MessageSearch", read.LogSuccessfulUserActivities);
            Assert.True(read.LegalHoldEnabled);
            Assert.Equal("1", store["compliance.auditEvent.MessageSearch"]);
        }

        [Fact]
        public void ListsWithoutALockedEventOrWithAnotherEditionsEventAreRefused()
        {
            var store = new PropertyBag();
            var config = new ComplianceConfiguration();
            config.ReadProperties(ProductType.Server, store);
            string[] all = config.LogSuccessfulUserActivities;

            config.LogSuccessfulUserActivities = Array.FindAll(all, n => n != "UserAdd");
            Assert.Throws<ArgumentOutOfRangeException>(() => config.WriteProperties(ProductType.Server, store));

            config.LogSuccessfulUserActivities = new System.Collections.Generic.List<string>(all) { "UserSetArchiveAdminSetEnabled" }.ToArray();
            Assert.Throws<ArgumentOutOfRangeException>(() => config.WriteProperties(ProductType.Server, store));
            Assert.Null(store["compliance.globalLegalHoldEnabled"]);
        }
    }
}
