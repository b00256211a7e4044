/*
 * Hosts a settings dialog: a tree built from the Definition text lists setting nodes, and
 * selecting a node shows a UserControl created by reflection from the node's View type name, with
 * SettingObject as its data context. Views are created once per node, cached in SettingViewMap,
 * then shown or hidden on later selections. Closing raises SettingRollbacked unless the finish
 * command cleared isRollbackRequired, in which case SettingCommited is raised; both pass
 * SettingObject. The commit command raises SettingCommited without closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;

using System.IO.Ports;

using System.Reflection;
using jp.torlatix.setting;

namespace jp.torlatix.ui
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {

        public event SettingChangedEventHandler SettingCommited;
        public event SettingChangedEventHandler SettingRollbacked;

        // ここから下のプロパティを定義するといいよ。
        public object SettingObject { get; set; }
        /// <summary>
        /// Read in the Loaded handler, so it must be set before the window is shown;
        /// SettingTree.load parses it into the tree.
        /// </summary>
        public string Definition { get; set; }

        /// <summary>
        /// Maps each visited node to its view; a node whose View type could not be resolved maps to
        /// null, so the lookup is not repeated.
        /// </summary>
        public Dictionary<SettingNode, UIElement> SettingViewMap = new Dictionary<SettingNode, UIElement>();

        public SettingWindow()
        {
            InitializeComponent();

            isRollbackRequired = true;
            // Exactly one of the two events fires on each close, chosen by isRollbackRequired at
            // that moment.
            this.Closing += (parent, ev) =>
            {
                if (isRollbackRequired)
                {
                    OnSettingRollbacked();
                }
                else
                {
                    OnSettingCommited();
                }
            };
            this.Loaded += (object sender, RoutedEventArgs e) =>
            {
                設定ツリー.DataContext = SettingTree.load(new System.IO.StringReader(Definition));
            };
        }



        #region コマンドハンドラ

        private void FinishSettingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            isRollbackRequired = false;
            this.Close();
        }

        /// <summary>
        /// The window stays open, so a later close by any path but the finish command still raises
        /// SettingRollbacked after this commit.
        /// </summary>
        private void CommitSettingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.OnSettingCommited();
        }

        private void RollbackSettingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            isRollbackRequired = true;
            this.Close();
        }

        /// <summary>
        /// Starts true, so closing by the title bar or any path but the finish command counts as a
        /// rollback.
        /// </summary>
        bool isRollbackRequired = true;

        private void 設定ツリー_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // 選択された時に、対応する設定画面がなかったら


            if( e.Handled == true ){ return; }

            var selected = (SettingNode)e.NewValue;
            if (this.SettingViewMap.ContainsKey(selected) == false)
            {

                // Reflactionで作る
                UserControl view = null;
                // A null View becomes an empty name, for which Type.GetType gives null and no view
                // is built.
                Type t = Type.GetType(selected.View ?? "");
                if (t != null)
                {
                    ConstructorInfo ctor = t.GetConstructor(Type.EmptyTypes);
                    object obj = ctor.Invoke(new object[] { });
                    view = obj as UserControl;
                    view.DataContext = SettingObject;
                }
                if (view != null)
                {
                    // The new view starts hidden in row 1; the visibility step below shows it.
                    Grid.SetRow(view, 1);
                    view.Visibility = System.Windows.Visibility.Hidden;
                    this.設定コンテナ.Content = view;
                }
                this.SettingViewMap[selected] = view;
            }

            var oldOne = e.OldValue as SettingNode;
            var newOne = (SettingNode)e.NewValue;

            // 古い方は見えないようにする
            if (oldOne != null && this.SettingViewMap.ContainsKey(oldOne) == true)
            {
                // Cached null entries are skipped because nodes without a view have nothing to
                // hide.
                if (this.SettingViewMap[oldOne] != null)
                {
                    this.SettingViewMap[oldOne].Visibility = System.Windows.Visibility.Hidden;
                }
            }

            // 新しいのはみえるようにする
            this.設定タイトル.Text = newOne.Title;

            // For a node mapped to null the content is not replaced, so the previous, now hidden
            // view stays in the container.
            if (newOne != null && this.SettingViewMap.ContainsKey(newOne) == true)
            {
                if (this.SettingViewMap[newOne] != null)
                {
                    this.SettingViewMap[newOne].Visibility = System.Windows.Visibility.Visible;
                    // The node's isViewScrollRequired decides whether the container offers a
                    // vertical scroll bar.
                    if (newOne.isViewScrollRequired)
                    {
                        this.設定コンテナ.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    }
                    else
                    {
                        this.設定コンテナ.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    }

                    this.設定コンテナ.Content = this.SettingViewMap[newOne];
                }
            }

        }

        #endregion



        // ここから先は、コピペでは無理。下手に注意

        #region イベントハンドリング

        public delegate void SettingChangedEventHandler(object settingObject);

        private void OnSettingCommited()
        {
            // Raising is skipped when the event has no subscribers.
            if (SettingCommited != null)
            {
                SettingCommited(this.SettingObject);
            }
        }

        private void OnSettingRollbacked()
        {
            if (SettingRollbacked != null)
            {
                SettingRollbacked(this.SettingObject);
            }
        }

        #endregion

    }

}
