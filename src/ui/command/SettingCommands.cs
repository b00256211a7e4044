/*
 * Routed commands for the settings window, owned by SettingWindow. As distinct static instances,
 * they are handled separately from the main window's command of the same name.
 */
using System.Windows;
using System.Windows.Input;

namespace jp.torlatix.ui.command
{
  public class SettingCommands
  {
    public static readonly RoutedCommand StartSettingCommand = new RoutedCommand("StartSettingCommand", typeof(SettingWindow));
    public static readonly RoutedCommand FinishSettingCommand = new RoutedCommand("FinishSettingCommand", typeof(SettingWindow));
    public static readonly RoutedCommand CommitSettingCommand = new RoutedCommand("CommitSettingCommand", typeof(SettingWindow));
    public static readonly RoutedCommand RollbackSettingCommand = new RoutedCommand("RollbackSettingCommand", typeof(SettingWindow));
  }
}
