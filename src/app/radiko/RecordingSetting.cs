/*
 * Holds the recording options (rtmpdump executable path, output folder, lead and lag seconds,
 * reservation-cancel flags and two file name format strings) as an XML-serializable object. Every
 * setter raises PropertyChanged, so UI bindings follow changes. XmlSerializer builds it through
 * the parameterless constructor, which leaves the format strings at their defaults unless the XML
 * supplies others. clone produces an independent copy, and merge copies another instance's values
 * into this one through the setters, so each copied property notifies this object's subscribers.
 */
using System;
using System.Linq.Expressions;
using jp.torlatix.setting;

using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Media.Animation;


namespace jp.torlatix.app.radiko
{
    /// <summary>
    /// 録音での設定を保持するクラスです。
    /// </summary>
    [XmlRoot("RecordingSetting")]
    public class RecordingSetting : INotifyPropertyChanged, SettingMergable<RecordingSetting>
    {

        /// <summary>
        /// Composite format string where {1} is written twice, as an 8-digit date and then a
        /// 6-digit time, and index 2 is skipped; String.Format still needs at least four arguments
        /// because {3} is used, otherwise it throws FormatException.
        /// </summary>
        [XmlIgnore]
        public static readonly String DefaultRealTimeRecordingFileNameFormat = "{0}_{1:yyyyMMdd}_{1:HHmmss}_{3}";
        /// <summary>
        /// Same layout with {2} added as a second date/time pair after {1}, so a reserved
        /// recording's name carries both timestamps; it also needs four arguments.
        /// </summary>
        [XmlIgnore]
		public static readonly String DefaultReserveRecordingFileNameFormat = "{0}_{1:yyyyMMdd}_{1:HHmmss}_{2:yyyyMMdd}_{2:HHmmss}_{3}";

		private String _RTMPDumpProgramPath;
        private String _RecordingDataDirectoryPath;
        /// <summary>
        /// Backing fields for the lead and lag seconds; nothing clamps them, so zero or negative
        /// values are stored as given.
        /// </summary>
        private Int64 _StartHaste;
        private Int64 _FinishDelay;
        private Boolean _isCancelReservationWhenStarted;
        private Boolean _isCancelReservationWhenStopped;

        /// <summary>
        /// Initialised from the defaults, so both a fresh instance and one deserialized from XML
        /// that lacks these elements still have usable formats.
        /// </summary>
        [XmlIgnore]
        private String _RealTimeRecordingFileNameFormat = DefaultRealTimeRecordingFileNameFormat;

        [XmlIgnore]
        private String _ReserveRecordingFileNameFormat = DefaultReserveRecordingFileNameFormat;

        /// <summary>
        /// rtmpdumpプログラムの実行ファイルのフルパスを設定・取得します。
        /// </summary>
        [XmlAttribute]
        public String RTMPDumpProgramPath
        {
            get
            {
                return _RTMPDumpProgramPath;
            }
            set
            {
                // Each setter stores the value and raises PropertyChanged unconditionally, even
                // when the new value equals the old one.
                _RTMPDumpProgramPath = value;
                OnPropertyChanged("RTMPDumpProgramPath");
            }
        }

        /// <summary>
        /// 録音データの保存先ディレクトリのフルパスを設定・取得します。
        /// </summary>
        [XmlAttribute]
        public String RecordingDataDirectoryPath
        {
            get
            {
                return _RecordingDataDirectoryPath;
            }
            set
            {
                _RecordingDataDirectoryPath = value;
                OnPropertyChanged("RecordingDataDirectoryPath");
            }
        }

        /// <summary>
        /// 開始時刻よりも何秒前から処理を開始するかの秒数。
        /// </summary>
        [XmlAttribute]
        public Int64 StartHaste
        {
            get
            {
                return _StartHaste;
            }
            set
            {
                _StartHaste = value;
                OnPropertyChanged("StartHaste");
            }
        }

        /// <summary>
        /// 終了時刻よりも何秒後に処理を撤収するかの秒数。
        /// </summary>
        [XmlAttribute]
        public Int64 FinishDelay
        {
            get
            {
                return _FinishDelay;
            }
            set
            {
                _FinishDelay = value;
                OnPropertyChanged("FinishDelay");
            }
        }

        /// <summary>
        /// 録音が始まった時に予約をキャンセルするならばtrue、さなければfalse。
        /// </summary>
        [XmlElement]
        public Boolean isCancelReservationWhenStarted
        {
            get
            {
                return _isCancelReservationWhenStarted;
            }
            set
            {
                _isCancelReservationWhenStarted = value;
                OnPropertyChanged("isCancelReservationWhenStarted");
            }
        }

        /// <summary>
        /// 録音が終わった時に予約をキャンセルするならばtrue、さなければfalse。
        /// </summary>
        [XmlElement]
        public Boolean isCancelReservationWhenStopped
        {
            get
            {
                return _isCancelReservationWhenStopped;
            }
            set
            {
                _isCancelReservationWhenStopped = value;
                OnPropertyChanged("isCancelReservationWhenStopped");
            }
        }

        /// <summary>
        /// 再生時の録音での出力ファイル名。
        /// </summary>
        [XmlElement]
        public String RealTimeRecordingFileNameFormat
        {
            get
            {
                return _RealTimeRecordingFileNameFormat;
            }
            set
            {
                _RealTimeRecordingFileNameFormat = value;
                OnPropertyChanged("RealTimeRecordingFileNameFormat");
            }
        }
        /// <summary>
        /// 予約時の録音での出力ファイル名。
        /// </summary>
        [XmlElement]
        public String ReserveRecordingFileNameFormat
        {
            get
            {
                return _ReserveRecordingFileNameFormat;
            }
            set
            {
                _ReserveRecordingFileNameFormat = value;
                OnPropertyChanged("ReserveRecordingFileNameFormat");
            }
        }

        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, and the null check skips the call when
        /// nothing is subscribed. The names the setters pass must match the property names exactly,
        /// because bindings match on that string.
        /// </summary>
        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; fields other than the two
        /// formats start at null, 0 or false.
        /// </summary>
        public RecordingSetting()
        {
        }

        /// <summary>
        /// Returns a new instance with all eight properties copied through the object initializer.
        /// The copy starts with no subscribers, so these sets fire nothing. Later changes to either
        /// object leave the other alone, because strings are immutable and the rest are value
        /// types.
        /// </summary>
        public RecordingSetting clone()
        {
            return new RecordingSetting
            {
                RTMPDumpProgramPath = this.RTMPDumpProgramPath,
                RecordingDataDirectoryPath = this.RecordingDataDirectoryPath,

                StartHaste = this.StartHaste,
                FinishDelay = this.FinishDelay,
                isCancelReservationWhenStarted = isCancelReservationWhenStarted,
                isCancelReservationWhenStopped = isCancelReservationWhenStopped,
                RealTimeRecordingFileNameFormat = this.RealTimeRecordingFileNameFormat,
                ReserveRecordingFileNameFormat = this.ReserveRecordingFileNameFormat
            };
        }

        /// <summary>
        /// Overwrites every property of this instance with settingObject's values, raising
        /// PropertyChanged once per property even when a value is unchanged. Null values are copied
        /// as they are, and a null settingObject throws NullReferenceException before anything is
        /// written.
        /// </summary>
        public void merge(RecordingSetting settingObject)
        {
            this.RTMPDumpProgramPath = settingObject.RTMPDumpProgramPath;
            this.RecordingDataDirectoryPath = settingObject.RecordingDataDirectoryPath;

            this.StartHaste = settingObject.StartHaste;
            this.FinishDelay = settingObject.FinishDelay;
            isCancelReservationWhenStarted = settingObject.isCancelReservationWhenStarted;
            isCancelReservationWhenStopped = settingObject.isCancelReservationWhenStopped;
            RealTimeRecordingFileNameFormat = settingObject.RealTimeRecordingFileNameFormat;
            ReserveRecordingFileNameFormat = settingObject.ReserveRecordingFileNameFormat;
        }
    }
}
