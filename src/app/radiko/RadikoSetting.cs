using System;
using System.Xml.Serialization;

namespace jp.torlatix.app.radiko
{
	/// <summary>
	/// The listening area and the player page, kept in RadikoSetting.xml.
	/// </summary>
	[XmlRoot("RadikoSetting")]
	public class RadikoSetting
	{
		[XmlAttribute]
		public String AreaID { get; set; }
		[XmlAttribute]
		public String PlayerURL { get; set; }
	}
}
