/*
 * Edits the reservation keyword list of the RadikoManager found in the panel's DataContext,
 * through add, remove, move-up and move-down buttons. Each handler locks that list while it
 * changes it, then sets the リスト control's selection to follow the change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jp.torlatix.app.radiko.reservation;

namespace jp.torlatix.app.radiko.ui.setting
{
    /// <summary>
    /// ReservationKeywordSettingPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ReservationKeywordSettingPanel : UserControl
    {
        public ReservationKeywordSettingPanel()
        {
            InitializeComponent();
        }

        private void Append_Click(object sender, RoutedEventArgs e)
        {
            var manager = (RadikoManager)this.DataContext;
            var keywords = manager.ReservationSetting.KeywordList;

            lock (keywords)
            {
                var name = "新しい予約キーワード";
                var keyword = new ReservationKeyword() { Name = name, isTargetTitle = true };
                var index = 1;
                // Contains uses the keyword's own equality, so while an equal entry exists the
                // name gets a numeric suffix: first "-1", then "-2", and so on.
                while (keywords.Contains(keyword))
                {
                    keyword.Name = name + "-" + index;
                    index++;
                }
                keywords.Add(keyword);
                this.リスト.SelectedItem = keyword;
                this.リスト.InvalidateArrange();
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var manager = (RadikoManager)this.DataContext;
            var keywords = manager.ReservationSetting.KeywordList;

            lock (keywords)
            {
                var selected = (ReservationKeyword)this.リスト.SelectedItem;
                var index = keywords.IndexOf(selected);
                // Caps the index at the last position left after removal. For example, removing
                // index 2 from three items selects index 1; removing the only item gives -1, which
                // clears the selection.
                if (index > keywords.Count - 2)
                {
                    index = keywords.Count - 2;
                }
                keywords.Remove(selected);
                this.リスト.SelectedIndex = index;
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            var manager = (RadikoManager)this.DataContext;
            var keywords = manager.ReservationSetting.KeywordList;

            lock (keywords)
            {
                var selected = (ReservationKeyword)this.リスト.SelectedItem;
                var index = keywords.IndexOf(selected);
                keywords.RemoveAt(index);
                index--;
                // Removing and reinserting one step earlier swaps the item with its upper
                // neighbour; the clamp keeps the first item in place.
                if (index < 0)
                {
                    index = 0;
                }
                keywords.Insert(index, selected);
                this.リスト.SelectedItem = selected;
            }
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            var manager = (RadikoManager)this.DataContext;
            var keywords = manager.ReservationSetting.KeywordList;

            lock(keywords)
            {
                var selected = (ReservationKeyword)this.リスト.SelectedItem;
                var index = keywords.IndexOf(selected);
                keywords.RemoveAt(index);
                index++;
                // Count is already one smaller after RemoveAt, so the clamp puts the last item
                // back at the end. For example, with three items, index 2 becomes 3, is clamped to
                // 2, and the item stays last.
                if (index > keywords.Count)
                {
                    index = keywords.Count;
                }
                keywords.Insert(index, selected);
                this.リスト.SelectedItem = selected;
            }
        }
    }
}
