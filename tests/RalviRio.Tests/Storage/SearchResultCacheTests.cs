/*
 * Stores a three-item search result in a SearchResultCache under a user and a cache key, then
 * reads pages of it in different sort orders. The items are built so that sorting by date and by
 * subject give different orders. Entries are found only under the user that wrote them, and
 * removing messages changes what later reads return.
 */
using System;
using System.Linq;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>The server keeps a user's search result (SearchResultCache) and hands out pages of it in the asked sort order.</summary>
    public class SearchResultCacheTests
    {
        static SearchResultItem Item(long mid, int day, string subject)
        {
            // Gid is 1 for every item, so the mid alone tells them apart; day sets the date within
            // one month.
            return new SearchResultItem { Gid = 1, Mid = mid, Date = new DateTime(2024, 1, day), Subject = subject, FromOrTo = "x" };
        }

        [Fact]
        public void CachedResultIsPagedInTheAskedOrderAndForgetsRemovedMessages()
        {
            var result = new SearchResult2 { Item(1, 3, "beta"), Item(2, 1, "Alpha"), Item(3, 2, "gamma") };
            result.MessageCount = 3;
            using (var cache = new SearchResultCache())
            {
                // Written with the validator's default sort; each read below names its own order.
                cache.WriteSearchResultToResultCache("alice", "c1", result, SortCriteriaValidator.DefaultSort());

                SearchResultList page;
                // d-desc orders by date, newest first (mids 1, 3, 2); start 0 with size 2 keeps
                // mids 1 and 3.
                Assert.True(cache.GetSearchResultCacheEntry("alice", "c1", 0, 2, "d-desc", out page));
                Assert.Equal(new long[] { 1, 3 }, page.Select(i => i.Mid));
                // Null start and size return the whole result; s-asc gives mids 2, 1, 3 by
                // subject.
                Assert.True(cache.GetSearchResultCacheEntry("alice", "c1", null, null, "s-asc", out page));
                Assert.Equal(new long[] { 2, 1, 3 }, page.Select(i => i.Mid));

                // The same cache key under another user finds nothing.
                Assert.False(cache.GetSearchResultCacheEntry("bob", "c1", null, null, "s-asc", out page));
                // A sort string without a direction is rejected with ArgumentOutOfRangeException
                // instead of falling back to a default order.
                Assert.Throws<ArgumentOutOfRangeException>(() => cache.GetSearchResultCacheEntry("alice", "c1", null, null, "subject", out page));

                // Names the message with gid 1 and mid 2, the one missing from the next read.
                Assert.True(cache.RemoveMessagesFromSearchResultCacheEntry("alice", "c1", new[] { new MessageIdentifier(1, 2) }));
                Assert.True(cache.GetSearchResultCacheEntry("alice", "c1", null, null, "d-asc", out page));
                // d-asc, oldest first: mid 3 (day 2), then mid 1 (day 3).
                Assert.Equal(new long[] { 3, 1 }, page.Select(i => i.Mid));
            }
        }

        [Fact]
        public void TheItemsOfAPageAreNumberedByTheirPlaceInTheResult()
        {
            var result = new SearchResult2 { Item(1, 3, "beta"), Item(2, 1, "Alpha"), Item(3, 2, "gamma") };
            result.MessageCount = 3;
            using (var cache = new SearchResultCache())
            {
                cache.WriteSearchResultToResultCache("alice", "c1", result, "d-desc");
                // Index is the item's place in the whole sorted result: start 1 with size 2 gives
                // indexes 1 and 2, so start counts from zero.
                Assert.True(cache.GetSearchResultCacheEntry("alice", "c1", 1, 2, "d-desc", out SearchResultList page));
                Assert.Equal(new[] { 1, 2 }, page.Select(i => i.Index));
            }
        }
    }
}
