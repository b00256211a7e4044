 /*
  * Starts the radio player. It loads saved window layouts into the RadikoManager singleton and
  * builds the main window. On a first run it downloads the area code and today's programme guide
  * from radiko.jp, then loads both guides from disk. Closing the main window writes the guides,
  * the cached programme lines and the setting-window layout back to their files. After the window
  * is shown, a chain of one-shot timers refetches whichever guide expires first and reschedules
  * itself after each successful fetch. The timer callback runs off the UI thread and shares
  * TimerHolder and the two refresh flags with the startup code.
  */
 using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using jp.torlatix.ex;
using jp.torlatix.app.radiko.epg;

namespace jp.torlatix.app.radiko
{
  public class TorlatixRadikoApplication : Application
  {
    /// <summary>
    /// Assigned first thing in start, so it stays null until the Startup event has fired.
    /// </summary>
    public static TorlatixRadikoApplication Instance;
    public void start(object sender, StartupEventArgs e)
    {
      Instance = this;
      // 一部の動作に関わるとは思っていない初期化（変数に値設定）
      initializeWindows();
      // -----ここから先はほぼちゃんと動作すると思った初期化
      var mainWindow = new TorlatixRadikoWindow();
      RadikoManager.Instance.Owner = mainWindow;
      // Both owners must be set before loadNotificationManagerClass, because the notification
      // window is created through Owner.Dispatcher.
      NotificationManager.Instance.Owner = mainWindow;
      // Builds the notification window now, on the UI thread, so the first-run download messages
      // below have somewhere to appear.
      NotificationManager.loadNotificationManagerClass();
      RadikoManager.Instance.loadNotificationSetting(); // 通知に関する設定、運用時にも使うだろ常考
      RadikoManager.Instance.loadRecordingSetting(); // 録音に関する設定、運用時にも使うだろ常考
      RadikoManager.Instance.loadReservationSetting(); // 予約に関する設定、運用時にも使うだろ常考
      RadikoManager.Instance.loadCachedProgramLineList(); // ローカルキャッシュ済み番組一覧読込（フィルター読み込み前にしとくだろ常考）
      // 必ずインターネットとつながってアレコレやってダウンロードしなきゃいけない初期化をしてないか確認
      firstInitialize();
      // それ以外の運用時ちょっとやりたくないな的共通初期化
      initialize();
      mainWindow.Title = RadikoManager.Instance.Title;
      // 終了時にファイルに保存する処理を追加
      mainWindow.Closed += (p, h) => {
        //ウィンドウの終了メソッド
        // Either guide may be null, today's when the first start's download failed and tomorrow's
        // when its file was never written, so each is saved only when present.
        if (RadikoManager.Instance.RadikoFirst != null)
        {
          EXMLSerializer.saveXML(RadikoManager.Instance.RadikoFirstFile, RadikoManager.Instance.RadikoFirst);
        }
        if (RadikoManager.Instance.RadikoSecond != null)
        {
          EXMLSerializer.saveXML(RadikoManager.Instance.RadikoSecondFile, RadikoManager.Instance.RadikoSecond);
        }
        // The cached programme lines and the setting-window layout are saved on every close,
        // whether or not they changed.
        RadikoManager.Instance.saveCachedProgramLineList();
        EXMLSerializer.saveXML(RadikoManager.Instance.SettingWindowSettingFile, RadikoManager.Instance.SettingWindowSetting);
      };
      mainWindow.Show();
      // あとは、番組情報を勝手に取得に行く。
      startRadikoRefresher(true);
    }
    /// <summary>
    /// The area code is the text between the first two double quotes: for x "AB" y the first quote
    /// is at 2, so the start is 3, the closing quote is at 5, and Substring(3, 2) gives AB.
    /// </summary>
    private string AreaCodeSplitter = "\"";
    private string PlayerURL = "http://radiko.jp/player/player.html";
    /// <summary>
    /// Holds the pending refresh timer. A non-empty list means a refresh is already scheduled and
    /// stops a second chain from starting. The list is also the lock shared with the timer
    /// callback.
    /// </summary>
    List<Timer> TimerHolder = new List<Timer>();
    /// <summary>
    /// The infinite timeout is the Timer value for "do not start", so a new timer stays idle until
    /// Change schedules it.
    /// </summary>
    private TimeSpan DonotWorkTimeSpan = Timeout.InfiniteTimeSpan;
    /// <summary>
    /// True until the timer has refreshed today's guide once. While true, the next delay runs up to
    /// ServeTime plus TTL; afterwards it is a plain TTL counted from now.
    /// </summary>
    private bool isFirstRefreshedOnceYet = true;
    private bool isSecondRefreshedOnceYet = true;
    /// <summary>
    /// Downloads only what is missing: the area setting when its file is absent, then today's guide
    /// when its file is absent. Either failure reports the error and returns early, leaving Setting
    /// or RadikoFirst unset for the rest of startup.
    /// </summary>
    private void firstInitialize()
    {
      var isAnyGetFromInternetDone = false;
      FileInfo settingFile = RadikoManager.Instance.RadikoSettingFile;
      FileInfo epgFileFirst = RadikoManager.Instance.RadikoFirstFile;
      if (!settingFile.Exists)
      { // 設定ファイルがないから初期化
        var nMan = NotificationManager.Instance;
        nMan.WindowStyle = WindowStyle.None;
        nMan.addMessage("アプリの初回起動時用の初期化を行っています。");
        nMan.addMessage("インターネットからラジオ局の情報を取得中……（タイムアウト10秒＋タイムアウト10秒）。");
        try
        {
          var req = (HttpWebRequest)WebRequest.Create("http://radiko.jp/area");
          req.UserAgent = RadikoManager.Instance.UserAgent;
          req.Timeout = 10000;
          req.AutomaticDecompression = DecompressionMethods.GZip;
          string areaText;
          using (var st = req.GetResponse().GetResponseStream()) { areaText = new StreamReader(st).ReadToEnd(); }
          var firstIndex = (areaText.IndexOf(AreaCodeSplitter) + 1);
          var lastIndex = areaText.IndexOf(AreaCodeSplitter, firstIndex);
          var areaCode = areaText.Substring(firstIndex, lastIndex - firstIndex);
          // The setting is saved to disk here and read back by the load below, so a first run and
          // a later run reach Setting the same way.
          EXMLSerializer.saveXML(settingFile, new RadikoSetting() { AreaID = areaCode, PlayerURL = PlayerURL });
          isAnyGetFromInternetDone = true;
        }
        catch (WebException exE)
        {
          nMan.addException("エリア情報の取得に失敗しました。アプリケーションを終了します。");
          nMan.addException(exE); // 指示を出したあとに、「落ちます」なので
          // WindowStyle.None has no title bar, so switching back to ToolWindow lets the user read
          // the error and close the window.
          nMan.WindowStyle = WindowStyle.ToolWindow;
          return;
        }
      }
      var manager = RadikoManager.Instance;
      manager.Setting = (RadikoSetting)EXMLSerializer.loadXML(settingFile, typeof(RadikoSetting));
      manager.Setting.PlayerURL = PlayerURL; // プレイヤーの更新を手動で追従するのが嫌なので（・Flashページじゃないから簡単に変えられる）
      if (!epgFileFirst.Exists)
      { // 番組情報ファイルが無いので同様に取得
        var nMan = NotificationManager.Instance;
        nMan.WindowStyle = WindowStyle.None;
        nMan.addMessage("アプリの初回起動時用の初期化を行っています。");
        nMan.addMessage("インターネットからラジオ局の情報を取得中……（タイムアウト10秒）。");
        try
        {
          // The area code comes from the setting loaded just above, so this request needs that
          // file to exist or the area download to have succeeded.
          var req = (HttpWebRequest)WebRequest.Create("http://radiko.jp/epg/newepg/epgapi.php?area_id=" + manager.Setting.AreaID + "&mode=today");
          req.UserAgent = RadikoManager.Instance.UserAgent;
          req.Timeout = 10000;
          req.AutomaticDecompression = DecompressionMethods.GZip;
          Radiko radiko;
          using (var st = req.GetResponse().GetResponseStream()) { radiko = (Radiko)EXMLSerializer.loadXML(st, typeof(Radiko)); }
          // The guide is written to disk and then reloaded below, so first runs and later runs
          // take the same path into RadikoFirst.
          EXMLSerializer.saveXML(epgFileFirst, radiko);
          isAnyGetFromInternetDone = true;
        }
        catch (WebException exE)
        {
          nMan.addException("番組情報の取得に失敗しました。アプリケーションを終了します。");
          nMan.addException(exE); // 指示を出したあとに、「落ちます」なので
          nMan.WindowStyle = WindowStyle.ToolWindow;
          return;
        }
      }
      manager.RadikoFirst = (Radiko)EXMLSerializer.loadXML(epgFileFirst, typeof(Radiko));
      // Only a run that downloaded something tells the user the window may be closed.
      if (isAnyGetFromInternetDone)
      {
        var nMan = NotificationManager.Instance;
        nMan.addMessage("初期化終了しました。このウィンドウは適当に閉じてください。");
        nMan.WindowStyle = WindowStyle.ToolWindow;
      }
    }
    private void initialize()
    {
      RadikoManager manager = RadikoManager.Instance;
      FileInfo epgFileSecond = manager.RadikoSecondFile;
      // A missing file leaves RadikoSecond null, which startRadikoRefresher and the close handler
      // both allow for.
      manager.RadikoSecond = (Radiko)EXMLSerializer.loadXML(epgFileSecond, typeof(Radiko));
    }
    private void initializeWindows()
    {
      var manager = RadikoManager.Instance;
      manager.TorlatixRadikoWindowSetting = (WindowSetting)EXMLSerializer.loadXML(manager.TorlatixRadikoWindowSettingFile, typeof(WindowSetting));
      // A null load result means there is no usable saved layout, so each window falls back to
      // defaults. The main window gets width 270 and grows with its content height.
      if (manager.TorlatixRadikoWindowSetting == null)
      {
        manager.TorlatixRadikoWindowSetting = new WindowSetting();
        manager.TorlatixRadikoWindowSetting.Width = 270;
        manager.TorlatixRadikoWindowSetting.SizeToContent = SizeToContent.Height;
      }
      manager.RealTimeEPGWindowSetting = (WindowSetting)EXMLSerializer.loadXML(manager.RealTimeEPGWindowSettingFile, typeof(WindowSetting));
      if (manager.RealTimeEPGWindowSetting == null)
      {
        manager.RealTimeEPGWindowSetting = new WindowSetting();
      }
      manager.EPGWindowSetting = (WindowSetting)EXMLSerializer.loadXML(manager.EPGWindowSettingFile, typeof(WindowSetting));
      if (manager.EPGWindowSetting == null)
      {
        manager.EPGWindowSetting = new WindowSetting();
        manager.EPGWindowSetting.SizeToContent = SizeToContent.Manual;
      }
      manager.NotificationWindowSetting = (WindowSetting)EXMLSerializer.loadXML(manager.NotificationWindowSettingFile, typeof(WindowSetting));
      if (manager.NotificationWindowSetting == null)
      {
        manager.NotificationWindowSetting = new WindowSetting();
        manager.NotificationWindowSetting.Width = 300;
        manager.NotificationWindowSetting.Height = 100;
        manager.NotificationWindowSetting.SizeToContent = SizeToContent.Manual;
      }
      manager.SettingWindowSetting = (WindowSetting)EXMLSerializer.loadXML(manager.SettingWindowSettingFile, typeof(WindowSetting));
      if (manager.SettingWindowSetting == null)
      {
        manager.SettingWindowSetting = new WindowSetting();
        manager.SettingWindowSetting.SizeToContent = SizeToContent.Manual;
      }
    }
    /// <summary>
    /// Schedules a single refresh of whichever guide expires first. The timer's callback calls back
    /// in here after a successful fetch, which keeps the chain going one timer at a time.
    /// </summary>
    public void startRadikoRefresher(bool isFirst)
    {
      // 準備
      if (isFirst)
      {
        isFirstRefreshedOnceYet = true;
        isSecondRefreshedOnceYet = true;
      }
      // Only one timer may be pending. The recursive call from the callback gets past this check
      // because the timer removes itself first, and the lock is reentrant on the same thread.
      lock (TimerHolder) { if (TimerHolder.Count > 0) { NotificationManager.Instance.addException("番組表の自動更新が動作しているようです。手動更新の必要はないはず……です。"); NotificationManager.Instance.addException("自動更新が停止してると思われる場合に再度押してください。"); return; } }
      var manager = RadikoManager.Instance;
      var timerNumber = 0;
      string dayP;
      DateTime time;
      int ttl;
      bool isFirstOnceYet = false;
      var firstR = manager.RadikoFirst;
      // Without today's guide, after a failed first start, there is nothing to refresh.
      if (firstR == null) { return; }
      var firstDateTime = firstR.ServeTime;
      var firstTTL = firstR.TTL;
      firstDateTime = firstDateTime.AddSeconds(firstTTL);
      var secondR = manager.RadikoSecond;
      DateTime secondDateTime;
      int secondTTL;
      if (secondR != null)
      {
        secondDateTime = secondR.ServeTime;
        secondTTL = secondR.TTL;
        secondDateTime = secondDateTime.AddSeconds(secondTTL);
      }
      else
      {
        // With no tomorrow guide, its expiry counts as now with a TTL of 0. For example, if
        // today's guide expires at 11:00 and it is 10:30, tomorrow's guide is chosen and fetched
        // at once.
        secondDateTime = DateTime.Now;
        secondTTL = 0;
      }
      // The earlier expiry wins, and a tie goes to today. Today served at 10:00 with TTL 3600
      // expires at 11:00; against a tomorrow expiry of 12:00 that picks timerNumber 1.
      if (firstDateTime.CompareTo(secondDateTime) <= 0)
      { // 1位取得処理
        timerNumber = 1;
        dayP = "today";
        time = firstDateTime;
        ttl = firstTTL;
        isFirstOnceYet = isFirstRefreshedOnceYet;
      }
      else
      {
        timerNumber = 2;
        dayP = "tomorrow";
        time = secondDateTime;
        ttl = secondTTL;
        isFirstOnceYet = isSecondRefreshedOnceYet;
      }
      Timer autoRefreshTimer = null; // クロージャーするために先に定義しておく。
      // The timer is created with an infinite due time, so the callback cannot run before it is
      // stored in autoRefreshTimer and added to TimerHolder.
      autoRefreshTimer = new Timer((e) => {
        // isGetSucceeded stays false on any exception, and that ends the chain at the final step.
        bool isGetSucceeded = false;
        try
        { // データを書き換えに行く
          var req = (HttpWebRequest)WebRequest.Create("http://radiko.jp/epg/newepg/epgapi.php?area_id=" + manager.Setting.AreaID + "&mode=" + dayP);
          req.UserAgent = RadikoManager.Instance.UserAgent;
          req.Timeout = 10000; // 10秒
          req.AutomaticDecompression = DecompressionMethods.GZip;
          // The response is parsed straight into the manager and is not written to disk here; the
          // new guide reaches its file only when the main window closes.
          var resp = (HttpWebResponse)req.GetResponse();
          var st = resp.GetResponseStream();
          if (timerNumber == 1)
          {
            RadikoManager.Instance.RadikoFirst = (Radiko)EXMLSerializer.loadXML(st, typeof(Radiko));
            // Clearing the flag makes later schedules for this guide wait a plain TTL.
            isFirstRefreshedOnceYet = false;
          }
          else
          {
            RadikoManager.Instance.RadikoSecond = (Radiko)EXMLSerializer.loadXML(st, typeof(Radiko));
            isSecondRefreshedOnceYet = false;
          }
          isGetSucceeded = true;
        }
        catch (WebException ex)
        {
          var nMan = NotificationManager.Instance;
          nMan.addException("番組情報の自動取得に失敗しました。次回アプリ起動まで最新の番組情報の取得を停止しま"+"す。");
          nMan.addException(ex);
        }
        catch (InvalidOperationException ex)
        {
          var nMan = NotificationManager.Instance;
          nMan.addException("番組情報の自動取得に失敗しました。次回アプリ起動まで最新の番組情報の取得を停止しま"+"す。");
          nMan.addException(ex);
          // The inner exception, when present, is reported too, because the outer message alone
          // may not name the cause.
          if (ex.InnerException != null) { nMan.addException(ex.InnerException); }
        }
        catch (Exception ex)
        {
          var nMan = NotificationManager.Instance;
          nMan.addException("番組情報の自動取得に失敗しました。次回アプリ起動まで最新の番組情報の取得を停止しま"+"す。");
          nMan.addException(ex);
        }
        // After a failure the list is left empty, so a later manual call can start a new chain.
        lock (TimerHolder) { TimerHolder.Remove(autoRefreshTimer); if (isGetSucceeded) { startRadikoRefresher(false); } }
      }, null, DonotWorkTimeSpan, TimeSpan.Zero);
      TimerHolder.Add(autoRefreshTimer);
      TimeSpan startspan;
      if (isFirstOnceYet)
      {
        // For the first schedule of this guide, the timer waits until ServeTime plus TTL. A time
        // already past gives a negative span, which is clamped to zero below.
        startspan = time.Subtract(DateTime.Now); // ないよね？startタイマー
      }
      else if (ttl >= 0)
      {
        // After a refresh, the wait is the chosen guide's TTL passed through
        // RecordingManager.secondsToticks, counted from now.
        startspan = new TimeSpan(RecordingManager.secondsToticks(ttl));
      }
      else
      {
        // A negative TTL makes the timer fire at once.
        startspan = TimeSpan.Zero;
      }
      if (startspan.CompareTo(TimeSpan.Zero) < 0) { startspan = TimeSpan.Zero; }
      autoRefreshTimer.Change(startspan, TimeSpan.Zero);
    }
    #region InitializeComponentとMain
    ///<summary>
    ///InitializeComponent
    ///</summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    public void InitializeComponent()
    {
      this.Startup += new System.Windows.StartupEventHandler(this.start);
    }
    ///<summary>
    ///アプリケーションのエントリ ポイントです。
    ///</summary>
    [System.STAThreadAttribute()]
    [System.Diagnostics.DebuggerNonUserCode()]
    public static void Main()
    {
      // InitializeComponent only hooks start to Startup, and Run blocks until the application
      // shuts down.
      TorlatixRadikoApplication app = new TorlatixRadikoApplication();
      app.InitializeComponent();
      app.Run();
    }
    #endregion
  }
}
