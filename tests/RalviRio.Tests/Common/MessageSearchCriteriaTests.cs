/*
 * Saves a search with a custom date range, reads it back and evaluates the range in a fixed UTC+2
 * zone. It checks that the local days become UTC limits and that the criteria validate.
 */
using System;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>A saved search with a custom date range searches whole local days, as UTC limits.</summary>
    public class MessageSearchCriteriaTests
    {
        [Fact]
        public void SavedCustomRangeBecomesTheUtcLimitsOfWholeLocalDays()
        {
            var saved = new MessageSearchCriteria
            {
                Folder = "jdoe/Inbox",
                DateRange = MessageSearchCriteria.DateRangeEnum.Custom,
                DateRangeFrom = new DateTime(2024, 3, 1),
                DateRangeTo = new DateTime(2024, 3, 2),
            };
            // The criteria pass through SerializeAsString and Deserialize first, so what is
            // evaluated is a saved search read back.
            MessageSearchCriteria criteria = MessageSearchCriteria.Deserialize(saved.SerializeAsString());

            criteria.EvaluateDateRange(TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2"));

            Assert.Equal("jdoe/Inbox", criteria.Folder);
            Assert.Equal(MessageSearchCriteria.DateRangeEnum.EvaluatedUtc, criteria.DateRange);
            // Local midnight of 1 March in UTC+2 is 22:00 UTC on 29 February (2024 is a leap
            // year). The end day, 2 March, becomes one tick before local midnight of 3 March,
            // which is 22:00 UTC on 2 March.
            Assert.Equal(new DateTime(2024, 2, 29, 22, 0, 0), criteria.DateRangeFrom);
            Assert.Equal(new DateTime(2024, 3, 2, 22, 0, 0).AddTicks(-1), criteria.DateRangeTo);
            Assert.True(criteria.IsValid());
            // A minimum size above the maximum makes criteria invalid.
            Assert.False(new MessageSearchCriteria { SizeMin = 10, SizeMax = 5 }.IsValid());
        }
    }
}
