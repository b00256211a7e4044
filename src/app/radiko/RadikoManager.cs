/*
 * Serves as the application-wide hub for radio schedule data, settings and timed reservations.
 * Setting RadikoFirst or RadikoSecond feeds requireCache, which turns each not-yet-ended program
 * into a ProgramLine, reuses an equal cached line when one exists, and flags keyword matches for
 * recording. The add and remove methods keep one one-shot System.Threading.Timer per ProgramLine
 * in two dictionaries, each locked on itself. When a timer fires, its callback drops its entry and
 * runs a routed command on the UI thread through Owner's Dispatcher. Settings and the line cache
 * are saved as XML under a per-user folder whose paths the constructor builds.
 */
using System;
using System.IO;
using jp.torlatix.ex;
using jp.torlatix.app;
using System.Collections.Generic;
using jp.torlatix.app.radiko.epg;
using System.Windows;
using jp.torlatix.setting;
using jp.torlatix.app.radiko.reservation;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

namespace jp.torlatix.app.radiko {
	/// <summary>
	/// Property setters raise PropertyChanged for data binding. Reservation changes are reported
	/// separately through ReserveStateChanged, and merge lets an edited clone's settings be written
	/// back.
	/// </summary>
	public class RadikoManager : INotifyPropertyChanged, SettingMergable<RadikoManager> {
		/// <summary>
		/// The constructor stays public, and clone builds further instances from it, so Instance is
		/// the shared object but not the only one that can exist.
		/// </summary>
		public static readonly RadikoManager Instance = new RadikoManager();

		/// <summary>
		/// Bundling the command, line and window in one delegate lets Dispatcher.Invoke pass all
		/// three as arguments when a timer callback marshals work to the UI thread.
		/// </summary>
		private delegate void ProgramLineCommandExecutor(RoutedCommand command, ProgramLine pl, Window owner);
		private static readonly ProgramLineCommandExecutor PLCommandExecutor = new ProgramLineCommandExecutor(executePLCommand);
		/// <summary>
		/// Timer callbacks read Owner both for its Dispatcher and as the command target, so it has
		/// to be set before the first reservation fires.
		/// </summary>
		public TorlatixRadikoWindow Owner { get; set; }
		/// <summary>
		/// The infinite timeout of System.Threading.Timer; used as a due time it stops the timer.
		/// </summary>
		public static readonly TimeSpan DonotWorkTimeSpan = Timeout.InfiniteTimeSpan;

		/// <summary>
		/// Maps each listen-reserved line to its pending timer. The dictionary instance itself is
		/// the lock for add, remove and the timer callback, so the lock is whatever instance the
		/// property returns at that moment.
		/// </summary>
		public Dictionary<ProgramLine, Timer> ListenReservedTimerMap { get { return this._ListenReservedTimerMap; }
			set { this._ListenReservedTimerMap = value; OnPropertyChanged("ListenReservedTimerMap"); }
		}
		/// <summary>
		/// Recording counterpart of ListenReservedTimerMap, locked on itself in the same way.
		/// </summary>
		public Dictionary<ProgramLine, Timer> RecordingReservedTimerMap { get { return this._RecordingReservedTimerMap; }
			set { this._RecordingReservedTimerMap = value; OnPropertyChanged("RecordingReservedTimerMap"); }
		}

		private Dictionary<ProgramLine, Timer> _ListenReservedTimerMap = new Dictionary<ProgramLine, Timer>();
		private Dictionary<ProgramLine, Timer> _RecordingReservedTimerMap = new Dictionary<ProgramLine, Timer>();
		/// <summary>
		/// The line is passed as the command parameter and the owner window as the command target.
		/// </summary>
		private static void executePLCommand(RoutedCommand command, ProgramLine pl, Window owner) { command.Execute(pl, owner); }
		/// <summary>
		/// Ignores lines whose program has already ended, meaning now is at or past ProgramTo. A
		/// line already in the map only re-raises ReserveStateChanged, so callers can always
		/// refresh their view.
		/// </summary>
		public void addListenReserved(ProgramLine pl) {
			DateTime now = DateTime.Now;
			if (now.CompareTo(pl.ProgramTo) >= 0) { return; }
			lock (ListenReservedTimerMap) {
				if (ListenReservedTimerMap.ContainsKey(pl)) {
					RadikoManager.Instance.RaiseReserveStateChanged(pl);
					return;
				}
				// The timer starts with an infinite due time, so it stays idle until Change arms
				// it below. The line goes in as the timer state, which the callback uses to find
				// its map entry.
				Timer timer = new Timer((state) => {
					// The callback runs on a thread pool thread. It drops its own entry from the
					// map under the map's lock, so a timer that fires at once waits for its own
					// insert, and then marshals the command onto the UI thread through Owner's
					// Dispatcher, so Owner must be set before any reservation fires.
					lock (ListenReservedTimerMap) { ListenReservedTimerMap.Remove((ProgramLine)state); }
					Owner.Dispatcher.Invoke(PLCommandExecutor, command.TorlatixRadikoCommands.ListenProgramLineCommand, pl, Owner);
				}, pl, DonotWorkTimeSpan, TimeSpan.Zero); // Timerのコールバックが走ったときの状態として予約情報をセットしておく。StateのNullは受け付けないのでsstate==nullのとき呼ばれたらそれはバグだ。
				// The delay is the gap to the program start. For a program starting in 5 minutes
				// the timer fires after 5 minutes, while one that began 2 minutes ago and is still
				// running gives a negative gap that is clamped to fire at once.
				TimeSpan ts = pl.ProgramFrom.Subtract(now);
				if (ts.CompareTo(TimeSpan.Zero) < 0) {
					ts = TimeSpan.Zero;
				}
				// A period of zero makes the timer fire a single time.
				timer.Change(ts, TimeSpan.Zero);
				// The entry is stored while the lock is still held, so even a zero-delay callback
				// blocks on the lock until this insert is done.
				ListenReservedTimerMap[pl] = timer;
				RadikoManager.Instance.RaiseReserveStateChanged(pl);
			}
		}
		/// <summary>
		/// When the line has no timer, only the event is raised. When Change reports failure, a
		/// message is shown and both the entry and the timer are left in place with no event.
		/// </summary>
		public void removeListenReserved(ProgramLine pl) {
			lock (ListenReservedTimerMap) {
				if (!ListenReservedTimerMap.ContainsKey(pl)) {
					RadikoManager.Instance.RaiseReserveStateChanged(pl);
					return;
				}
				Timer timer = ListenReservedTimerMap[pl];
				// Setting the due time to infinite stops the timer before it is disposed.
				bool result = timer.Change(DonotWorkTimeSpan, TimeSpan.Zero);
				if (!result) {
					MessageBox.Show("予約聴取の停止に失敗しました。既に実施されている可能性があります。");
					return;
				}
				timer.Dispose();
				ListenReservedTimerMap.Remove(pl);
				RadikoManager.Instance.RaiseReserveStateChanged(pl);
			}
		}
		/// <summary>
		/// Works like addListenReserved, but fires early by RecordingSetting.StartHaste seconds, so
		/// RecordingSetting must be loaded before this is called.
		/// </summary>
		public void addRecordingReserved(ProgramLine pl) {
			DateTime now = DateTime.Now;
			if (now.CompareTo(pl.ProgramTo) >= 0) { return; }
			lock (RecordingReservedTimerMap) {
				if (RecordingReservedTimerMap.ContainsKey(pl)) {
					RadikoManager.Instance.RaiseReserveStateChanged(pl);
					return;
				}
				// Same callback shape as the listen timer: remove the entry under the map lock,
				// then run RecordingProgramLineCommand on the UI thread.
				Timer timer = new Timer((state) => {
					lock (RecordingReservedTimerMap) { RecordingReservedTimerMap.Remove((ProgramLine)state); }
					Owner.Dispatcher.Invoke(PLCommandExecutor, command.TorlatixRadikoCommands.RecordingProgramLineCommand, pl, Owner);
				}, pl, DonotWorkTimeSpan, TimeSpan.Zero); // Timerのコールバックが走ったときの状態として予約情報をセットしておく。StateのNullは受け付けないのでsstate==nullのとき呼ばれたらそれはバグだ。
				TimeSpan ts = pl.ProgramFrom.Subtract(now);
				// タイマーで呼ばれるのが録画開始時間なので、開始時間の前にお膳立てしておきたい場合に時刻をRecordingSetting.StartHaste分早める必要がある。
				ts = ts.Add(new TimeSpan(Instance.RecordingSetting.StartHaste * TimeSpan.TicksPerSecond * -1L));
				// StartHaste is counted in seconds, so a StartHaste of 30 with the program starting
				// in 10 minutes fires the timer after 9 minutes 30 seconds. If the lead time is
				// longer than the time left, the delay clamps to zero and recording starts at once.
				if (ts.CompareTo(TimeSpan.Zero) < 0) {
					ts = TimeSpan.Zero;
				}
				// One-shot firing, as with listen reservations.
				timer.Change(ts, TimeSpan.Zero);
				RecordingReservedTimerMap[pl] = timer;
				RadikoManager.Instance.RaiseReserveStateChanged(pl);
			}
		}
		/// <summary>
		/// Mirrors removeListenReserved for recording timers, with the same handling of a missing
		/// line and of a failed Change.
		/// </summary>
		public void removeRecordingReserved(ProgramLine pl) {
			lock (RecordingReservedTimerMap) {
				if (!RecordingReservedTimerMap.ContainsKey(pl)) {
					RadikoManager.Instance.RaiseReserveStateChanged(pl);
					return;
				}
				Timer timer = RecordingReservedTimerMap[pl];
				bool result = timer.Change(DonotWorkTimeSpan, TimeSpan.Zero);
				if (!result) {
					MessageBox.Show("予約録音の停止に失敗しました。既に実施されている可能性があります。");
					return;
				}
				timer.Dispose();
				RecordingReservedTimerMap.Remove(pl);
				RadikoManager.Instance.RaiseReserveStateChanged(pl);
			}
		}
		/// <summary>
		/// Handlers run synchronously on the thread that called the add or remove method. Timer
		/// callbacks remove their entries without raising this event.
		/// </summary>
		public delegate void ReserveStateChangedHandler(ProgramLine pl);
		public event RadikoManager.ReserveStateChangedHandler ReserveStateChanged;
		private void RaiseReserveStateChanged(ProgramLine pl) { if (ReserveStateChanged != null) { ReserveStateChanged(pl); } }

		/// <summary>
		/// Every setting property raises PropertyChanged on assignment. The load methods fill them
		/// in, and the reservation code reads RecordingSetting and ReservationSetting without
		/// checking for null.
		/// </summary>
		private RadikoSetting _Setting;
		public RadikoSetting Setting {
			get { return this._Setting; }
			set { this._Setting = value; this.OnPropertyChanged("Setting"); }
		}
		private NotificationSetting _NotificationSetting;
		public NotificationSetting NotificationSetting {
			get { return this._NotificationSetting; }
			set { this._NotificationSetting = value; this.OnPropertyChanged("NotificationSetting"); }
		}
		private RecordingSetting _RecordingSetting;
		public RecordingSetting RecordingSetting {
			get { return this._RecordingSetting; }
			set { this._RecordingSetting = value; this.OnPropertyChanged("RecordingSetting"); }
		}
		private ReservationSetting _ReservationSetting;
		public ReservationSetting ReservationSetting {
			get { return this._ReservationSetting; }
			set { this._ReservationSetting = value; this.OnPropertyChanged("ReservationSetting"); }
		}

		/// <summary>
		/// Guards ProgramLineMap, CachedProgramLineMap and CachedProgramLineList together, so the
		/// three stay consistent with each other.
		/// </summary>
		private object ProgramLineLock = new object();
		/// <summary>
		/// Looks up lines by station, then program. Entries are only ever added here, in
		/// requireCache.
		/// </summary>
		private Dictionary<Station, Dictionary<Program, ProgramLine>> _ProgramLineMap = new Dictionary<Station, Dictionary<Program, ProgramLine>>();
		public Dictionary<Station, Dictionary<Program, ProgramLine>> ProgramLineMap { get { return this._ProgramLineMap; } private set { this._ProgramLineMap = value; } }
		/// <summary>
		/// Maps a line to the cached instance equal to it. A freshly built line can then be swapped
		/// for the cached one and keep its flags, which only works because equality compares line
		/// contents.
		/// </summary>
		private Dictionary<ProgramLine, ProgramLine> CachedProgramLineMap = new Dictionary<ProgramLine, ProgramLine>();
		/// <summary>
		/// The list exposed for binding. It holds the same instances as the values of
		/// CachedProgramLineMap.
		/// </summary>
		private List<ProgramLine> _CachedProgramLineList = new List<ProgramLine>();
		public List<ProgramLine> CachedProgramLineList { get { return this._CachedProgramLineList; } set { this._CachedProgramLineList = value; this.OnPropertyChanged("CachedProgramLineList"); } }

		/// <summary>
		/// Walks every station and program of the given data under ProgramLineLock, skipping
		/// programs whose end time has passed. It raises one PropertyChanged after the lock is
		/// released, and only if a line was added.
		/// </summary>
		public void requireCache(Radiko radiko) {
			bool isUpdate = false;
			DateTime now = DateTime.Now;
			lock (ProgramLineLock) {
				foreach (Station station in radiko.StationList) {
					foreach (Program program in station.ProgramList) {
						if (now.CompareTo(program.To) < 0) {

							if (!ProgramLineMap.ContainsKey(station)) {
								ProgramLineMap[station] = new Dictionary<Program, ProgramLine>();
							}
							if (!ProgramLineMap[station].ContainsKey(program)) {
								ProgramLine pl = new ProgramLine() { StationID = station.ID, StationName = station.Name, ProgramFrom = program.From, ProgramTo = program.To, ProgramTitle = program.Title, ProgramPerformer = program.Performer, ProgramDescription = program.Description };
								// Reusing the cached instance keeps state set on it earlier, such
								// as isRecordingReserved, when new schedule data arrives for the
								// same program.
								if (CachedProgramLineList.Contains(pl)) {
									ProgramLineMap[station][program] = CachedProgramLineMap[pl];
								} else {
									ProgramLineMap[station][program] = pl;
								}
							}
							ProgramLine plNew = ProgramLineMap[station][program];
							// Only lines new to the cache are tested against keywords, and the
							// first matching keyword ends the search.
							if (!CachedProgramLineList.Contains(plNew)) { //キャッシュに方がなければ追加
								// ここで録音予約がされているかを判定
								if (this.RecordingSetting.RTMPDumpProgramPath != null) { // 録音するための準備が整っているか？
									foreach (ReservationKeyword keyword in this.ReservationSetting.KeywordList) {
										if (keyword.isMatch(plNew)) {
											plNew.isRecordingReserved = true; break;
										}
									}
								}
								CachedProgramLineList.Add(plNew);
								CachedProgramLineMap[plNew] = plNew;
								isUpdate = true;
							}
						}
					}
				}
			}
			if (isUpdate) {
				OnPropertyChanged("CachedProgramLineList");
			}
		}
		/// <summary>
		/// Flags cached lines that match any keyword and are neither recording nor already
		/// reserved, then returns how many were newly flagged. For example, three lines where two
		/// match and one of those is already reserved give 1. No events are raised.
		/// </summary>
		public int researchKeywordReservation() {
			int result = 0;
			// Without a recording path, a notification is queued and nothing is flagged.
			if (this.RecordingSetting.RTMPDumpProgramPath == null) {
				NotificationManager.Instance.addException("録音設定が行われていません。");
				return 0;
			}
			lock (ProgramLineLock) {
				foreach (ProgramLine plCached in CachedProgramLineList) {
					foreach (ReservationKeyword keyword in this.ReservationSetting.KeywordList) {
						if (keyword.isMatch(plCached) && !plCached.isRecording && !plCached.isRecordingReserved) {
							plCached.isRecordingReserved = true;
							result++;
							break;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Returns the cached instance for a station and program known to ProgramLineMap. An
		/// unknown pair throws, with the station ID, name and program title in the message.
		/// </summary>
		public ProgramLine getCachedProgramLine(Station s, Program p) {
			lock (ProgramLineLock) { // スタックトレースに出したい
				if (ProgramLineMap.ContainsKey(s) && ProgramLineMap[s].ContainsKey(p)) {
					return CachedProgramLineMap[ProgramLineMap[s][p]];
				}
				throw new Exception(s.ID + " : " + s.Name + " : " + p.Title + "キャッシュに登録されていません。");
			}
		}

		private Radiko _RadikoFirst;
		/// <summary>
		/// The setter raises PropertyChanged before building the cache. A null value clears the
		/// property but leaves the cache untouched.
		/// </summary>
		public Radiko RadikoFirst {
			get { return this._RadikoFirst; }
			set {
				this._RadikoFirst = value; this.OnPropertyChanged("RadikoFirst");
				if (value != null) {
					requireCache(value);
				}
			}
		}
		private Radiko _RadikoSecond;
		/// <summary>
		/// Behaves like RadikoFirst, feeding non-null values to requireCache.
		/// </summary>
		public Radiko RadikoSecond {
			get { return this._RadikoSecond; }
			set {
				this._RadikoSecond = value;
				OnPropertyChanged("RadikoSecond");
				if (value != null) {
					requireCache(value);
				}
			}
		}

		/// <summary>
		/// The window settings are plain notifying properties. This class does not load or save
		/// them.
		/// </summary>
		private WindowSetting _TorlatixRadikoWindowSetting;
		public WindowSetting TorlatixRadikoWindowSetting {
			get { return this._TorlatixRadikoWindowSetting; }
			set { this._TorlatixRadikoWindowSetting = value; this.OnPropertyChanged("TorlatixRadikoWindowSetting"); }
		}
		private WindowSetting _RealTimeEPGWindowSetting;
		public WindowSetting RealTimeEPGWindowSetting {
			get { return this._RealTimeEPGWindowSetting; }
			set { this._RealTimeEPGWindowSetting = value; this.OnPropertyChanged("RealTimeEPGWindowSetting"); }
		}
		private WindowSetting _EPGWindowSetting;
		public WindowSetting EPGWindowSetting {
			get { return this._EPGWindowSetting; }
			set { this._EPGWindowSetting = value; this.OnPropertyChanged("EPGWindowSetting"); }
		}
		private WindowSetting _NotificationWindowSetting;
		public WindowSetting NotificationWindowSetting {
			get { return this._NotificationWindowSetting; }
			set { this._NotificationWindowSetting = value; this.OnPropertyChanged("NotificationWindowSetting"); }
		}
		private WindowSetting _SettingWindowSetting;
		public WindowSetting SettingWindowSetting {
			get { return this._SettingWindowSetting; }
			set { this._SettingWindowSetting = value; this.OnPropertyChanged("SettingWindowSetting"); }
		}

		//設定読み記録指定
		public void saveNotificationSetting() {
			EXMLSerializer.saveXML(NotificationSettingFile, this.NotificationSetting);
		}

		/// <summary>
		/// A null result from loadXML is replaced with a default instance, so the property is
		/// non-null after loading. The other load methods follow the same pattern.
		/// </summary>
		public void loadNotificationSetting() {
			NotificationSetting setting = (NotificationSetting)EXMLSerializer.loadXML(NotificationSettingFile, typeof(NotificationSetting));
			if (setting == null) {
				setting = new NotificationSetting();
			}
			this.NotificationSetting = setting;
		}

		public void saveRecordingSetting() {
			EXMLSerializer.saveXML(RecordingSettingFile, this.RecordingSetting);
		}

		public void loadRecordingSetting() {
			RecordingSetting setting = (RecordingSetting)EXMLSerializer.loadXML(RecordingSettingFile, typeof(RecordingSetting));
			if (setting == null) {
				setting = new RecordingSetting();
			}
			this.RecordingSetting = setting;
		}

		public void saveReservationSetting() {
			EXMLSerializer.saveXML(ReservationSettingFile, this.ReservationSetting);
		}

		public void loadReservationSetting() {
			ReservationSetting setting = (ReservationSetting)EXMLSerializer.loadXML(ReservationSettingFile, typeof(ReservationSetting));
			if (setting == null) {
				setting = new ReservationSetting();
			}
			this.ReservationSetting = setting;
		}

		/// <summary>
		/// Serializes the values of CachedProgramLineMap, copied into a new List so the serializer
		/// gets a List&lt;ProgramLine&gt;.
		/// </summary>
		public void saveCachedProgramLineList() {
			EXMLSerializer.saveXML(CachedProgramLineListFile, new List<ProgramLine>(CachedProgramLineMap.Values));
		}

		/// <summary>
		/// Adds saved lines whose program has not ended and that are not already cached, to both
		/// the list and the map. ProgramLineMap is left alone, and nothing is done when the file
		/// yields null.
		/// </summary>
		public void loadCachedProgramLineList() {
			bool isUpdate = false;
			List<ProgramLine> plList = (List<ProgramLine>)EXMLSerializer.loadXML(CachedProgramLineListFile, typeof(List<ProgramLine>));
			if (plList == null) {
				return;
			}
			DateTime now = DateTime.Now;
			lock (ProgramLineLock) {
				foreach (ProgramLine pl in plList) {
					if (now.CompareTo(pl.ProgramTo) < 0 && !CachedProgramLineList.Contains(pl)) {
						CachedProgramLineList.Add(pl);
						CachedProgramLineMap[pl] = pl;
						isUpdate = true;
					}
				}
			}
			if (isUpdate) {
				OnPropertyChanged("CachedProgramLineList");
			}
		}

		public string Title { get; private set; }
		public string Version { get; private set; }
		/// <summary>
		/// Built as ProductName followed by a slash and FileVersion, both taken from the executing
		/// assembly's file version info.
		/// </summary>
		public string UserAgent { get; private set; }

		public string SettingFileDirectory { get; private set; }
		public FileInfo RadikoSettingFile;
		private FileInfo NotificationSettingFile;
		private FileInfo RecordingSettingFile;
		private FileInfo ReservationSettingFile;
		public FileInfo RadikoFirstFile;
		public FileInfo RadikoSecondFile;
		public FileInfo TorlatixRadikoWindowSettingFile;
		public FileInfo RealTimeEPGWindowSettingFile;
		public FileInfo EPGWindowSettingFile;
		public FileInfo NotificationWindowSettingFile;
		public FileInfo SettingWindowSettingFile;
		public FileInfo CachedProgramLineListFile;
		/// <summary>
		/// Builds the settings folder as LocalApplicationData, then CompanyName, then ProductName,
		/// ending with a separator. Each file path is that folder plus a fixed name. Nothing is
		/// created or loaded here.
		/// </summary>
		public RadikoManager() {
			Assembly topExeAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(topExeAssembly.Location);
			this.Title = fileVersionInfo.ProductName;
			this.Version = fileVersionInfo.FileVersion;
			this.UserAgent = fileVersionInfo.ProductName + "/" + fileVersionInfo.FileVersion;
			this.SettingFileDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + fileVersionInfo.CompanyName + Path.DirectorySeparatorChar + fileVersionInfo.ProductName + Path.DirectorySeparatorChar;
			this.RadikoSettingFile = new FileInfo(this.SettingFileDirectory + "RadikoSetting.xml");
			this.NotificationSettingFile = new FileInfo(this.SettingFileDirectory + "NotificationSetting.xml");
			this.RecordingSettingFile = new FileInfo(this.SettingFileDirectory + "RecordingSetting.xml");
			this.ReservationSettingFile = new FileInfo(this.SettingFileDirectory + "ReservationSetting.xml");
			this.RadikoFirstFile = new FileInfo(this.SettingFileDirectory + "Radiko_0.xml");
			this.RadikoSecondFile = new FileInfo(this.SettingFileDirectory + "Radiko_1.xml");
			this.TorlatixRadikoWindowSettingFile = new FileInfo(this.SettingFileDirectory + "TorlatixRadikoWindowSetting.xml");
			this.RealTimeEPGWindowSettingFile = new FileInfo(this.SettingFileDirectory + "RealTimeEPGWindowSetting.xml");
			this.EPGWindowSettingFile = new FileInfo(this.SettingFileDirectory + "EPGWindowSetting.xml");
			this.NotificationWindowSettingFile = new FileInfo(this.SettingFileDirectory + "NotificationWindowSetting.xml");
			this.SettingWindowSettingFile = new FileInfo(this.SettingFileDirectory + "SettingWindowSetting.xml");
			this.CachedProgramLineListFile = new FileInfo(this.SettingFileDirectory + "CachedProgramLineList.xml"); // windowSetting以外になったorz
		}
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Invoked on whatever thread changed the property.
		/// </summary>
		private void OnPropertyChanged(string propertyName) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); } }

		/// <summary>
		/// Expired lines are collected first and removed afterwards, because removing from the list
		/// while enumerating it would throw. Only CachedProgramLineList is pruned;
		/// CachedProgramLineMap keeps those entries.
		/// </summary>
		public void cleanupCacheProgramList() {
			bool isUpdate = false;
			lock (ProgramLineLock) {
				List<ProgramLine> willRemoving = new List<ProgramLine>();
				DateTime now = DateTime.Now;
				foreach (ProgramLine pl in CachedProgramLineList) {
					if (now.CompareTo(pl.ProgramTo) >= 0) {
						isUpdate = true;
						willRemoving.Add(pl);
					}
				}
				foreach (ProgramLine pl in willRemoving) {
					CachedProgramLineList.Remove(pl);
					// ProgramLineMapを使っていないので削除する必要がない。(entryPoint内での話)
					// Radikoインスタンスにもキャッシュが残っているがこれらをクリーンアップするSetterは無い。
				}
			}
			if (isUpdate) {
				OnPropertyChanged("CachedProgramLineList");
			}
		}

		/// <summary>
		/// Returns a fresh instance holding clones of only the recording and reservation settings.
		/// That makes it a safe copy to edit and later pass to merge.
		/// </summary>
		public RadikoManager clone() {
			return new RadikoManager() { RecordingSetting = this.RecordingSetting.clone(), ReservationSetting = this.ReservationSetting.clone(), };
		}

		/// <summary>
		/// Merges both settings into this instance's existing objects, then writes both files.
		/// </summary>
		public void merge(RadikoManager radiko) {
			this.RecordingSetting.merge(radiko.RecordingSetting);
			this.ReservationSetting.merge(radiko.ReservationSetting);
			saveRecordingSetting();
			saveReservationSetting();
		}

	}
}
