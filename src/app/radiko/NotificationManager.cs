 /*
  * Shows timestamped notices in one read-only TextBox hosted by a NotificationWindow that is
  * created on demand. Every add method runs on the window's dispatcher, so timer threads can
  * report errors. The text is appended, and the window is shown only when it is hidden and the
  * NotificationSetting flag for that kind of notice is on. Closing the window detaches the shared
  * TextBox and clears the cached window, so the next notice builds a fresh window that shows the
  * same text. Owner must be set before the first access, because the window is created on Owner's
  * dispatcher.
  */
 using System;
using jp.torlatix.ex;
using System.Windows;
using System.Windows.Controls;
using System.Net;

namespace jp.torlatix.app.radiko
{
  // 通知管理者
  // Methods :
  // * Window-Methods : ウィンドウの処理。
  // *    Notify      : メッセージの通知をする
  public class NotificationManager
  {
    #region シングルトン
    public static readonly NotificationManager Instance = new NotificationManager();
    #endregion
    #region 指定
    public TorlatixRadikoWindow Owner { get; set; }
    #endregion
    /// <summary>
    /// Reading the property is enough to build the window.
    /// </summary>
    public static void loadNotificationManagerClass() { var notificationWindow = Instance.NotificationWindow; }
    #region ノティフィケーションウィンドウ準備
    private NotificationWindow _NotificationWindow;
    private NotificationWindow NotificationWindow
    {
      get
      {
        // Locking on the manager keeps creation in step with the Closed handler and disposeWindow,
        // which lock the same object.
        lock (this)
        {
          if (_NotificationWindow == null)
          {
            _NotificationWindow = (NotificationWindow)Owner.Dispatcher.Invoke(Generator, this);
          }
          return _NotificationWindow;
        }
      }
      set
      {
        _NotificationWindow = value;
      }
    }
    public WindowStyle WindowStyle
    {
      get
      {
        return NotificationWindow.WindowStyle;
      }
      set
      {
        NotificationWindow.WindowStyle = value;
      }
    }
    private delegate NotificationWindow GenerateNotificationWindow(NotificationManager m);
    private TextBox NotifyTextBox;
    /// <summary>
    /// A field initialiser cannot use this, so the manager is passed in as m.
    /// </summary>
    private GenerateNotificationWindow Generator = (m) =>
    {
      var newWindow = new NotificationWindow();
      newWindow.Content = m.NotifyTextBox;
      newWindow.HorizontalContentAlignment = HorizontalAlignment.Stretch;
      newWindow.VerticalContentAlignment = VerticalAlignment.Stretch;
      newWindow.Closed += (e,h) => {
        lock (m)
        {
          // The TextBox is detached because a WPF element can have only one parent, and the next
          // window must host it.
          m.NotificationWindow.Content = null;
          newWindow.Owner = null;
          // Clearing the field makes the next access create a new window.
          m.NotificationWindow = null;
        }
      };
      return newWindow;
    };
    #endregion
    private enum NoticeType { ForException = 0, ForMessage = 1, ForOthers = 2, }
    private delegate void Notify(string text, NotificationManager m, NoticeType type);
    private Notify NotifyMethod = (string text, NotificationManager m, NoticeType type) =>
    {
      m.add(text);
      switch (type)
      {
        case NoticeType.ForException:
          m.showForException();
          break;
        case NoticeType.ForMessage:
          m.showForMessage();
          break;
        case NoticeType.ForOthers:
          m.showForOthers();
          break;
        default:
          break;
      }
    };
    public NotificationManager()
    {
      NotifyTextBox = new TextBox() {
        IsReadOnly = true,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
      };
    }
    private void showForException()
    {
      if (!NotificationWindow.IsVisible) { if (RadikoManager.Instance.NotificationSetting.isNoticeException) { NotificationWindow.Show(); } }
    }
    private void showForMessage()
    {
      if (!NotificationWindow.IsVisible) { if (RadikoManager.Instance.NotificationSetting.isNoticeMessage) { NotificationWindow.Show(); } }
    }
    private void showForOthers()
    {
      if (!NotificationWindow.IsVisible) { if (RadikoManager.Instance.NotificationSetting.isNoticeOthers) { NotificationWindow.Show(); } }
    }
    public void addException(Exception ex)
    {
      var text = "例外（" + ex.GetType() + "）が発生しました。 → " + ex.Message;
      // Invoke is synchronous, so the caller waits until the text has been appended.
      NotificationWindow.Dispatcher.Invoke(NotifyMethod, text, this, NoticeType.ForException);
    }
    /// <summary>
    /// A WebException-typed argument picks this overload, which puts Status before the message.
    /// </summary>
    public void addException(WebException ex)
    { // WebExceptionだけStatusプロパティ持ち
      var text = ex.Status + " ： " + ex.Message;
      NotificationWindow.Dispatcher.Invoke(NotifyMethod, text, this, NoticeType.ForException);
    }
    public void addException(String exMessage)
    {
      NotificationWindow.Dispatcher.Invoke(NotifyMethod, exMessage, this, NoticeType.ForException);
    }
    public void addMessage(String message)
    {
      NotificationWindow.Dispatcher.Invoke(NotifyMethod, message, this, NoticeType.ForMessage);
    }
    public void addOthers(String others)
    {
      NotificationWindow.Dispatcher.Invoke(NotifyMethod, others, this, NoticeType.ForOthers);
    }
    private void add(String text)
    {
      NotifyTextBox.AppendText(text);
      // The time follows the text, as text(HH:mm:ss), and \r ends the line.
      NotifyTextBox.AppendText(DateTime.Now.ToString("'('HH':'mm':'ss')'\r"));
      NotifyTextBox.ScrollToEnd();
    }
    internal void disposeWindow()
    {
      lock (this)
      {
        if (_NotificationWindow != null)
        {
          // Closing raises the Closed handler, which clears the field.
          _NotificationWindow.Close();
        }
      }
    }
  }
}
