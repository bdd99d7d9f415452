/*
 * Pairs a mail exchanger host name with its preference number and orders records by that number,
 * so an ascending sort puts the lowest preference value first.
 */
using System;

namespace Rebex.Net
{
    /// <summary>Mail exchanger record, ordered by preference.</summary>
    internal class MXRecord : IComparable
    {
        private int preference;
        private string exchange;

        public MXRecord(int preference, string exchange)
        {
            // A null host name is rejected; the preference may be any int.
            if (exchange == null)
                throw new ArgumentNullException("exchange");

            this.preference = preference;
            this.exchange = exchange;
        }

        public int Preference
        {
            get { return preference; }
        }

        public string Exchange
        {
            get { return exchange; }
        }

        public override string ToString()
        {
            return StringUtil.Format("{0} ({1})", new object[] { exchange, preference });
        }

        public int CompareTo(object obj)
        {
            MXRecord other = obj as MXRecord;
            // Anything that is not an MXRecord, null included, compares as greater than this
            // record.
            if (other == null)
                return -1;

            return preference.CompareTo(other.Preference);
        }
    }
}
