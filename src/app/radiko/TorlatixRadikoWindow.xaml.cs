/*
 * Hosts a browser control that plays the chosen station and trims the loaded player page down to
 * its controls. The station combo box is bound to the station list, and each selection change
 * navigates the browser. Commands from the programme-guide windows reach the handlers here, which
 * pass listening, recording and reservation work to the RadikoManager and RecordingManager
 * singletons. Three flags record how far the browser has got and whether page trimming has been
 * turned off. NotificationSetting is a separate XML-serialised set of notification switches.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Xml.Serialization;
using jp.torlatix.ex;
using jp.torlatix.ui;
using jp.torlatix.ui.validator;
using jp.torlatix.app.radiko.epg;
using RadikoStation =jp.torlatix.app.radiko.epg.Station;

namespace jp.torlatix.app.radiko {
	public partial class TorlatixRadikoWindow : Window {

		/// <summary>
		/// Set by either catch in the LoadCompleted handler. Once set, every later load skips page
		/// trimming and the browser stays at height 160.
		/// </summary>
		private bool isDLLMissed = false;
		/// <summary>
		/// Set on the first Navigated event, so a re-listen can fall back to Refresh before any
		/// load has completed.
		/// </summary>
		private bool isNavigatedCalled = false;
		/// <summary>
		/// Set on every LoadCompleted. Once true, a re-listen reloads the station by passing
		/// through about:blank.
		/// </summary>
		private bool isLoadCompletedCallable = false;

		public RealTimeEPGWindow RealTimeEPGWindow { get; set; }

		public EPGWindow EPGWindow { get; set; }

		public TorlatixRadikoWindow() {
			InitializeComponent();
			RadikoManager.Instance.TorlatixRadikoWindowSetting.bind(this);

			initializeBinding();

			// Closing the window stops every recording before the window settings are written back
			// to their XML file.
			this.Closed += delegate {
				RecordingManager.Instance.stopAllRecording();
				NotificationManager.Instance.disposeWindow();
				EXMLSerializer.saveXML(RadikoManager.Instance.TorlatixRadikoWindowSettingFile, RadikoManager.Instance.TorlatixRadikoWindowSetting);
			};

			RadikoPlayerBrowser.Navigated += delegate {
				isNavigatedCalled = true;
			};

			// Runs after every completed load, including loads of about:blank.
			RadikoPlayerBrowser.LoadCompleted += delegate(object sender, NavigationEventArgs e) {

				isLoadCompletedCallable = true;

				if (isDLLMissed) {
					return;
				}

				try {
					mshtml.HTMLDocument d = this.RadikoPlayerBrowser.Document as mshtml.HTMLDocument;
					// Pages without a "header" element, such as about:blank, return here, which
					// also skips the SizeToContent reset at the end of the handler.
					mshtml.IHTMLElement eh = d.getElementById("header");
					if (eh == null) {
						return;
					}
					eh.style.display = "none";

					// The lookups below have no null checks. A missing element throws, and the
					// general catch then turns trimming off for good.
					mshtml.IHTMLElement ebh = d.getElementById("controller_unit_header");
					ebh.style.display = "none";

					mshtml.IHTMLElement ecm = d.getElementById("controller_unit_main");
					ecm.style.height = "auto";

					mshtml.IHTMLElement ecu = d.getElementById("controller_unit");
					ecu.style.height = "auto";

					mshtml.IHTMLElement ec = d.getElementById("contents");
					ec.style.display = "none";

					mshtml.IHTMLElement eb = d.getElementById("container");
					eb.style.backgroundImage = "none";
					eb.style.height = "auto";

					d.body.style.height = "auto";

					// 100 is the height given to the trimmed page. It is assigned only when the
					// height differs.
					if (this.RadikoPlayerBrowser.Height != 100) {
						this.RadikoPlayerBrowser.Height = 100;
					}
				} catch (DllNotFoundException ex) {
					NotificationManager nm = NotificationManager.Instance;
					nm.addOthers("DLLが内容なので一部の機能がオフになります。");
					nm.addOthers(ex.Message);
					nm.addOthers("必要とされたクラス情報 → "+ex.TypeName);

					isDLLMissed = true;
					this.RadikoPlayerBrowser.Height = 160;
				} catch(Exception ex) {
					NotificationManager nm = NotificationManager.Instance;
					nm.addOthers("プレイヤーの画面加工で例外が発生しました。加工機能がオフになります。");
					nm.addOthers(ex.Message);

					isDLLMissed = true;
					this.RadikoPlayerBrowser.Height = 160;
				}

				//Resizeを再計算させるため調整。
				this.SizeToContent = System.Windows.SizeToContent.Manual;
				// Assigning Height while the value is already Height changes nothing, so the value
				// passes through Manual to make the window re-measure to the browser's new height.
				this.SizeToContent = System.Windows.SizeToContent.Height;

			};
		}

		private void initializeBinding() {
			// One-way binding to RadikoFirst.StationList on the singleton. The handlers below cast
			// each item to Station.
			Binding stationListBinding = new Binding("RadikoFirst.StationList");
			stationListBinding.Source = RadikoManager.Instance;
			stationListBinding.Mode = BindingMode.OneWay;
			StationComboBox.SetBinding(ItemsControl.ItemsSourceProperty, stationListBinding);
		}

		private void RadikoSelectButton_Click(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Creates one RealTimeEPGWindow lazily and reuses it while it is open. The Closed handler
		/// clears the reference, so the next call builds a new window. The field is checked again
		/// inside the lock.
		/// </summary>
		public void showRealtimeProgramWindow() {
			if (this.RealTimeEPGWindow == null) {
				lock (this) {
					if (this.RealTimeEPGWindow == null) {
						this.RealTimeEPGWindow = new RealTimeEPGWindow();
						this.RealTimeEPGWindow.Owner = this;//こうしないと閉じるの
						this.RealTimeEPGWindow.Closed += delegate {
							lock (this) {
								this.RealTimeEPGWindow = null;
							}
						};
					}
				}
			}
			this.RealTimeEPGWindow.Show();
			this.RealTimeEPGWindow.Activate();
		}

		/// <summary>
		/// Same lazy, reuse-while-open pattern as showRealtimeProgramWindow, applied to the
		/// EPGWindow property.
		/// </summary>
		public void showEPGWindow() {
			if (this.EPGWindow == null) {
				lock (this) {
					if (this.EPGWindow == null) {
						this.EPGWindow = new EPGWindow();
						this.EPGWindow.Owner = this;//こうしないと閉じるの
						this.EPGWindow.Closed += delegate {
							lock (this) {
								this.EPGWindow = null;
							}
						};
					}
				}
			}
			this.EPGWindow.Show();
			this.EPGWindow.Activate();
		}

		private void StationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			//UIスレッドが引き継がれている前提。
			Station s = StationComboBox.SelectedItem as Station;
			// A cleared selection yields null, which navigates to about:blank.
			this.navigate(s);
		}

		/// <summary>
		/// The URL is PlayerURL + "#" + ID; for example, ID "ABC" gives PlayerURL#ABC. Unchecking
		/// the record toggle raises its Unchecked handler, which stops real-time recording, but
		/// only if the toggle was checked.
		/// </summary>
		private void navigate(Station s) {
			string id = "";
			if (s != null) {
				id = s.ID;
				Uri uri = new Uri(RadikoManager.Instance.Setting.PlayerURL+"#" + id);
				録音ToggleButton.IsChecked = false;
				RadikoPlayerBrowser.Navigate(uri);
			} else {
				RadikoPlayerBrowser.Navigate(new Uri("about:blank"));
			}
		}

		/// <summary>
		/// Selecting the matching item raises SelectionChanged, which navigates. If no station
		/// matches, the selection is left as it is.
		/// </summary>
		private void ListenStationCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			string station_id = (string)e.Parameter;
			foreach (var item in StationComboBox.Items) {
				if (((Station)item).ID == station_id) {
					StationComboBox.SelectedItem = item;
					break;
				}
			}
		}

		/// <summary>
		/// A programme on another station is simply selected. A programme on the station already
		/// selected would not raise SelectionChanged, so the reload is forced by hand.
		/// </summary>
		private void ListenProgramLineCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			ProgramLine pl = (ProgramLine)e.Parameter;
			string station_id = pl.StationID;

			Station selected = StationComboBox.SelectedItem as Station;
			foreach (var item in StationComboBox.Items) {
				if (((Station)item).ID == station_id) {
					if (selected != null && selected.ID == station_id) {
						Station next = (Station)item;
						//記事を見ると、
						//まず、'browser.Refresh();'は、履歴に登録されないそうです。
						//しかし、履歴に登録される'browser.Navigate(browser.Source);'を使用すると、
						//IEの制御はポストバックの再送信についてしなければならないといけなくなります。
						if (this.isLoadCompletedCallable) {
							// One-shot handler. The browser first goes to about:blank. When that
							// load completes, the handler removes itself and navigates back to the
							// station. Removing it first stops the station's own load from running
							// it again.
							LoadCompletedEventHandler handler = null;
							handler = delegate {
								RadikoPlayerBrowser.LoadCompleted -= handler;
								this.navigate(next);
							};
							RadikoPlayerBrowser.LoadCompleted += handler;
							this.navigate(null);
						} else if (this.isNavigatedCalled) {
							RadikoPlayerBrowser.Refresh();
						}
					} else {
						StationComboBox.SelectedItem = item;
					}
					break;
				}
			}
		}

		private void RecordingProgramLineCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			ProgramLine pl = (ProgramLine)e.Parameter;

			RecordingManager.Instance.startRecording(pl);
		}

		//---------本体への割り込み

		private void 録音ToggleButton_Unchecked(object sender, RoutedEventArgs e) {
			RecordingManager.Instance.stopRealTimeRecording();
		}

		/// <summary>
		/// Resetting IsChecked to false raises Unchecked, which calls stopRealTimeRecording. This
		/// happens both when no station is selected and when startRealTimeRecording returns false.
		/// </summary>
		private void 録音ToggleButton_Checked(object sender, RoutedEventArgs e) {
			Station station = StationComboBox.SelectedItem as Station;
			if (station == null) {
				System.Windows.MessageBox.Show("ラジオ局が選択されていません。", "録音開始失敗");
				録音ToggleButton.IsChecked = false;
				return;
			}

			bool result = RecordingManager.Instance.startRealTimeRecording(station);
			if (!result) {
				録音ToggleButton.IsChecked = false;
				return;
			}
		}

		private void SwitchReserveListenCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			ProgramLine pl = (ProgramLine)e.Parameter;

			// Only flips the flag; no timer is registered here.
			pl.isListenReserved = !pl.isListenReserved;
		}

		private void SwitchReserveRecordingCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			ProgramLine pl = (ProgramLine)e.Parameter;

			// Stops a recording that is running. Otherwise it flips the recording reservation
			// flag.
			if (pl.isRecording) {
				RecordingManager.Instance.stopRecording(pl);
			} else { 
				pl.isRecordingReserved = !pl.isRecordingReserved;
			}
		}

		/// <summary>
		/// The dialog edits a clone of the manager. Only a commit merges the clone back, so
		/// cancelling leaves the live settings unchanged. ShowDialog blocks until the dialog
		/// closes.
		/// </summary>
		private void StartSettingCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			SettingWindow window = new SettingWindow();
			window.SettingObject = RadikoManager.Instance.clone();
			window.Definition = jp.torlatix.app.radiko.Properties.Resources.SettingTree;

			RadikoManager.Instance.SettingWindowSetting.bind(window);

			window.SettingCommited += delegate(object s) {
				RadikoManager.Instance.merge((RadikoManager)window.SettingObject);
			};
			window.ShowDialog();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			//すでに予約しているデータの予約を開始。
			this.initializeReservedTimers();
		}

		/// <summary>
		/// Re-registers the saved reservations from the cached programme list on Loaded. A
		/// programme flagged for both listening and recording gets both registrations.
		/// </summary>
		private void initializeReservedTimers() {
			RadikoManager rm = RadikoManager.Instance;

			foreach(ProgramLine pl in rm.CachedProgramLineList){
				if(pl.isListenReserved) {
					rm.addListenReserved(pl);
				}
				if(pl.isRecordingReserved) {
					rm.addRecordingReserved(pl);
				}
			}
		}

		/// <summary>
		/// Opens the recording folder in the shell. A configured path is used as is. The default
		/// path is created first if it does not exist. Only Win32Exception is reported; other
		/// exceptions propagate.
		/// </summary>
		private void 録音保存DisplayMenu_Click(object sender, RoutedEventArgs e) {
			try {
				string path = RecordingManager.Instance.getSettingDataDirectoryPath();
				if (path == null) {
					path = RecordingManager.Instance.getDefaultDataDirectoryPath();
					//存在しないとプロセスエラー起こす。
					DirectoryInfo di = new DirectoryInfo(path);
					if (!di.Exists) {
						di.Create();
					}
				}
				Process.Start(path);
			} catch (Win32Exception ex) {
				NotificationManager.Instance.addException(ex);
			}
		}

		/// <summary>
		/// Creates the settings directory if needed, then opens it in the shell.
		/// </summary>
		private void 設定保存DisplayMenu_Click(object sender, RoutedEventArgs e) {
			try {
				string path = RadikoManager.Instance.SettingFileDirectory;
				//存在しないとプロセスエラー起こす。
				DirectoryInfo di = new DirectoryInfo(path);
				if (!di.Exists) {
					di.Create();
				}
				Process.Start(path);
			} catch (Win32Exception ex) {
				NotificationManager.Instance.addException(ex);
			}
		}

		private void 製品情報_Click(object sender, RoutedEventArgs e) {
			NotificationManager.Instance.addMessage("このアプリは、"+RadikoManager.Instance.Title+" Ver."+RadikoManager.Instance.Version+"です。");
			NotificationManager.Instance.addMessage("http://www.product-site.example/proj/radiko/radiko.html");
		}

		private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			this.Close();
		}

		private void OpenRealTimeEPGCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			this.showRealtimeProgramWindow();
			// showRealtimeProgramWindow guarantees the property is non-null before refresh is
			// called.
			this.RealTimeEPGWindow.refresh();
		}

		private void OpenEPGCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			this.showEPGWindow();
			this.EPGWindow.startRefresh();
		}

		private void RefreshEPGCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			NotificationManager.Instance.addOthers("番組情報の自動取得の再実行を試みます。");
			TorlatixRadikoApplication.Instance.startRadikoRefresher(true);
		}

		private void RefreshKeywordReservationCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			NotificationManager.Instance.addOthers("キーワード予約の再検索を行います。");
			RadikoManager.Instance.researchKeywordReservation();
		}

		/// <summary>
		/// The command is enabled only when an RTMPDump path is set, meaning non-null and
		/// non-empty. A path of only spaces still counts as set.
		/// </summary>
		private void RefreshKeywordReservationCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			bool value = false;

			string RTMPDump = RadikoManager.Instance.RecordingSetting.RTMPDumpProgramPath;
			if (RTMPDump != null && RTMPDump.Length > 0) {
				value = true;
			} else {
				value = false;
			}

			e.CanExecute = value;
		}
	}

	/// <summary>
	/// Stored as XML attributes. By default, exception and message notices are on, while other
	/// notices and exception file output are off. OutputExceptionPath starts as null, and
	/// XmlSerializer leaves the attribute out when it is null.
	/// </summary>
	[XmlRoot("NotificationSetting")]
	public class NotificationSetting {

		private bool _isNoticeException = true;
		private bool _isNoticeMessage = true;
		[XmlAttribute("isNoticeException")]
		public bool isNoticeException {
			get { return this._isNoticeException; }
			set { this._isNoticeException = value; }
		}
		[XmlAttribute("isNoticeMessage")]
		public bool isNoticeMessage {
			get { return this._isNoticeMessage; }
			set { this._isNoticeMessage = value; }
		}
		
		private bool _isNoticeOthers = false;
		[XmlAttribute("isNoticeOthers")]
		public bool isNoticeOthers {
			get { return this._isNoticeOthers; }
			set { this._isNoticeOthers = value; }
		}

		private bool _isOutputException = false;
		[XmlAttribute("isOutputException")]
		public bool isOutputException {
			get { return this._isOutputException; }
			set { this._isOutputException = value; }
		}

		private string _OutputExceptionPath;
		[XmlAttribute("OutputExceptionPath")]
		public string OutputExceptionPath {
			get { return this._OutputExceptionPath; }
			set { this._OutputExceptionPath = value; }
		}
	}
}
