namespace jp.torlatix.setting
{
	/// <summary>
	/// A setting that the settings dialog edits as a clone and merges back when committed.
	/// </summary>
	public interface SettingMergable<T>
	{
		T clone();
		void merge(T settingObject);
	}
}
