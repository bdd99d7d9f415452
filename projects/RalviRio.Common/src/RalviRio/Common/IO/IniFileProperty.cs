/*
 * Holds one immutable name and value pair read through properties; the constructor rejects null
 * for either part with ArgumentNullException, so both properties never return null.
 */
using System;

#pragma warning disable 1591

namespace RalviRio.Common.IO
{
    #region IniFileProperty

    public sealed class IniFileProperty
    {
        private string name;
        private string value;

        /// <summary>
        /// Empty strings are accepted; only null is refused.
        /// </summary>
        public IniFileProperty(string name, string value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            this.name  = name;
            this.value = value;
        }
        public string Name
        {
            get { return name; }
        }
        public string Value
        {
            get { return value; }
        }
    }

    #endregion
}
