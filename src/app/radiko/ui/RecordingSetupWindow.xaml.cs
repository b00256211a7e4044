/*
 * Window for setting up recording tools. Of its three button handlers, only the rtmpdump one does
 * work: it sends an HTTP request for the download and reports a WebException through
 * NotificationManager.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace jp.torlatix.app.radiko.ui
{
    /// <summary>
    /// RecordingSetupWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class RecordingSetupWindow : Window
    {
        public RecordingSetupWindow()
        {
            InitializeComponent();
        }

        private void RTMPDumpSetupButton_Click(object sender, RoutedEventArgs e)
        {
            const String rtmpdumpURL = "http://rtmpdump.mplayerhq.hu/download/rtmpdump-2.2d-windows.zip";
            MessageBox.Show("","情報");
            HttpWebRequest conn = (HttpWebRequest)HttpWebRequest.Create(rtmpdumpURL);
            conn.UserAgent = RadikoManager.Instance.UserAgent;
            // Timeout is in milliseconds, so the request waits up to ten seconds, and GZip-encoded
            // responses are decompressed automatically.
            conn.Timeout = 10000;
            conn.AutomaticDecompression = DecompressionMethods.GZip;
            try
            {
                // GetResponse blocks the UI thread until a response arrives or the timeout
                // elapses. A WebException, which covers timeouts and HTTP error statuses, goes to
                // NotificationManager, and any other exception propagates.
                HttpWebResponse res = (HttpWebResponse)conn.GetResponse();
                Stream st = res.GetResponseStream();
            }
            catch (WebException exception)
            {
                NotificationManager.Instance.addException(exception);
            }

        }

        private void PathSetupButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SSLeaySetupButton_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
