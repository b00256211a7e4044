using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace jp.torlatix.setting
{
	/// <summary>
	/// The settings dialog's page tree: a SettingTree element holding Setting elements.
	/// </summary>
	[XmlRoot("SettingTree")]
	public class SettingTree
	{
		[XmlElement("Setting")]
		public List<SettingNode> SettingNodeList { get; set; }

		/// <summary>
		/// Returns the top-level nodes.
		/// </summary>
		public static List<SettingNode> load(TextReader reader)
		{
			return ((SettingTree)new XmlSerializer(typeof(SettingTree)).Deserialize(reader)).SettingNodeList;
		}
	}
}
