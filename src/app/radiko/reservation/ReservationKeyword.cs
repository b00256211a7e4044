/*
 * Describes a keyword rule for picking EPG entries: a display name, a keyword string split into
 * parts, and flags that choose which of title, performer and description are searched. isMatch
 * tests a ProgramLine against the parts, and copy gives a separate duplicate used when cloning
 * settings. Two rules are equal when their names are equal.
 */
using System;
using System.Linq;
using System.ComponentModel;
using jp.torlatix.app.radiko.epg;

namespace jp.torlatix.app.radiko.reservation
{
  public class ReservationKeyword : INotifyPropertyChanged
  {
    public enum KeywordTarget
    {
      Title,
      Performer,
      Description,
    }

    public string Name
    {
      get { return _Name; }
      set { _Name = value; RaisePropertyChanged("Name"); }
    }
    string _Name;

    public string Keyword
    {
      get { return _Keyword; }
      set
      {
        _Keyword = value;
        // Splits on space, tab or full-width space and drops empties, so "a  b" gives the two
        // parts a and b; null gives no parts.
        KeywordParts = (_Keyword ?? "").Split(KeywordSplitters, StringSplitOptions.RemoveEmptyEntries);
        RaisePropertyChanged("Keyword");
      }
    }
    string _Keyword = "";

    /// <summary>
    /// The Keyword setter keeps this in step with Keyword; it starts empty, so a new rule matches
    /// nothing.
    /// </summary>
    string[] KeywordParts = new string[] {};
    static string[] KeywordSplitters = new string[] { " ", "\t", "　" };

    public bool isTargetTitle
    {
      get { return _isTargetTitle; }
      set { _isTargetTitle = value; RaisePropertyChanged("isTargetTitle"); }
    }
    bool _isTargetTitle = false;

    public bool isTargetPerformer
    {
      get { return _isTargetPerformer; }
      set { _isTargetPerformer = value; RaisePropertyChanged("isTargetPerformer"); }
    }
    bool _isTargetPerformer = false;

    public bool isTargetDescription
    {
      get { return _isTargetDescription; }
      set { _isTargetDescription = value; RaisePropertyChanged("isTargetDescription"); }
    }
    bool _isTargetDescription = false;

    /// <summary>
    /// Every part must be found, case-sensitively, in at least one enabled field; no parts or no
    /// enabled field gives false. With Keyword "jazz live", title and performer enabled, title
    /// "jazz night" and performer "live band": jazz is found in the title, live is not in the title
    /// but is in the performer, so the result is true.
    /// </summary>
    public bool isMatch(ProgramLine pl)
    {
      var ret = true;
      if (KeywordParts.Count() == 0) ret = false;
      foreach (var key in KeywordParts)
      {
        var matched = false;
        if (isTargetTitle) matched |= pl.ProgramTitle.Contains(key);
        if (isTargetPerformer && matched == false) matched |= pl.ProgramPerformer.Contains(key);
        if (isTargetDescription && matched == false) matched |= pl.ProgramDescription.Contains(key);
        ret &= matched;
        // Stops at the first part that no enabled field contains.
        if (ret == false) break;
      }
      return ret;
    }

    public ReservationKeyword copy()
    {
      // Setting Keyword here also rebuilds the copy's parts.
      return new ReservationKeyword { Name = this.Name, Keyword = this.Keyword, isTargetTitle = this.isTargetTitle, isTargetPerformer = this.isTargetPerformer, isTargetDescription = this.isTargetDescription };
    }

    public event PropertyChangedEventHandler PropertyChanged;
    void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public override bool Equals(object obj)
    {
      if (this == obj) return true;
      if (!(obj is ReservationKeyword)) return false;
      var o = obj as ReservationKeyword;
      if (this.Name == o.Name) return true;
      return false;
    }
    public override int GetHashCode()
    {
      // Hashes Name alone to agree with Equals; a null Name throws here.
      return this.Name.GetHashCode();
    }
  }
}
