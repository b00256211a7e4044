/*
 * Represents one EPG program entry and raises PropertyChanged on each property set, so UI bindings
 * refresh. Setting either reservation flag also registers or unregisters the entry with
 * RadikoManager.Instance before the change event is raised. Equality and hash code come from
 * station ID, start, end and title, so two separately built entries for the same broadcast compare
 * equal. getObjectHashCode keeps the per-instance hash available.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace jp.torlatix.app.radiko.epg
{
  /// <summary>
  /// EPGの１行分のデータを表す
  /// </summary>
  public class ProgramLine : INotifyPropertyChanged
  {
    /// <summary>
    /// Returns object's identity-based hash, unlike the overridden GetHashCode, so two equal
    /// entries still give different values here.
    /// </summary>
    public int getObjectHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Stationの識別用ID
    /// </summary>
    public string StationID
    {
      get { return _StationID; }
      set
      {
        _StationID = value;
        RaisePropertyChanged("StationID");
      }
    }
    string _StationID;
    /// <summary>
    /// Stationの日本語名
    /// </summary>
    public string StationName
    {
      get { return _StationName; }
      set
      {
        _StationName = value;
        RaisePropertyChanged("StationName");
      }
    }
    string _StationName;
    /// <summary>
    /// 番組開始時刻
    /// </summary>
    public DateTime ProgramFrom
    {
      get { return _ProgramFrom; }
      set
      {
        _ProgramFrom = value;
        RaisePropertyChanged("ProgramFrom");
      }
    }
    DateTime _ProgramFrom;
    /// <summary>
    /// 番組終了時刻
    /// </summary>
    public DateTime ProgramTo
    {
      get { return _ProgramTo; }
      set
      {
        _ProgramTo = value;
        RaisePropertyChanged("ProgramTo");
      }
    }
    DateTime _ProgramTo;
    /// <summary>
    /// 番組タイトル
    /// </summary>
    public string ProgramTitle
    {
      get { return _ProgramTitle; }
      set
      {
        _ProgramTitle = value;
        RaisePropertyChanged("ProgramTitle");
      }
    }
    string _ProgramTitle;
    /// <summary>
    /// 番組出演者
    /// </summary>
    public string ProgramPerformer
    {
      // A null value reads back as an empty string, so keyword matching can call Contains without
      // a null check.
      get { return (_ProgramPerformer == null ? "" : _ProgramPerformer); }
      set
      {
        _ProgramPerformer = value;
        RaisePropertyChanged("ProgramPerformer");
      }
    }
    string _ProgramPerformer;
    /// <summary>
    /// 番組説明
    /// </summary>
    public string ProgramDescription
    {
      get { return (_ProgramDescription == null ? "" : _ProgramDescription); }
      set
      {
        _ProgramDescription = value;
        RaisePropertyChanged("ProgramDescription");
      }
    }
    string _ProgramDescription;

    public bool isListenReserved
    {
      get { return _isListenReserved; }
      set
      {
        _isListenReserved = value;
        // The manager call runs on every set, even when the value does not change, and comes
        // before the change event, so listeners see the manager already updated.
        if (_isListenReserved) RadikoManager.Instance.addListenReserved(this);
        else RadikoManager.Instance.removeListenReserved(this);
        RaisePropertyChanged("isListenReserved");
      }
    }
    volatile bool _isListenReserved = false;

    public bool isRecordingReserved
    {
      get { return _isRecordingReserved; }
      set
      {
        _isRecordingReserved = value;
        if (_isRecordingReserved) RadikoManager.Instance.addRecordingReserved(this);
        else RadikoManager.Instance.removeRecordingReserved(this);
        RaisePropertyChanged("isRecordingReserved");
      }
    }
    bool _isRecordingReserved = false;

    /// <summary>
    /// Left out of XML serialization, so an entry read back from XML starts with isRecording false.
    /// </summary>
    [XmlIgnore]
    public bool isRecording
    {
      get { return _isRecording; }
      set
      {
        _isRecording = value;
        RaisePropertyChanged("isRecording");
      }
    }
    bool _isRecording = false;

    public event PropertyChangedEventHandler PropertyChanged;
    void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public override bool Equals(object obj)
    {
      // This is a reference check, since ProgramLine does not overload ==.
      if (this == obj) return true;
      if (!(obj is ProgramLine)) return false;
      var o = (ProgramLine)obj;
      // Performer, description and the reservation flags are not compared.
      if (this.StationID == o.StationID
        && this.ProgramFrom == o.ProgramFrom
        && this.ProgramTo == o.ProgramTo
        && this.ProgramTitle == o.ProgramTitle)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    public override int GetHashCode()
    {
      // Sums the hashes of the four fields Equals compares, so equal entries hash alike; StationID
      // and ProgramTitle must be non-null or this throws NullReferenceException.
      return this.StationID.GetHashCode() + this.ProgramFrom.GetHashCode() + this.ProgramTo.GetHashCode() + this.ProgramTitle.GetHashCode();
    }
  }
}
