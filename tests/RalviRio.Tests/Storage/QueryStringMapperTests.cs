/*
 * Checks that search criteria survive a round trip through QueryStringMapper: ToQueryString turns
 * them into query parameters and FromQueryString rebuilds a MessageSearchCriteria from them.
 */
using System;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>Web access hands the search criteria from the search page to the result list as query parameters
    /// (QueryStringMapper): what the page sends comes back as the same search.</summary>
    public class QueryStringMapperTests
    {
        [Fact]
        public void CriteriaComeBackFromTheirQueryParameters()
        {
            // Sets text, folder, sender, custom date range, attachment, size and priority fields
            // together, so the round trip has to carry each kind of value at once.
            var criteria = new MessageSearchCriteria
            {
                Query = "invoice -draft", QuerySubject = true, QueryMessageBody = true, Folder = "alice@example.com", FolderRecurse = true,
                From = "bob", DateRange = MessageSearchCriteria.DateRangeEnum.Custom, DateRangeFrom = new DateTime(2024, 3, 1),
                DateRangeTo = new DateTime(2024, 3, 31), HasAttachments = true, SizeMin = 2 * 1024 * 1024, SizeMax = 5 * 1024 * 1024,
                Priority = MessageSearchCriteria.PriorityEnum.High,
            };

            MessageSearchCriteria back = QueryStringMapper.FromQueryString(QueryStringMapper.ToQueryString(criteria));

            // Comparing the two serialized forms checks every property at once, so any field the
            // mapping drops or alters fails the test, not just fields asserted one by one.
            Assert.Equal(criteria.SerializeAsString(), back.SerializeAsString());
        }

        [Fact]
        public void ASizeRangeFromKilobytesToMegabytesKeepsItsMinimum()
        {
            // The minimum is 524288 bytes, half a megabyte, and the maximum 5242880 bytes; both
            // must come back exactly as given.
            var criteria = new MessageSearchCriteria { SizeMin = 512 * 1024, SizeMax = 5 * 1024 * 1024 };

            MessageSearchCriteria back = QueryStringMapper.FromQueryString(QueryStringMapper.ToQueryString(criteria));

            Assert.Equal(512 * 1024, back.SizeMin);
            Assert.Equal(5 * 1024 * 1024, back.SizeMax);
        }
    }
}
