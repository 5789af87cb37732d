using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren
{
	[DataContract]
	public class SendMessageResult
	{		
		/// <summary>
		/// Rezultat da li je poruka uspe≈°no pro≈°la
		/// </summary>
		/// <value>The result.</value>
		[DataMember]
		[JsonProperty]
		public bool Result { get; set;}

		/// <summary>
		/// Id Poruke od strane servera
		/// </summary>
		/// <value>The message identifier.</value>
		[DataMember]
		[JsonProperty]
		public long MessageId { get; set;}

		/// <summary>
		/// Vreme poslate poruke
		/// </summary>
		/// <value>The time sent.</value>
		[DataMember]
		[JsonProperty]
		public DateTime TimeSent { get;set;}
		}
}
