/*
 * Builds a parameterized SQL query over one search index: each AddTerms call appends a from-clause
 * fragment, a where condition and SqlParameters named by a running term counter. BuildQuery joins
 * the from clause, the select text formatted with the index id, the where clause and the filter
 * text from SearchFilterFormatter.ToText. ApplyTo sets that text on a command and attaches the
 * collected parameters, so all terms must be added before it is called.
 */
namespace SearchQueries {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;
    using ImapServer;
    using RalviRio;

    public class SearchIndexQueryBuilder {
        private int _termCount;
        private readonly int _searchIndexId;
        private bool _hasClause;
        private readonly string _conditionFormat = @"";
        private readonly string _selectFormat = @"";
        private readonly StringBuilder _fromClause = new StringBuilder();
        private readonly StringBuilder _whereClause = new StringBuilder();
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        public SearchIndexQueryBuilder(int searchIndexID) {
            _searchIndexId = searchIndexID;
        }

        public void AddTerms(IEnumerable<short> fieldIds, string term, bool negate, bool wildcard) {
            StringBuilder fieldList = new StringBuilder();
            // The counter is bumped before use, so the first term is numbered 1, and that number
            // keys its parameter names and its condition.
            _termCount++;
            // The term is lowercased with invariant rules, and a null term throws here.
            string lowerTerm = term.ToLowerInvariant();
            if (_fromClause.Length == 0) {
                _fromClause.Append(@"");
            } else {
                _fromClause.Append(@"");
            }
            int num = 0;
            // Each field id gets its own parameter named from the term number and the field's
            // position, so the second field of term 3 uses 3 and 1.
            foreach (short num2 in fieldIds) {
                string parameterName = String.Format(@"", _termCount.ToString(), num.ToString());
                num++;
                if (fieldList.Length != 0) {
                    fieldList.Append(@"");
                }
                fieldList.Append(parameterName);
                this._parameters.Add(new SqlParameter(parameterName, num2));
            }
            string str4 = wildcard ? @"" : @"";
            string str5 = wildcard ? @"" : @"";
            this._parameters.Add(new SqlParameter(@"" + _termCount.ToString(), lowerTerm));
            // With no field ids, a fragment without a field list is used instead.
            if (fieldList.Length == 0) {
                this._fromClause.AppendLine(String.Format(@"", new object[] { str4, this._termCount, str5, this._searchIndexId }));
            } else {
                this._fromClause.Append(String.Format(@"", new object[] { str4, fieldList.ToString(), this._termCount, str5, this._searchIndexId }));
            }
            // Conditions after the first get a joining separator, and negate adds a prefix before
            // only this term's condition.
            if (this._whereClause.Length != 0) {
                this._whereClause.Append(@"");
            }
            if (negate) {
                this._whereClause.Append(@"");
            }
            this._whereClause.AppendLine(String.Format(this._conditionFormat, _termCount, this._searchIndexId));
            this.HasClause = true;
        }

        public void ApplyTo(SqlCommand command, SearchCriteria criteria) {
            command.CommandText = this.BuildQuery(criteria);
            // The same SqlParameter objects are reused on every call, and SqlParameterCollection
            // rejects a parameter already held by another collection, so applying to a second
            // command throws ArgumentException.
            command.Parameters.AddRange(this._parameters.ToArray());
        }

        public string BuildQuery(SearchCriteria criteria) {
            string str = SearchFilterFormatter.ToText(criteria);
            string str2 = ((this._fromClause.ToString() + string.Format(this._selectFormat, this._searchIndexId)) + this._whereClause.ToString());
            if (!string.IsNullOrEmpty(str)) {
                str2 = str2 + str;
            }
            return str2;
        }

        public bool HasClause {
            get { return this._hasClause; }
            private set { this._hasClause = value; }
        }
    }
}
