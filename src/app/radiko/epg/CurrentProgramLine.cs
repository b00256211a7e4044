/*
 * Describes one row for a station's current program, with change notification for data binding.
 * Two lines are equal when station ID, start, end and title all match. StationName is left out of
 * the comparison, so a rename alone does not make lines differ. The backing fields are public, and
 * writing them directly raises no PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace jp.torlatix.app.radiko.epg {
	public class CurrentProgramLine : INotifyPropertyChanged {

		#region プロパティ
		public string StationID {
			get { return this._StationID; }
			set { this._StationID = value; OnPropertyChanged("StationID"); }
		}
		public string _StationID;

		public string StationName {
			get { return this._StationName; }
			set { this._StationName = value; OnPropertyChanged("StationName"); }
		}
		public string _StationName;

		public DateTime? ProgramFrom {
			get { return this._ProgramFrom; }
			set { this._ProgramFrom = value; OnPropertyChanged("ProgramFrom"); }
		}
		public DateTime? _ProgramFrom;

		public DateTime? ProgramTo {
			get { return this._ProgramTo; }
			set { this._ProgramTo = value; OnPropertyChanged("ProgramTo"); }
		}
		public DateTime? _ProgramTo;

		public string ProgramTitle {
			get { return this._ProgramTitle; }
			set { this._ProgramTitle = value; OnPropertyChanged("ProgramTitle"); }
		}
		public string _ProgramTitle;
		#endregion

		#region イベント

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName) {
			if(PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
		}
		#endregion

		public override bool Equals(object obj) {
			if(object.ReferenceEquals(this, obj)) { return true; }
			// The is check is false for null, so null never equals a line.
			if(!(obj is CurrentProgramLine)) { return false; }

			var rhs = (CurrentProgramLine)obj;
			// String != compares values ordinally, and two null IDs count as equal.
			if(this.StationID != rhs.StationID) { return false; }
			// Lifted nullable comparison: two null times are equal, while null against any value
			// is unequal.
			if(this.ProgramFrom != rhs.ProgramFrom) { return false; }
			if(this.ProgramTo != rhs.ProgramTo) { return false; }
			if(this.ProgramTitle != rhs.ProgramTitle) { return false; }

			return true;
		}

		/// <summary>
		/// Hashes the same four fields as Equals, so equal lines get equal hashes. A null time adds
		/// 0, and a null string hashes as an empty one.
		/// </summary>
		public override int GetHashCode() {
			return (this.StationID ?? "").GetHashCode() + this.ProgramFrom.GetHashCode() + this.ProgramTo.GetHashCode() + (this.ProgramTitle ?? "").GetHashCode();
		}
	}
}
