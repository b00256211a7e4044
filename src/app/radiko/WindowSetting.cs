/*
 * Holds a window's position, size, size-to-content mode and state as XML attributes, and raises
 * PropertyChanged on every set so that two-way bindings can move values in both directions. bind
 * ties a Window's six matching dependency properties to this object. After that, moving or
 * resizing the window updates these properties, ready to be serialized, and assigning a property
 * moves the window. The NaN defaults for position and size leave WPF's own placement and sizing in
 * effect until values are stored.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
using jp.torlatix.ui.validator;

namespace jp.torlatix.app.radiko {
	/// <summary>
	/// The serialized element is named WindowSetting.
	/// </summary>
	[XmlRootAttribute("WindowSetting")]
	public class WindowSetting : INotifyPropertyChanged {

		#region プロパティ
		[XmlAttribute]
		public double Left {
			get { return this._Left; }
			set { this._Left = value; OnPropertyChanged("Left"); }
		}
		[XmlIgnore]
		private double _Left = double.NaN;

		[XmlAttribute]
		public double Top {
			get { return this._Top; }
			set { this._Top = value; OnPropertyChanged("Top"); }
		}
		[XmlIgnore]
		private double _Top = double.NaN;

		[XmlAttribute]
		public double Width {
			get { return this._Width; }
			set { this._Width = value; OnPropertyChanged("Width"); }
		}
		[XmlIgnore]
		private double _Width = double.NaN;

		[XmlAttribute]
		public double Height {
			get { return this._Height; }
			set { this._Height = value; OnPropertyChanged("Height"); }
		}
		[XmlIgnore]
		private double _Height = double.NaN;

		[XmlAttribute]
		public SizeToContent SizeToContent {
			get { return this._SizeToContent; }
			set { this._SizeToContent = value; OnPropertyChanged("SizeToContent"); }
		}
		[XmlIgnore]
		private SizeToContent _SizeToContent = SizeToContent.WidthAndHeight;

		[XmlAttribute]
		public WindowState WindowState {
			get { return this._WindowState; }
			set { this._WindowState = value; OnPropertyChanged("WindowState"); }
		}
		[XmlIgnore]
		private WindowState _WindowState = WindowState.Normal; 
		#endregion

		/// <summary>
		/// Binds the window's Width, Height, Top, Left, SizeToContent and WindowState two-way to
		/// this setting.
		/// </summary>
		public void bind(Window window) {
			// The two arrays are parallel, so index i pairs a source property name with the window
			// property it binds to. Their order must match.
			string[] propertyNames = new string[] { "Width", "Height", "Top", "Left", "SizeToContent", "WindowState" };
			DependencyProperty[] properties = new DependencyProperty[] { Window.WidthProperty, Window.HeightProperty, Window.TopProperty, Window.LeftProperty, Window.SizeToContentProperty, Window.WindowStateProperty };
			for (int i = 0;  i < propertyNames.Length; i++) {
				Binding b = new Binding(propertyNames[i]);
				b.Source = this;
				b.Mode = BindingMode.TwoWay;
				// Index 5 is WindowState, so reordering the arrays would attach this rule to a
				// different property.
				if (i == 5) {
					b.ValidationRules.Add(new WindowStateValidationRule());
				}
				window.SetBinding(properties[i], b);
			}
		}

		#region イベント

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Subscribers receive the property name, so bindings re-read only that property.
		/// </summary>
		private void OnPropertyChanged(string propertyName) {
			if(PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
		}
		#endregion

	}
}
