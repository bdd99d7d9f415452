/*
 * Wraps a non-null CacheEntry as a MIME part, so callers can find entity parts by their type.
 */
using System;

namespace MimeEntities
{
	public class MimeEntityPart : MimePartBase
	{
		public MimeEntityPart(CacheEntry mimeEntity)
		{
			if (mimeEntity == null)
				throw new ArgumentNullException("mimeEntity");

			_entity = mimeEntity;
		}

		public CacheEntry Entity
		{
			get
			{
				return _entity;
			}
		}

		private CacheEntry _entity;
	}
}
