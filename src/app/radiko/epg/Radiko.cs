using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jp.torlatix.app.radiko.epg
{
	/// <summary>
	/// radiko's program guide (epgapi.php), read and saved through XmlSerializer.
	/// </summary>
	[XmlRoot("radiko")]
	public class Radiko
	{
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Seconds the guide stays valid from ServeTime.
		/// </summary>
		[XmlElement("ttl")]
		public int TTL { get; set; }

		/// <summary>
		/// The server's time as Unix seconds.
		/// </summary>
		[XmlElement("srvtime")]
		public long ServeTimeAsUnixTime
		{
			get { return (long)this.ServeTime.ToUniversalTime().Subtract(UnixEpoch).TotalSeconds; }
			set { this.ServeTime = UnixEpoch.AddSeconds(value).ToLocalTime(); }
		}
		[XmlIgnore]
		public DateTime ServeTime { get; set; }

		[XmlArray("stations")]
		[XmlArrayItem("station")]
		public List<Station> StationList { get; set; }
	}
}
