/*
 * Holds the reservation keyword list, stored as the ReservationSetting XML root, and notifies
 * bindings when the list is replaced. clone builds a separate list of keyword copies. merge takes
 * the other setting's list object itself, so both settings then share one list.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using jp.torlatix.app.radiko.reservation;
using jp.torlatix.setting;

namespace jp.torlatix.app.radiko
{
  [XmlRoot("ReservationSetting")]
  public class ReservationSetting : INotifyPropertyChanged, SettingMergable<ReservationSetting>
  {
    public BindingList<ReservationKeyword> KeywordList
    {
      get { return _KeywordList; }
      set { _KeywordList = value; OnPropertyChanged("KeywordList"); }
    }
    BindingList<ReservationKeyword> _KeywordList = new BindingList<ReservationKeyword>();

    void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    public event PropertyChangedEventHandler PropertyChanged;

    public ReservationSetting clone()
    {
      var ret = new ReservationSetting();
      ret.KeywordList = new BindingList<ReservationKeyword>();
      foreach (var k in this.KeywordList) ret.KeywordList.Add(k.copy());
      return ret;
    }

    public void merge(ReservationSetting settingObject)
    {
      // Assigns through the property so PropertyChanged fires for KeywordList.
      this.KeywordList = settingObject.KeywordList;
    }

  }
}
