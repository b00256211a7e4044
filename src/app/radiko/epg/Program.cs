using System;

using System.Xml.Serialization;
using System.Threading;

namespace jp.torlatix.app.radiko.epg
{
	/// <summary>
	/// XMLクラス
	/// </summary>
	[XmlRoot("prog")]
	public class Program
	{
		/// <summary>
		/// Program times are read and written as 14 digits, e.g. 20240101053000 for 05:30:00.
		/// </summary>
		private static String formatString = "yyyyMMddHHmmss";
		[XmlAttribute("ft")]
		public String FromAsString
		{
			get { return this.From.ToString(Program.formatString); }
			// ParseExact throws FormatException for any other length or pattern.
			set { this.From = DateTime.ParseExact(value, Program.formatString, Thread.CurrentThread.CurrentCulture); }
		}
		[XmlIgnore]
		public DateTime From { get; set; }
		[XmlAttribute("to")]
		public String ToAsString
		{
			get { return this.To.ToString(Program.formatString); }
			set { this.To = DateTime.ParseExact(value, Program.formatString, Thread.CurrentThread.CurrentCulture); }
		}
		[XmlIgnore]
		public DateTime To { get; set; }

		[XmlElement("title")]
		public String Title { get; set; }
		[XmlElement("pfm")]
		public String Performer { get; set; }
		[XmlElement("desc")]
		public String Description { get; set; }
		[XmlElement("info")]
		public String Information { get; set; }
		[XmlElement("url")]
		public String URL { get; set; }

		/// <summary>
		/// Two programs are equal when their start, end and title match; performer, description,
		/// info and URL are ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj) { return true; }
			if (!(obj is Program)) { return false; }

			var pg = (Program)obj;
			if ((this.From == pg.From) && (this.To == pg.To) && (this.Title == pg.Title))
			{
				return true;
			}
			return false;
		}
		public override int GetHashCode()
		{
			// A null Title throws here, while Equals copes with it.
			return this.From.GetHashCode() + this.To.GetHashCode() + this.Title.GetHashCode();
		}
	}

}
