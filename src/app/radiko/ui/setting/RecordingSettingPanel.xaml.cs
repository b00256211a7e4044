/*
 * Code-behind for the recording settings panel. Each of two browse buttons opens a file dialog
 * seeded from the text already in its text box and owned by the Window that contains the panel,
 * then writes the chosen path back into that text box. A hyperlink handler opens its
 * CommandParameter with the shell.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;

namespace jp.torlatix.app.radiko.ui.setting
{
    /// <summary>
    /// RecordingSettingPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class RecordingSettingPanel : UserControl
    {
        public RecordingSettingPanel()
        {
            this.InitializeComponent();
        }
        private void RTMPDumpProgramReferenceButton_Click(Object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog{
                Title = "rtmpdumpを指定してね。",
                Filter = "実行ファイル|*.exe",
                CheckPathExists = true,
                CheckFileExists = true,
                ValidateNames = true
            };
            String path = RTMPDumpProgramReferenceTextBox.Text;
            // Seeds the dialog: an existing file is preselected, an existing folder becomes the
            // start folder, and anything else (an empty, missing or invalid path) falls back to
            // the running assembly's folder.
            if (File.Exists(path))
            {
                dialog.FileName = path;
            }
            else if (Directory.Exists(path))
            {
                dialog.InitialDirectory = path;
            }
            else
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                // CodeBase is a file URI, so it is parsed and LocalPath turns it into an ordinary
                // path whose parent directory is used.
                Uri uri = new Uri(asm.CodeBase);
                String self = new System.IO.FileInfo(uri.LocalPath).DirectoryName;
                dialog.InitialDirectory = self;
            }
            
            // Walks up the logical tree through Parent until it finds a Window. If the chain ends
            // first, parent is null, which is reported, and the handler returns without showing
            // the dialog.
            FrameworkElement parent = this;
            while ((parent = parent.Parent as FrameworkElement) != null)
            {
                if (parent is Window)
                {
                    break;
                }
            }
            if (parent == null)
            {
                NotificationManager.Instance.addException("設定ファイルの親Windowが見つかりませんでした。アレ？(･_･?)ﾊﾃ");
                return;
            }
            // ShowDialog returns bool?, and null is treated like cancel, leaving the text box
            // untouched.
            if (dialog.ShowDialog((Window)parent) ?? false)
            {
                this.RTMPDumpProgramReferenceTextBox.Text = dialog.FileName;
                this.RTMPDumpProgramReferenceTextBox.Focus();

            }

        }
        private void RecordingDataDirectoryReferenceButton_Click(Object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "録音したファイルを保存するフォルダを指定してね。",
                Filter = "すべてのファイル|*.*",
                CheckPathExists = true,
                CheckFileExists = false,
                ValidateNames = true
            };
            String path = RecordingDataDirectoryReferenceTextBox.Text;
            if (File.Exists(path))
            {
                dialog.FileName = path;
            }
            else if (Directory.Exists(path))
            {
                dialog.InitialDirectory = path;
            }
            else
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                Uri uri = new Uri(asm.CodeBase);
                String self = new System.IO.FileInfo(uri.LocalPath).DirectoryName;
                dialog.InitialDirectory = self;
            }
            
            FrameworkElement parent = this;
            while ((parent = parent.Parent as FrameworkElement) != null)
            {
                if (parent is Window)
                {
                    break;
                }
            }
            if (parent == null)
            {
                NotificationManager.Instance.addException("設定ファイルの親Windowが見つかりませんでした。アレ？(･_･?)ﾊﾃ");
                return;
            }
            if (dialog.ShowDialog((Window)parent) ?? false)
            {
                // The dialog can only pick a file, so the folder containing the chosen or typed
                // file name is what gets stored.
                this.RecordingDataDirectoryReferenceTextBox.Text = System.IO.Path.GetDirectoryName(dialog.FileName);
                this.RecordingDataDirectoryReferenceTextBox.Focus();

            }

        }

        /// <summary>
        /// Assumes the sender is a Hyperlink whose CommandParameter is a string; Process.Start
        /// hands it to the shell, so a URL opens in the default browser.
        /// </summary>
        private void Hyperlink_Click(Object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            Process.Start((String)link.CommandParameter);
        }

    }
}
