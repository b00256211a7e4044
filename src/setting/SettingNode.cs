using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace jp.torlatix.setting
{
	[XmlRoot("Setting")]
	public class SettingNode
	{
		[XmlAttribute]
		public String ID { get; set; }

		[XmlAttribute]
		public String Name { get; set; }

		[XmlAttribute]
		public String Title { get; set; }

		[XmlAttribute]
		public String View { get; set; }

		/// <summary>
		/// When the attribute is absent from the XML, the default is true.
		/// </summary>
		bool _isViewScrollRequired = true;
		[XmlAttribute]
		public bool isViewScrollRequired
		{
			get { return this._isViewScrollRequired; }
			set { this._isViewScrollRequired = value; }
		}

		[XmlElement("Setting")]
		public List<SettingNode> SettingNodeList { get; set; }

		/// <summary>
		/// Equality and the hash use only ID, so two nodes with the same ID are treated as the same
		/// key.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj) { return true; }
			if (!(obj is SettingNode)) { return false; }

			SettingNode sn = (SettingNode)obj;
			if (this.ID == sn.ID)
			{
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// A node whose ID is null throws here; every node used as a key needs an ID.
			return this.ID.GetHashCode();
		}
	}
}
