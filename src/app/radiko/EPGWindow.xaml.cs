/*
 * Renders a program guide as two WPF grids: a header grid holding a time label and one column per
 * station name, and a body grid where an hour column and program cells share rows. refresh
 * snapshots the program lines cached in RadikoManager and collects every upcoming start, end and
 * whole-hour time into a sorted list. Each time's index in that list becomes a grid row, so a
 * program spans the rows between its start and end indices. startRefresh runs refresh once and
 * then fixes the window size, while the refresh command redraws without touching the size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using jp.torlatix.app.radiko.epg;
using jp.torlatix.ex;

namespace jp.torlatix.app.radiko
{
    public partial class EPGWindow : Window
    {
        /// <summary>
        /// One value serves as both the border thickness and the outer margin of every label cell
        /// made by generateCell.
        /// </summary>
        private Thickness BorderThicknessAndMargin = new Thickness(1.0);
        private Thickness ReserveButtonMargin = new Thickness(2.0);

        public EPGWindow()
        {
            this.InitializeComponent();
            RadikoManager.Instance.EPGWindowSetting.bind(this);

            // 終了時に設定をセーブ
            this.Closed += (sender, e) =>
            {
                // Window settings bound in the constructor are written back to the file
                // RadikoManager names each time the window closes.
                EXMLSerializer.saveXML(RadikoManager.Instance.EPGWindowSettingFile, RadikoManager.Instance.EPGWindowSetting);
            };
        }

        /// <summary>
        /// Builds the guide and, only while the window still sizes to its content, lets it measure
        /// once and then switches to manual sizing, so later refreshes with more or fewer rows do
        /// not resize the window.
        /// </summary>
        public void startRefresh()
        {
            refresh();

            if (this.SizeToContent == SizeToContent.WidthAndHeight)
            {
                // Flipping to Manual and back to WidthAndHeight makes WPF apply content sizing
                // again; the final Manual keeps that result, and the width and height are then
                // copied from EPGGrid.
                this.SizeToContent = SizeToContent.Manual; // 勝手にサイズが変更されるのを防止
                this.SizeToContent = SizeToContent.WidthAndHeight;
                this.SizeToContent = SizeToContent.Manual;
                this.Width = this.EPGGrid.Width;
                this.Height = this.EPGGrid.Height;
            }
        }

        // 枠の例
        private Border generateCell(String text)
        {
            // Wraps plain text in a black-bordered cell; used for the hour header, the hour labels
            // and the station names.
            Border element = new Border()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = this.BorderThicknessAndMargin,
                Margin = this.BorderThicknessAndMargin,
            };

            TextBlock textblock = new TextBlock() {
                Text = text
            };
            element.Child = textblock;
            return element;
        }

        /// <summary>
        /// Program cells bind to the cached ProgramLine for the station and program, not to the
        /// Program itself.
        /// </summary>
        private EPGCell generateProgramCell(Station s, Program p)
        {
            return new EPGCell()
            {
                DataContext = RadikoManager.Instance.getCachedProgramLine(s, p)
            };
        }

        // 番組表をレンダリングする
        private void refresh()
        {
            // キャッシュに今あるやつを使って描画する
            List<Station> stations = new List<Station>(RadikoManager.Instance.ProgramLineMap.Keys);

            // 表示する番組列
            Dictionary<Station, Dictionary<Program, ProgramLine>> copy = new Dictionary<Station, Dictionary<Program, ProgramLine>>();
            // Each station's dictionary is copied so rows and cells are built from one fixed
            // snapshot even if the shared map changes during rendering; the copies hold the same
            // Program and ProgramLine objects.
            foreach (var s in stations)
            {
                // 既存のものをコピーする
                copy[s] = new Dictionary<Program, ProgramLine>(RadikoManager.Instance.ProgramLineMap[s]);
            }

            // 表示系ダメージの初期化
            this.EPGHeaderGrid.Children.Clear();
            // Row and column definitions are all added again below, so old ones must go or every
            // index would shift.
            this.EPGHeaderGrid.ColumnDefinitions.Clear();
            this.EPGHeaderGrid.RowDefinitions.Clear();
            this.EPGGrid.Children.Clear();
            this.EPGGrid.ColumnDefinitions.Clear();
            this.EPGGrid.RowDefinitions.Clear();

            List<DateTime> timePool;
            DateTime now = DateTime.Now;

            // The do...while(false) body runs exactly once.
            do
            {
                // 時刻プールの生成 すべての取りうる時刻でUIを作る
                // 実際の放送時間もこの順に表示される

                // 現時刻
                DateTime currentTimeJST = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);

                // currentTimeJST is now with minutes and seconds dropped; at 10:20 it is 10:00,
                // the top of the first row.
                HashSet<DateTime> timeSet = new HashSet<DateTime>();

                DateTime maximumEnd = currentTimeJST;
                foreach (var station in stations)
                {
                    foreach (var prog in copy[station].Keys)
                    {
                        // A program still to start adds its start and end; a program on air adds
                        // only its end, since its start lies before the guide begins; finished
                        // programs add nothing but still raise maximumEnd.
                        if (now.CompareTo(prog.From) < 0)
                        {
                            timeSet.Add(prog.From);
                            timeSet.Add(prog.To);
                        }
                        else if (now.CompareTo(prog.To) < 0)
                        {
                            timeSet.Add(prog.To);
                        }

                        if (maximumEnd.CompareTo(prog.To) < 0)
                        {
                            maximumEnd = prog.To;
                        }
                    }
                }

                // 1 時間に 1 回、データの有無に関わらず、現在時刻を含んで時刻が出る
                for (DateTime t = currentTimeJST; t < maximumEnd; t = t.AddHours(1))
                {
                    // Whole hours from the current hour up to, but not including, maximumEnd are
                    // added even when no program starts there, so each hour label has a row to
                    // start at.
                    timeSet.Add(t);
                }

                // ひとつの行の上から順番
                timePool = new List<DateTime>(timeSet);
                // Sorting makes list index equal row index: row k covers timePool[k] up to
                // timePool[k+1]. At 10:20 with programs 10:00-11:00, 11:00-11:30 and 11:30-12:00,
                // the pool is 10:00, 11:00, 11:30, 12:00.
                timePool.Sort();

                // UIの生成
                if (true) // UIの生成　局名を表示する行
                {
                    this.EPGHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });
                    // Column 0 is 20 pixels wide in both grids and holds the hour labels; station
                    // columns are added to both grids in the same order and star width.
                    this.EPGGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });

                    // 名前表示
                    Border hourLabel = this.generateCell("時");
                    Grid.SetRow(hourLabel, 0);
                    Grid.SetColumn(hourLabel, 0);
                    this.EPGHeaderGrid.Children.Add(hourLabel);
                    // 時間表示
                    if (true)
                    {
                        DateTime lastHour = currentTimeJST;
                        // With an empty pool the last time falls back to the current hour, which
                        // ends the loop at once.
                        DateTime lastTimePoolTime = (timePool.Count == 0) ? currentTimeJST : timePool[timePool.Count - 1];
                        // Each pass labels one hour from its pool index to the index of the next
                        // hour; in the example it gives 10 on row 0 and 11 on rows 1 to 2, then
                        // stops at 12:00 because a last time on the hour starts no row.
                        while (lastHour <= lastTimePoolTime && !(lastHour == lastTimePoolTime && lastTimePoolTime.Minute == 0 && lastTimePoolTime.Second == 0)) // 時刻プールの最後の要素が00：00：00の場合break
                        {
                            int hour = lastHour.Hour;
                            int startRow = timePool.IndexOf(lastHour);
                            if (startRow == -1)
                            {
                                // An hour missing from the pool is placed at the top row.
                                startRow = 0;
                            }
                            lastHour = lastHour.AddHours(1);
                            int endRow = timePool.IndexOf(lastHour);
                            // After the last whole hour the label runs to the last boundary.
                            if (endRow == -1)
                            {
                                endRow = timePool.Count - 1;
                            }

                            Border row = this.generateCell(hour.ToString());
                            Grid.SetRow(row, startRow);
                            Grid.SetRowSpan(row, endRow - startRow);
                            Grid.SetColumn(row, 0);
                            this.EPGGrid.Children.Add(row);
                        }
                    }

                    // 時刻カラム:
                    this.EPGHeaderGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    // 放送時間列を作る
                    for (int i = 0; i <= timePool.Count; ++i)
                    {
                        // One row is added per pool index plus one more, except that the loop
                        // stops at the last index when that time is on the hour: the example pool
                        // of four ending at 12:00 gets three rows, a pool ending at 12:30 gets
                        // five.
                        if (i + 1 == timePool.Count)
                        {
                            DateTime t = timePool[i];
                            if (t.Minute == 0 && t.Second == 0)
                            {
                                break;
                            }
                        }
                        this.EPGGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    }

                    // UIを作る
                    // 局
                    for (int i = 0; i < stations.Count; ++i)
                    {
                        this.EPGHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        this.EPGGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                        Station s = stations[i];

                        // 局名表示
                        Border col = this.generateCell(s.Name);
                        Grid.SetRow(col, 0);
                        // Station columns start at 1 because column 0 holds the hour labels.
                        Grid.SetColumn(col, 1 + i);
                        this.EPGHeaderGrid.Children.Add(col);
                        // 番組
                        foreach (var prog in copy[s].Keys)
                        {
                            // Programs already ended are skipped; the check uses the exact time,
                            // not the hour.
                            if (now.CompareTo(prog.To) < 0)
                            {

                                int startRow = timePool.IndexOf(prog.From);
                                if (startRow == -1)
                                {
                                    // An on-air program's start is only in the pool if another
                                    // entry has that time, so such cells usually start at row 0,
                                    // the top of the guide.
                                    startRow = 0;
                                }

                                int endRow = timePool.IndexOf(prog.To);

                                // Equal indices mean the program would span no rows, for instance
                                // when its start equals its end; it is reported through
                                // NotificationManager and left out.
                                if (startRow == endRow)
                                {
                                    // タイムプールに一個もない場合はスキップ
                                    NotificationManager.Instance.addOthers(s.ID + " : " + s.Name + " " + prog.From + "～" + prog.To + "の" + prog.Title + "は表示出来ません。");
                                    continue;
                                }

                                EPGCell cell = this.generateProgramCell(s, prog);

                                Grid.SetRow(cell, startRow);
                                // In the example the 11:00-11:30 program sits at row 1 and spans
                                // one row.
                                Grid.SetRowSpan(cell, endRow - startRow);
                                Grid.SetColumn(cell, 1 + i);
                                this.EPGGrid.Children.Add(cell);
                            }
                        }
                    }

                }
            }
            while (false);
        }

        private void RefreshCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Redraws from the cache without the sizing step done in startRefresh.
            this.refresh();
        }
    }
    }
