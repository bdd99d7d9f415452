/*
 * Mutable pair of a search criteria and its LevelKind options, both plain get/set properties
 * without checks.
 */
namespace SearchQueries
{
	public class SearchCriteriaHolder
	{
		private SearchCriteria _criteria;
		private LevelKind _options;

		public SearchCriteria Criteria
		{
			get
			{
				return _criteria;
			}
			set
			{
				_criteria = value;
			}
		}
		public LevelKind Options
		{
			get
			{
				return _options;
			}
			set
			{
				_options = value;
			}
		}
	}
}
