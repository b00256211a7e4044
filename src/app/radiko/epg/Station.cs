using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace jp.torlatix.app.radiko.epg
{
	/// <summary>
	/// One station of the guide with its programs (scd/progs/prog).
	/// </summary>
	public class Station
	{
		[XmlAttribute("id")]
		public String ID { get; set; }
		[XmlElement("name")]
		public String Name { get; set; }

		[XmlElement("scd")]
		public StationSchedule Schedule { get; set; }
		[XmlIgnore]
		public List<Program> ProgramList { get { return this.Schedule.ProgramList; } }

		public class StationSchedule
		{
			[XmlArray("progs")]
			[XmlArrayItem("prog")]
			public List<Program> ProgramList { get; set; }
		}

		/// <summary>
		/// A station is the same station in every guide it is read from, so it is equal by its ID.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj) { return true; }
			if (!(obj is Station)) { return false; }
			return this.ID == ((Station)obj).ID;
		}
		public override int GetHashCode()
		{
			return this.ID.GetHashCode();
		}
	}
}
