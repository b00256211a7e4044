using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.IO;

using jp.torlatix.app.radiko.epg;

namespace jp.torlatix.app.radiko
{
	/// <summary>
	/// 録音を管理するためのクラスです。
	/// </summary>
	public class RecordingManager
	{
		/// <summary>
		/// プログラム毎の録音プロセスを管理するマップ
		/// </summary>
		private Dictionary<ProgramLine, Process> RecordingProcessMap = new Dictionary<ProgramLine, Process>();

		/// <summary>
		/// リアルタイム放送録音用のプロセス
		/// </summary>
		private Process RecordingProcess;


		/// <summary>
		/// 録音を開始します。明示的に停止信号を送らない限り、メソッドはすぐに戻ります。
		/// </summary>
		/// <exception cref="RecordingException">
		/// 録音プログラムの設定がなされていないなど、録音開始できない状態にあった時
		/// </exception>
		/// <param name="pl">録音したいプログラム行</param>
		/// <returns>録音の開始に成功したら true、失敗したら false を返します。</returns>
		public bool startRecording(ProgramLine pl)
		{
			// Takes the same monitor as the stop methods, so start, stop and stopAll never
			// interleave. The Exited and Disposed handlers change RecordingProcessMap under its own
			// lock, so every change and read of the map here takes that lock too.
			lock (this)
			{
				if (!isAllowedStartRecording)
				{
					NotificationManager.Instance.addException("録音を開始できる状態にありません。録音管理機能はすでに停止しています。");
					return false;
				}

				// すでに録音中であるなら、一度停止してからリトライします。
				if (RecordingProcessMap.ContainsKey(pl))
				{
					// stopRecording already removes the entry, so the Remove below finds nothing;
					// it leaves the map clear before the new process is added.
					stopRecording(pl);
					lock (RecordingProcessMap) { RecordingProcessMap.Remove(pl); }
				}

				var di = new DirectoryInfo(this.getDataDirectoryPath());
				if (!di.Exists)
				{
					di.Create();
				}

				// Format arguments: {0} station ID, {1} start time, {2} end time, {3} title; the
				// result is cleaned of invalid characters before it becomes a file name.
				string fileNameMain = string.Format(RadikoManager.Instance.RecordingSetting.ReserveRecordingFileNameFormat, pl.StationID, pl.ProgramFrom, pl.ProgramTo, pl.ProgramTitle);
				fileNameMain = removeInvalidFileNameCharacter(fileNameMain);

				Process process;
				try
				{
					process = generateRecordingProcess(pl.StationID, di, fileNameMain, pl);
				}
				catch (RecordingException exception)
				{
					NotificationManager.Instance.addException(exception);
					return false;
				}

				// 終了時
				// Exited and Disposed can both fire for one process, so each handler first checks
				// that the key exists and only then removes it.
				process.Exited += (e, h) =>
				{
					lock (RecordingProcessMap)
					{
						if (RecordingProcessMap.ContainsKey(pl))
						{
							RecordingProcessMap.Remove(pl);
						}
					}
					if (RadikoManager.Instance.RecordingSetting.isCancelReservationWhenStopped)
					{
						pl.isRecordingReserved = false;
					}
					pl.isRecording = false;
				};
				process.Disposed += (e, h) =>
				{
					lock (RecordingProcessMap)
					{
						if (RecordingProcessMap.ContainsKey(pl))
						{
							RecordingProcessMap.Remove(pl);
						}
					}
					if (RadikoManager.Instance.RecordingSetting.isCancelReservationWhenStopped)
					{
						pl.isRecordingReserved = false;
					}
					pl.isRecording = false;
				};

				try
				{
					// The entry is stored before Start, so if Start throws a Win32Exception the
					// process is disposed, and its Disposed handler takes the entry out again.
					lock (RecordingProcessMap) { RecordingProcessMap[pl] = process; }
					process.Start();
					if (RadikoManager.Instance.RecordingSetting.isCancelReservationWhenStarted)
					{
						pl.isRecordingReserved = false;
					}
					pl.isRecording = true;
				}
				catch (System.ComponentModel.Win32Exception exception)
				{
					process.Dispose();
					NotificationManager.Instance.addException(exception);
					return false;
				}

				return true;
			}
		}
		/// <summary>
		/// 録音を停止します。
		/// </summary>
		/// <param name="pl">停止するプログラム行</param>
		public void stopRecording(ProgramLine pl)
		{
			lock (this)
			{
				Process process = null;
				lock (RecordingProcessMap) { if (RecordingProcessMap.ContainsKey(pl)) { process = RecordingProcessMap[pl]; } }
				if (process != null)
				{
					// WaitForExit(0) does not wait; it only rechecks, and Kill runs only when the
					// process is still running.
					if (!process.HasExited)
					{
						// まだ録音中なので停止します。
						bool isExited = process.WaitForExit(0);
						if (!isExited)
						{
							process.Kill();
						}
					}
					// Disposing raises the Disposed handler set in startRecording, which locks
					// RecordingProcessMap and may clear the reservation flag.
					process.Dispose();
					pl.isRecording = false;
					lock (RecordingProcessMap) { RecordingProcessMap.Remove(pl); }
				}
			}
		}

		/// <summary>
		/// リアルタイム放送のストリーム本体をファイル保存することで、放送を録音する処理を開始します。
		/// </summary>
		/// <param name="s">録音する放送局</param>
		/// <returns>録音の開始に成功したら true、失敗したら false を返します。</returns>
		public bool startRealTimeRecording(Station s)
		{
			lock (this)
			{
				if (!isAllowedStartRecording)
				{
					NotificationManager.Instance.addException("録音を開始できる状態にありません。録音管理機能はすでに停止しています。");
					return false;
				}

				// すでに録音中なら、停止してからリトライします。
				if (RecordingProcess != null)
				{
					this.stopRealTimeRecording();
				}

				var di = new DirectoryInfo(getDataDirectoryPath());
				if (!di.Exists)
				{
					di.Create();
				}

				DateTime dt = DateTime.Now;
				// Real-time recordings have no end time, so {2} is an empty string and {1} is the
				// current time.
				string fileNameMain = string.Format(RadikoManager.Instance.RecordingSetting.RealTimeRecordingFileNameFormat, s.ID, dt, "", s.Name);
				fileNameMain = removeInvalidFileNameCharacter(fileNameMain);

				Process process;
				try
				{
					process = generateRecordingProcess(s.ID, di, fileNameMain, null);
				}
				catch (RecordingException exception)
				{
					NotificationManager.Instance.addException(exception);
					return false;
				}
				process.Exited += (e, h) =>
				{
					RaiseRecordingStateChanged(s, false);
				};
				process.Disposed += (e, h) =>
				{
					RaiseRecordingStateChanged(s, false);
				};

				try
				{
					RecordingProcess = process;
					process.Start();
					RaiseRecordingStateChanged(s, true);
				}
				catch (System.ComponentModel.Win32Exception exception)
				{
					RecordingProcess = null;
					process.Dispose();
					NotificationManager.Instance.addException(exception);
					return false;
				}

				return true;
			}
		}
		/// <summary>
		/// リアルタイム放送の録音を停止します。すでに他のリアルタイム放送を録音中なら、それを停止します。
		/// </summary>
		public void stopRealTimeRecording()
		{
			lock (this)
			{
				if (RecordingProcess != null)
				{
					if (!RecordingProcess.HasExited)
					{
						// 録音中なので停止します
						bool isExited = RecordingProcess.WaitForExit(0);
						if (!isExited)
						{
							RecordingProcess.Kill();
						}
					}
					RecordingProcess.Dispose();
					RecordingProcess = null;
				}
			}
		}
		/// <summary>
		/// 録音状態にあるすべてのプロセスを停止します。
		/// </summary>
		public void stopAllRecording()
		{
			// The flag is set before taking the lock, so a start that is waiting on the lock fails
			// once it gets in instead of starting a new process after the shutdown.
			this.isAllowedStartRecording = false;
			lock (this)
			{
				this.stopRealTimeRecording();
				// stopRecording removes entries from the map, so the loop runs over a copy of the
				// keys.
				List<ProgramLine> list;
				lock (RecordingProcessMap) { list = new List<ProgramLine>(RecordingProcessMap.Keys); }// ループ回すからコピー
				foreach (ProgramLine pl in list)
				{
					this.stopRecording(pl);
				}
			}
		}



		/// <summary>
		/// 録音したファイルを保存しておくディレクトリパスを返します。
		/// もし録音設定で録音ファイル保存ディレクトリの設定がなされていないなら、マイドキュメント直下に 「会社名/プロダクト名」 と作成したディレクトリを返します。
		/// </summary>
		/// <returns>録音ファイルを保存しておくディレクトリパス</returns>
		public string getDataDirectoryPath()
		{
			var path = this.getSettingDataDirectoryPath();
			if (path == null || path.Length == 0)
			{
				path = this.getDefaultDataDirectoryPath();
			}
			return path;
		}

		/// <summary>
		/// 録音したファイルを保存しておくディレクトリパスの設定値を読み取った結果をそのまま返します。
		/// </summary>
		/// <returns>録音したファイルを保存しておくディレクトリパスの設定値</returns>
		public string getSettingDataDirectoryPath()
		{
			return RadikoManager.Instance.RecordingSetting.RecordingDataDirectoryPath;
		}

		/// <summary>
		/// 録音したファイルを保存しておくデフォルトのディレクトリパスを返します。
		/// </summary>
		/// <returns>録音したファイルを保存しておくデフォルトのディレクトリパス</returns>
		public string getDefaultDataDirectoryPath()
		{
			var assembly = Assembly.GetExecutingAssembly();
			var fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
			// Built from the executing assembly's CompanyName and ProductName under the Personal
			// folder, with a final RecordingFiles folder.
			return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + fvi.CompanyName + Path.DirectorySeparatorChar + fvi.ProductName + Path.DirectorySeparatorChar + "RecordingFiles";
		}

		/// <summary>
		/// 録音プロセスを生成します。
		/// </summary>
		/// <param name="stationID">録音する相手の放送局ID</param>
		/// <param name="di">録音ファイルを保存しておくディレクトリ</param>
		/// <param name="fileNameMain">保存する録音ファイル名。重複する場合は適切に処理します。</param>
		/// <param name="pl">放送を録音するために必要となる番組情報。リアルタイム録音時なら null を指定する</param>
		/// <exception cref="RecordingException">
		/// 録音開始できない状態にあった時
		/// </exception>
		/// <returns>プロセスのインスタンス</returns>
		private Process generateRecordingProcess(string stationID, DirectoryInfo di, string fileNameMain, ProgramLine pl)
		{
			// 重複しないファイル名を取得するループです。
			string fileNameWorking = fileNameMain + ".flv";
			string filePath;
			// Numbering starts at _(1): with name.flv and name_(1).flv already present, the result
			// is name_(2).flv. The check and the later file creation are not atomic.
			if (File.Exists(di.FullName + Path.DirectorySeparatorChar + fileNameWorking))
			{
				int i = 1;
				while (File.Exists(di.FullName + Path.DirectorySeparatorChar + fileNameWorking))
				{
					fileNameWorking = fileNameMain + String.Format("_({0}).flv", i++);
				}
			}
			filePath = di.FullName + Path.DirectorySeparatorChar + fileNameWorking;


			// 録音プログラムのファイルパスを取得します
			string programPath = RadikoManager.Instance.RecordingSetting.RTMPDumpProgramPath;
			if (string.IsNullOrEmpty(programPath))
			{
				throw new RecordingException("録音の開始に失敗しました。録音プログラムの設定がされていないようです。");
			}

			// 引数の引用符を壊さないよう、放送局IDから引用符とバックスラッシュを取り除きます
			string safeStationID = (stationID == null) ? null : stationID.Replace("\"", "").Replace("\\", "");

			// 録音開始オプション
			string arguments;
			if (pl == null)
			{
				// リアルタイム放送を録音するための設定値
				arguments = string.Format(@"--rtmp ""rtmpe://radiko.smartstream.ne.jp:1935/{0}/_defInst_/simul-stream"" --playpath ""simul-stream"" --app ""{0}/_defInst_"" --swfUrl ""http://radiko-dl.ssdl1.smartstream.ne.jp/radiko-dl/1.1/player/player_0.1.2.swf"" --pageUrl ""http://radiko.jp/player/player.html#{0}"" --quiet --live --flv ""{1}""", safeStationID, filePath);
			}
			else
			{
				// 指定された時間分だけ放送を録音するための設定値
				long seconds;
				DateTime ctOnCurrent = DateTime.Now;
				TimeSpan tsOnProgram = pl.ProgramTo.Subtract(pl.ProgramFrom);
				TimeSpan tsFromBegin = pl.ProgramTo.Subtract(ctOnCurrent);
				// tsOnProgram minus tsFromBegin is the time already elapsed since ProgramFrom. For
				// a 3600 s programme started 30 s late, 30 > 10, so only the remaining 3570 s are
				// recorded.
				if (ticksToSeconds(tsOnProgram.Subtract(tsFromBegin).Ticks) > 10)
				{
					// 平均と比較して10秒よりも遅れるなら、現在時刻から終了時刻までの差分から録音を開始する
					seconds = ticksToSeconds(tsFromBegin.Ticks);
				}
				else
				{
					// 開始時刻があまりに遅れていないなら、確実に番組を録音し終えられるよう、開始予測時刻を用いる
					seconds = ticksToSeconds(tsOnProgram.Ticks) + RadikoManager.Instance.RecordingSetting.StartHaste;
				}
				// 終了時刻がずれにくいなら、すこし遅らせて終了する
				seconds = seconds + RadikoManager.Instance.RecordingSetting.FinishDelay;
				// The --stop value must be positive; a sum of 0 becomes 1. A negative sum is left
				// unchanged.
				if (seconds == 0) { seconds = 1; }
				// 1秒とか短すぎだったらシラン

				arguments = string.Format(@"--rtmp ""rtmpe://radiko.smartstream.ne.jp:1935/{0}/_defInst_/simul-stream"" --playpath ""simul-stream"" --app ""{0}/_defInst_"" --swfUrl ""http://radiko-dl.ssdl1.smartstream.ne.jp/radiko-dl/1.1/player/player_0.1.2.swf"" --pageUrl ""http://radiko.jp/player/player.html#{0}"" --quiet --live --stop ""{2}"" --flv ""{1}""", safeStationID, filePath, seconds);
			}
			// 録音開始コードの生成
			var info = new ProcessStartInfo
			{
				FileName = programPath,
				Arguments = arguments,
				CreateNoWindow = true,
				UseShellExecute = false
			};
			return new Process { StartInfo = info, EnableRaisingEvents = true };
		}

		/// <summary>
		/// 録音プログラムからのファイル名に使えない文字（ファイルパス区切り文字など）をうまく掃除します。
		/// </summary>
		/// <param name="fileName">修正前のファイル名</param>
		/// <returns>修正済みのファイル名</returns>
		private static string removeInvalidFileNameCharacter(string fileName)
		{
			string fileNameNext = fileName;
			if (fileNameNext.IndexOf("〜") != -1) { fileNameNext = fileNameNext.Replace("〜", "～"); }
			if (fileNameNext.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
			{
				string[] buf = fileNameNext.Split(Path.GetInvalidFileNameChars());
				StringBuilder sb = new StringBuilder();
				foreach (string v in buf)
				{
					sb.Append(v);
				}
				fileNameNext = sb.ToString();
			}
			return fileNameNext;
		}

		/// <summary>
		/// ファイル入出力時の間隔 long (ticks) を秒 (seconds) に変換します。
		/// </summary>
		/// <param name="ticks">秒に変換する 10進表示 ticks</param>
		/// <returns>変換された秒数</returns>
		public static long ticksToSeconds(long ticks)
		{
			// Truncates toward zero: 15,000,000 ticks gives 1 s.
			return ticks / TimeSpan.TicksPerSecond;
		}

		/// <summary>
		/// ファイル入出力時の間隔 seconds (秒) を ticks (10進表示) に変換します。
		/// </summary>
		public static long secondsToticks(long seconds)
		{
			return seconds * TimeSpan.TicksPerSecond;
		}



		// イベント

		public delegate void RecordingStateChangedEventHandler<T>(object sender, RecordingStateChangedEventArgs<T> e);
		public class RecordingStateChangedEventArgs<T>
		{
			public T Target { get; set; }
			public bool isRecording { get; set; }
		}

		public event RecordingStateChangedEventHandler<Station> RealTimeRecordingStateChanged;
		private void RaiseRecordingStateChanged(Station target, bool isRecording)
		{
			if (RealTimeRecordingStateChanged != null)
			{
				RealTimeRecordingStateChanged(this, new RecordingStateChangedEventArgs<Station> { Target = target, isRecording = isRecording });
			}
		}




		// 録音開始フラグ
		public bool isAllowedStartRecording
		{
			get;
			set;
		}


		public RecordingManager()
		{
			this.isAllowedStartRecording = true;
		}


		// シングルトン
		public static readonly RecordingManager Instance = new RecordingManager();

	}
}
