/*
 * Each command is a static readonly field created once, when the type is first used, so every
 * reference gets the same instance. Command bindings match that instance, not the name string.
 */
using System.Windows.Input;
using System.Windows;

namespace jp.torlatix.app.radiko.command
{
  /// <summary>
  /// Routed commands for the main window. The refresh commands are owned by the application type,
  /// and the rest by TorlatixRadikoWindow.
  /// </summary>
  public class TorlatixRadikoCommands
  {
    /// <summary>
    /// The name and owner type are only recorded on the command; they attach no handler.
    /// </summary>
    public static readonly RoutedCommand RefreshEPGCommand = new RoutedCommand("RefreshEPGCommand", typeof(TorlatixRadikoApplication));
    public static readonly RoutedCommand RefreshKeywordReservationCommand = new RoutedCommand("RefreshKeywordReservationCommand", typeof(TorlatixRadikoApplication));
    public static readonly RoutedCommand OpenRealTimeEPGCommand = new RoutedCommand("OpenRealTimeEPGCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand OpenEPGCommand = new RoutedCommand("OpenEPGCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand ListenStationCommand = new RoutedCommand("ListenStationCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand ListenProgramLineCommand = new RoutedCommand("ListenProgramLineCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand RecordingProgramLineCommand = new RoutedCommand("RecordingProgramLineCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand SwitchReserveListenCommand = new RoutedCommand("SwitchReserveListenCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand ReserveListenCommand = new RoutedCommand("ReserveListenCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand SwitchReserveRecordingCommand = new RoutedCommand("SwitchReserveRecordingCommand", typeof(TorlatixRadikoWindow));
    public static readonly RoutedCommand ReserveRecordingCommand = new RoutedCommand("ReserveRecordingCommand", typeof(TorlatixRadikoWindow));
    /// <summary>
    /// This is a separate instance from SettingCommands.StartSettingCommand despite the shared
    /// name, so a binding for one does not handle the other.
    /// </summary>
    public static readonly RoutedCommand StartSettingCommand = new RoutedCommand("StartSettingCommand", typeof(TorlatixRadikoWindow));
  }
}
