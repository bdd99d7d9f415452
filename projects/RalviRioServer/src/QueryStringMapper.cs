using System;
using System.Collections.Specialized;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using Newtonsoft.Json.Linq;



	/// <summary>A utility class used to exchange <see cref="MessageSearchCriteria"/> instance between client and
	/// server over HTTP connection.</summary>
	internal sealed class QueryStringMapper{


		/// <summary>A name of configuration parameter holding the query string.</summary>
		public static readonly string QueryParameterNameQuery = "c-q";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.QuerySubject"/> value.</summary>
		public static readonly string QueryParameterNameSubject = "c-q-sj";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.QueryMessageBody"/> value.</summary>
		public static readonly string QueryParameterNameMessageBody = "c-q-mb";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.QueryAttachments"/> value.</summary>
		public static readonly string QueryParameterNameAttachments = "c-q-at";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.QueryAttachmentContents"/> value.</summary>
		public static readonly string QueryParameterNameAttachmentContents = "c-q-ac";
		

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.Folder"/> value.</summary>
		public static readonly string QueryParameterNameFolder = "c-f";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.FolderRecurse"/> value.</summary>
		public static readonly string QueryParameterNameFolderRecurse = "c-f-r";


		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.From"/> value.</summary>
		public static readonly string QueryParameterNameFrom = "c-from";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.To"/> value.</summary>
		public static readonly string QueryParameterNameTo = "c-to";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.QueryFromToCcBcc"/> value.</summary>
		public static readonly string QueryParameterNameFromToCcBcc = "c-q-ft";


		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.DateRange"/> value.</summary>
		public static readonly string QueryParameterNameDateRange = "c-dr";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.DateRangeFrom"/> value.</summary>
		public static readonly string QueryParameterNameDateRangeFrom = "c-dr-from";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.DateRangeTo"/> value.</summary>
		public static readonly string QueryParameterNameDateRangeTo = "c-dr-to";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.DateInterval"/> value.</summary>
		public static readonly string QueryParameterNameDateInterval = "c-dr-di";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.IntervalCount"/> value.</summary>
		public static readonly string QueryParameterNameIntervalCount = "c-dr-ic";


		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.ArchiveDateRange"/> value.</summary>
		public static readonly string QueryParameterNameArchiveDateRange = "c-adr";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.ArchiveDateRangeFrom"/> value.</summary>
		public static readonly string QueryParameterNameArchiveDateRangeFrom = "c-adr-from";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.ArchiveDateRangeTo"/> value.</summary>
		public static readonly string QueryParameterNameArchiveDateRangeTo = "c-adr-to";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.ArchiveDateInterval"/> value.</summary>
		public static readonly string QueryParameterNameArchiveDateInterval = "c-adr-di";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.ArchiveDateIntervalCount"/> value.</summary>
		public static readonly string QueryParameterNameArchiveDateIntervalCount = "c-adr-ic";



		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.HasAttachments"/> value.</summary>
		public static readonly string QueryParameterNameHasAttachments = "c-att";



		/// <summary>A name of configuration parameter holding the unit (bytes, kilobytes or megabytes) of
		/// <see cref="MessageSearchCriteria.SizeMin"/> and <see cref="MessageSearchCriteria.SizeMax"/> values.</summary>
		public static readonly string QueryParameterNameSizeUnit = "c-s-unit";

		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.SizeMin"/> value.</summary>
		public static readonly string QueryParameterNameSizeMin = "c-s-min";
		
		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.SizeMax"/> value.</summary>
		public static readonly string QueryParameterNameSizeMax = "c-s-max";



		/// <summary>A name of configuration parameter holding the <see cref="MessageSearchCriteria.Priority"/> value.</summary>
		public static readonly string QueryParameterNamePriority = "c-pr";




		/// <summary>Converts provided criteria to an instance that can be serialized for client-to-server HTTP transport.</summary>
		public static NameValueCollection ToQueryString(MessageSearchCriteria criteria)
		{
			var store=new NameValueCollection();
			store[QueryParameterNameQuery]=criteria.Query;

			store[QueryParameterNameAttachmentContents]=(criteria.QueryAttachmentContents ? "1" : "0");
			store[QueryParameterNameAttachments]=(criteria.QueryAttachments ? "1" : "0");
			store[QueryParameterNameFromToCcBcc]=(criteria.QueryFromToCcBcc ? "1" : "0");
			store[QueryParameterNameMessageBody]=(criteria.QueryMessageBody ? "1" : "0");
			store[QueryParameterNameSubject]=(criteria.QuerySubject ? "1" : "0");

			store[QueryParameterNameFolder]=(StringNormalizer.Normalize(criteria.Folder));
			store[QueryParameterNameFolderRecurse]=(criteria.FolderRecurse ? "1" : "0");

			store[QueryParameterNameFrom]=(StringNormalizer.Normalize(criteria.From));
			store[QueryParameterNameTo]=(StringNormalizer.Normalize(criteria.To));

			store[QueryParameterNameDateRange]=(((int)criteria.DateRange).ToString());
			store[QueryParameterNameDateRangeFrom]=(DateTimeSerializer.SerializeDateISO(criteria.DateRangeFrom));
			store[QueryParameterNameDateRangeTo]=(DateTimeSerializer.SerializeDateISO(criteria.DateRangeTo));
			store[QueryParameterNameDateInterval]=(((int)criteria.DateInterval).ToString("D"));
			if(criteria.IntervalCount.HasValue)
			{
				store[QueryParameterNameIntervalCount]=(criteria.IntervalCount.Value.ToString());
			}

			store[QueryParameterNameArchiveDateRange]=(((int)criteria.ArchiveDateRange).ToString());
			store[QueryParameterNameArchiveDateRangeFrom]=(DateTimeSerializer.SerializeDateISO(criteria.ArchiveDateRangeFrom));
			store[QueryParameterNameArchiveDateRangeTo]=(DateTimeSerializer.SerializeDateISO(criteria.ArchiveDateRangeTo));
			store[QueryParameterNameArchiveDateInterval]=(((int)criteria.ArchiveDateInterval).ToString("D"));
			if(criteria.ArchiveDateIntervalCount.HasValue)
			{
				store[QueryParameterNameArchiveDateIntervalCount]=(criteria.ArchiveDateIntervalCount.Value.ToString());
			}

			if(criteria.HasAttachments.HasValue)
			{
				store[QueryParameterNameHasAttachments]=(criteria.HasAttachments.Value ? "1" : "0");
			}

			if(criteria.SizeMin.HasValue && criteria.SizeMax.HasValue)
			{
				store[QueryParameterNameSizeUnit]=(GetSizeUnit(Math.Min(criteria.SizeMin.Value, criteria.SizeMax.Value), out var unit));
				store[QueryParameterNameSizeMin]=((criteria.SizeMin.Value/unit).ToString());
				store[QueryParameterNameSizeMax]=((criteria.SizeMax.Value/unit).ToString());
			}
			else if(criteria.SizeMin.HasValue)
			{
				store[QueryParameterNameSizeUnit]=(GetSizeUnit(criteria.SizeMin.Value, out var unit));
				store[QueryParameterNameSizeMin]=((criteria.SizeMin.Value/unit).ToString());
				store[QueryParameterNameSizeMax]="";
			}
			else if(criteria.SizeMax.HasValue)
			{
				store[QueryParameterNameSizeUnit]=(GetSizeUnit(criteria.SizeMax.Value, out var unit));
				store[QueryParameterNameSizeMin]="";
				store[QueryParameterNameSizeMax]=((criteria.SizeMax.Value/unit).ToString());
			}
			else
			{
				store[QueryParameterNameSizeUnit]="K";
				store[QueryParameterNameSizeMin]="";
				store[QueryParameterNameSizeMax]="";
			}

			store[QueryParameterNamePriority]=(((int)criteria.Priority).ToString("D"));

			return store;
		}//ToQueryString()

		private static string GetSizeUnit(long value, out long sizeUnit)
		{
			if(value<1024*1024)
			{
				sizeUnit=1024;
				return "K";
			}
			else
			{
				sizeUnit=1024*1024;
				return "M";
			}
		}//GetSizeUnit()


		/// <summary>Converts provided configuration parameters to the instance that has been serialized
		/// by <see cref="ToQueryString"/> for client-to-server HTTP transport.</summary>
		public static MessageSearchCriteria FromQueryString(NameValueCollection q)
		{
			var criteria=new MessageSearchCriteria();

			criteria.Query=StringNormalizer.Normalize(q[QueryParameterNameQuery]);
			
			criteria.QueryAttachmentContents=(q[QueryParameterNameAttachmentContents]!="0");
			criteria.QueryAttachments=(q[QueryParameterNameAttachments]!="0");
			criteria.QueryFromToCcBcc=(q[QueryParameterNameFromToCcBcc]!="0");
			criteria.QueryMessageBody=(q[QueryParameterNameMessageBody]!="0");
			criteria.QuerySubject=(q[QueryParameterNameSubject]!="0");

			criteria.Folder=StringNormalizer.Normalize(q[QueryParameterNameFolder]);
			criteria.FolderRecurse=(q[QueryParameterNameFolderRecurse]!="0");

			criteria.From=StringNormalizer.Normalize(q[QueryParameterNameFrom]);
			criteria.To=StringNormalizer.Normalize(q[QueryParameterNameTo]);

			
			if(int.TryParse(StringNormalizer.Normalize(q[QueryParameterNameDateRange]), out var dateRange) &&
				dateRange>=0 && dateRange<=MessageSearchCriteria.DateRangeEnumLast)
			{
				criteria.DateRange=((MessageSearchCriteria.DateRangeEnum)dateRange);
			}
			string dateRangeFrom=StringNormalizer.Normalize(q[QueryParameterNameDateRangeFrom]);
			if(dateRangeFrom!=null && dateRangeFrom!="yyyy-mm-dd")
			{
				criteria.DateRangeFrom=DateTimeSerializer.DeserializeDateISO(dateRangeFrom).Value;
			}
			dateRangeFrom=StringNormalizer.Normalize(q[QueryParameterNameDateRangeTo]);
			if(dateRangeFrom!=null && dateRangeFrom!="yyyy-mm-dd")
			{
				criteria.DateRangeTo=DateTimeSerializer.DeserializeDateISO(dateRangeFrom).Value;
			}
			if(int.TryParse(StringNormalizer.Normalize(q[QueryParameterNameDateInterval]), out var dateRangeInterval) && 
					Enum.IsDefined(typeof(DateInterval), dateRangeInterval))
			{
				criteria.DateInterval=((DateInterval)dateRangeInterval);
			}
			var toIntervalCount=StringNormalizer.ToInt32(StringNormalizer.Normalize(q[QueryParameterNameIntervalCount]));
			if(toIntervalCount!=null && toIntervalCount.Value>=0)
			{
				criteria.IntervalCount=(toIntervalCount);
			}

			if(int.TryParse(StringNormalizer.Normalize(q[QueryParameterNameArchiveDateRange]), out dateRange) &&
				dateRange>=0 && dateRange<=MessageSearchCriteria.DateRangeEnumLast)
			{
				criteria.ArchiveDateRange=((MessageSearchCriteria.DateRangeEnum)dateRange);
			}
			dateRangeFrom=StringNormalizer.Normalize(q[QueryParameterNameArchiveDateRangeFrom]);
			if(dateRangeFrom!=null && dateRangeFrom!="yyyy-mm-dd")
			{
				criteria.ArchiveDateRangeFrom=DateTimeSerializer.DeserializeDateISO(dateRangeFrom).Value;
			}
			dateRangeFrom=StringNormalizer.Normalize(q[QueryParameterNameArchiveDateRangeTo]);
			if(dateRangeFrom!=null && dateRangeFrom!="yyyy-mm-dd")
			{
				criteria.ArchiveDateRangeTo=DateTimeSerializer.DeserializeDateISO(dateRangeFrom).Value;
			}
			if(int.TryParse(StringNormalizer.Normalize(q[QueryParameterNameArchiveDateInterval]), out dateRangeInterval) && 
					Enum.IsDefined(typeof(DateInterval), dateRangeInterval))
			{
				criteria.ArchiveDateInterval=((DateInterval)dateRangeInterval);
			}
			toIntervalCount=StringNormalizer.ToInt32(StringNormalizer.Normalize(q[QueryParameterNameArchiveDateIntervalCount]));
			if(toIntervalCount!=null && toIntervalCount.Value>=0)
			{
				criteria.ArchiveDateIntervalCount=(toIntervalCount);
			}


			var hasAttachments=StringNormalizer.Normalize(q[QueryParameterNameHasAttachments]);
			if(hasAttachments!=null)
			{
				criteria.HasAttachments=(hasAttachments=="1" ? true : false);
			}

			long sizeUnit=1024;
			if(StringNormalizer.Normalize(q[QueryParameterNameSizeUnit])=="M")
			{
				sizeUnit*=1024;
			}
			var sizeMin=StringNormalizer.ToInt64(StringNormalizer.Normalize(q[QueryParameterNameSizeMin]));
			if(sizeMin!=null)
			{
				criteria.SizeMin=(sizeMin.Value*sizeUnit);
			}
			var sizeMax=StringNormalizer.ToInt64(StringNormalizer.Normalize(q[QueryParameterNameSizeMax]));
			if(sizeMax!=null)
			{
				criteria.SizeMax=(sizeMax.Value*sizeUnit);
			}

			if(int.TryParse(StringNormalizer.Normalize(q[QueryParameterNamePriority]), out var priority) &&
				priority>=0 && priority<=MessageSearchCriteria.PriorityEnumLast)
			{
				criteria.Priority=((MessageSearchCriteria.PriorityEnum)priority);
			}

			return criteria;
		}//FromQueryString()

	}//QueryStringMapper
