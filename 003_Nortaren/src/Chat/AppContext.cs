/*
 * Carries chat session details as five independently settable values: KonferenceName,
 * AppInternalName, UserId, SenderCollection and SenderId.
 */
using System;

namespace Nortaren.Chat
{
	public class AppContext
	{
		public string KonferenceName
		{
			get;
			set;
		}
		
		public string AppInternalName
		{
			get;
			set;
		}
		
		public Guid UserId
		{
			get;
			set;
		}

		public string SenderCollection
		{
			get;
			set;
		}

		public long SenderId
		{
			get;
			set;
		}

	}
}
