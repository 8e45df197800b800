using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ValviDor.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	/// <summary>
	/// Base of every template component (Class="Graphic" makes a plain one): holds the assets and
	/// option lists read from the template, draws them, and saves its browsable settings.
	/// </summary>
	[Serializable]
	public class DisplayComponent : ISerializable, IPropertyReadOnlyCallback
	{
		const BindingFlags PublicInstance = BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance;

		readonly string imagePath;

		// Mono's libgdiplus is not safe when two threads draw text at once (templates are drawn
		// on their own BackgroundWorkers), so assets are drawn one at a time.
		static readonly object drawLock = new object();

		public readonly IDictionary<string, DisplayComponent> Gauges = new Dictionary<string, DisplayComponent>();
		public readonly List<Asset> Assets = new List<Asset>();
		public readonly Dictionary<string, AssetOptions> OptionList = new Dictionary<string, AssetOptions>();
		public readonly List<Channel> ChannelList = new List<Channel>();

		public DisplayComponent(string imagePath)
		{
			this.imagePath = imagePath;
			IsSelectable = true;
			Visible = true;
		}

		/// <summary>
		/// The image folder and the channels are restored before the settings, so that setters
		/// which look them up accept the saved values. The settings are applied twice, so that
		/// values a later setter resets (a Scope's limits, by its Units) stand.
		/// </summary>
		protected DisplayComponent(SerializationInfo info, StreamingContext context)
		{
			imagePath = info.GetString("ImagePath");
			ChannelList.AddRange((List<Channel>)info.GetValue("ChannelList", typeof(List<Channel>)));
			Helper.DeserializeObject(this, info);
			Helper.DeserializeObject(this, info);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ImagePath", imagePath);
			info.AddValue("ChannelList", ChannelList);
			Helper.SerializeObject(this, info);
		}

		#region - Properties -

		[Category("Design"), ReadOnly(true), Description("The name of this component.")]
		public string Name { get; set; }

		[Browsable(false)]
		public Point Location { get; set; }

		[Browsable(false)]
		public Size ComponentSize { get; set; }

		[Browsable(false)]
		public int GaugeNumber { get; set; }

		/// <summary>
		/// Hidden components are left out of the designer's component list.
		/// </summary>
		[Browsable(false)]
		public bool Hidden { get; set; }

		/// <summary>
		/// Units a channel must have to be offered, separated by ';', ',', ' ' or ':'.
		/// </summary>
		[Browsable(false)]
		public string AllowableUnits { get; set; }

		[Category("Behavior"), DefaultValue(true),
		Description("Determines whether the component is visible or hidden.")]
		public virtual bool Visible { get; set; }

		[Browsable(false)]
		public bool IsSelectable { get; set; }

		[Browsable(false)]
		public bool Selected { get; set; }

		[Browsable(false)]
		public Size ScreenSize { get; set; }

		[Browsable(false)]
		public DisplayComponent Container { get; set; }

		[Browsable(false)]
		public Selector Selector { get; set; }

		/// <summary>
		/// The area that selects this component when clicked; set when it is drawn.
		/// </summary>
		[Browsable(false)]
		public Region Surface { get; private set; }

		#endregion

		public virtual void SetChannelList(List<Channel> clist)
		{
			ChannelList.AddRange(clist);
		}

		public virtual bool IsReadOnly(PropertyDescriptor pd)
		{
			return pd.IsReadOnly;
		}

		#region - Drawing hooks -

		protected virtual string GetLabelText(Asset asset)
		{
			return asset.Text;
		}

		protected virtual Color GetTextColor(Color def)
		{
			return def;
		}

		protected virtual Color GetDefaultTextColor()
		{
			return Color.White;
		}

		/// <summary>
		/// The gauge property the asset names when it holds a file name, else the asset's image.
		/// </summary>
		protected virtual string GetAssetFileName(Asset asset)
		{
			string value = GetGauge(asset)?.GetPropertyValue(asset.PropertyName) as string;
			return value != null && value.Contains(".") ? value : asset.ImageFile;
		}

		protected virtual float GetRotationAngle(Asset asset)
		{
			return 0f;
		}

		protected virtual bool IsAssetVisible(Asset asset)
		{
			return true;
		}

		/// <summary>
		/// Fills the asset's area with the colour the named gauge property holds (a Color or a
		/// colour name), else with the asset's DrawColor or BackColor, and outlines it in LineColor.
		/// </summary>
		protected virtual void DrawFunction(Asset asset, Rectangle rc, Graphics g)
		{
			object value = GetGauge(asset)?.GetPropertyValue(asset.PropertyName);
			Color color = value is Color ? (Color)value : ColorEx.FromName(value as string);
			if (color.IsEmpty)
			{
				color = asset.DrawColor.IsEmpty ? asset.BackColor : asset.DrawColor;
			}
			using (Brush brush = new SolidBrush(color))
			{
				g.FillRectangle(brush, rc);
			}
			if (!asset.LineColor.IsEmpty)
			{
				using (Pen pen = new Pen(asset.LineColor))
				{
					g.DrawRectangle(pen, rc);
				}
			}
		}

		#endregion

		#region - Lookups -

		object GetPropertyValue(string property)
		{
			PropertyInfo pi = property == null ? null : GetType().GetProperty(property, PublicInstance);
			return pi == null ? null : pi.GetValue(this, null);
		}

		protected DisplayComponent GetGauge(Asset asset)
		{
			return GetGauge(asset.GaugeName);
		}

		/// <summary>
		/// This component for its own (or no) name, else the named sub-gauge, else null.
		/// </summary>
		public DisplayComponent GetGauge(string name)
		{
			DisplayComponent gauge = null;
			if (string.IsNullOrEmpty(name) || name == Name)
			{
				return this;
			}
			Gauges.TryGetValue(name, out gauge);
			return gauge;
		}

		/// <summary>
		/// The option key (e.g. "Red") of the option that uses this image file.
		/// </summary>
		protected string GetAssetListKey(string imageFile)
		{
			foreach (AssetOptions options in OptionList.Values)
			{
				foreach (KeyValuePair<string, AssetOption> kvp in options.AssetList)
				{
					if (!string.IsNullOrEmpty(imageFile) && kvp.Value.ImageFile == imageFile)
					{
						return kvp.Key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The OptionList keys for a property: the property name alone or followed by "|units|range".
		/// </summary>
		public string[] GetPropertyOptions(string property)
		{
			return OptionList.Keys.Where(key => key == property || key.StartsWith(property + "|", StringComparison.Ordinal)).ToArray();
		}

		static bool HoldsFile(AssetOptions options, string file)
		{
			return !string.IsNullOrEmpty(file) && options.AssetList.Values.Any(option => option.ImageFile == file);
		}

		protected bool GetAssetOptionsByFile(ref AssetOptions options, string file)
		{
			foreach (AssetOptions o in OptionList.Values)
			{
				if (HoldsFile(o, file))
				{
					options = o;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The property's option list that holds its current file, else its first option list.
		/// </summary>
		public bool GetAssetOptionsByProperty(ref AssetOptions options, string property)
		{
			string[] names = GetPropertyOptions(property);
			string file = GetPropertyValue(property) as string;
			foreach (string name in names)
			{
				if (HoldsFile(OptionList[name], file))
				{
					options = OptionList[name];
					return true;
				}
			}
			if (names.Length == 0)
			{
				return false;
			}
			options = OptionList[names[0]];
			return true;
		}

		/// <summary>
		/// The full path of an image in the template's image folder.
		/// </summary>
		public string GetFile(string name)
		{
			return Path.Combine(imagePath, name);
		}

		#endregion

		#region - Drawing -

		/// <summary>
		/// Draws every asset; asset locations are relative to the component's Location.
		/// </summary>
		public void Draw(Graphics g)
		{
			Surface = null;
			if (!Visible)
			{
				return;
			}
			Rectangle bounds = Rectangle.Empty;
			foreach (Asset asset in Assets)
			{
				Rectangle rc;
				lock (drawLock)
				{
					rc = DrawAsset(asset, g);
				}
				if (rc.Width > 0 && rc.Height > 0)
				{
					bounds = bounds.IsEmpty ? rc : Rectangle.Union(bounds, rc);
				}
			}
			if (IsSelectable)
			{
				Surface = new Region(ComponentSize.IsEmpty ? bounds : new Rectangle(Location, ComponentSize));
			}
		}

		/// <summary>
		/// Outlines the selected component's area in the Selector's colour (yellow by default).
		/// </summary>
		public void DrawSelector(Graphics g)
		{
			if (!Selected || Surface == null)
			{
				return;
			}
			RectangleF rc = Surface.GetBounds(g);
			Color color = Selector == null || Selector.MaskColor.IsEmpty ? Color.Yellow : Selector.MaskColor;
			using (Pen pen = new Pen(color, 3))
			{
				if (Selector != null && Selector.IsCircle)
				{
					g.DrawEllipse(pen, rc);
				}
				else
				{
					g.DrawRectangle(pen, rc.X, rc.Y, rc.Width, rc.Height);
				}
			}
		}

		/// <summary>
		/// Draws only the background assets, for the bezel image.
		/// </summary>
		public void DrawStaticElements(Graphics g)
		{
			foreach (Asset asset in Assets.Where(item => item.IsBackground))
			{
				DrawAsset(asset, g);
			}
		}

		/// <summary>
		/// Draws one asset through the gauge it belongs to: its image (rotated about its pivot
		/// point for a pivot asset or option), then its text, or its DrawFunction. Returns the area drawn.
		/// </summary>
		Rectangle DrawAsset(Asset asset, Graphics g)
		{
			DisplayComponent gauge = GetGauge(asset) ?? this;
			Rectangle rc = new Rectangle(new Point(Location.X + asset.Location.X, Location.Y + asset.Location.Y), asset.Size);
			if (!gauge.IsAssetVisible(asset))
			{
				return Rectangle.Empty;
			}
			if (asset.Draw)
			{
				gauge.DrawFunction(asset, rc, g);
				return rc;
			}
			string file = gauge.GetAssetFileName(asset);
			if (!string.IsNullOrEmpty(file))
			{
				using (Image image = Image.FromFile(GetFile(file)))
				{
					image.RotateFlip(asset.RotateFlipType);
					if (rc.Size.IsEmpty)
					{
						rc.Size = image.Size;
					}
					GraphicsState state = g.Save();
					// An image option read with its own PivotPoint turns about that point.
					AssetOptions options = null;
					Point pivot = gauge.GetAssetOptionsByFile(ref options, file) ? options.AssetList.Values.First(o => o.ImageFile == file).PivotCenter : Point.Empty;
					if (asset.Pivot || !pivot.IsEmpty)
					{
						pivot = pivot.IsEmpty ? asset.PivotCenter : pivot;
						float x = rc.X + pivot.X, y = rc.Y + pivot.Y;
						g.TranslateTransform(x, y);
						g.RotateTransform(gauge.GetRotationAngle(asset));
						g.TranslateTransform(-x, -y);
					}
					// A bar gauge's bar reaches only as far as its range option maps Value: from the
					// left edge (HRect), from the bottom edge (VRect), or as a pie sweep (Arc).
					BarGauge bar = gauge as BarGauge;
					if (bar != null && asset.PropertyName == "BarColor" && options != null)
					{
						float start = options.GetRotationAngle(options.AbsoluteRange.ValueRange.Minimum), extent = options.GetRotationAngle(bar.Value);
						using (GraphicsPath path = new GraphicsPath())
						{
							if (bar.BarType == BarType.Arc)
							{
								path.AddPie(rc, start + 90, extent - start);
							}
							else
							{
								path.AddRectangle(bar.BarType == BarType.VRect ? new RectangleF(rc.X, rc.Bottom - extent, rc.Width, extent) : new RectangleF(rc.X, rc.Y, extent, rc.Height));
							}
							g.SetClip(path, CombineMode.Intersect);
						}
					}
					g.DrawImage(image, rc);
					g.Restore(state);
				}
			}
			if ((asset.Flags & Asset.AssetFlags.Text) != 0)
			{
				string text = gauge.GetLabelText(asset) ?? string.Empty;
				Color color = gauge.GetTextColor(asset.TextColor.IsEmpty ? gauge.GetDefaultTextColor() : asset.TextColor);
				using (Font font = new Font(asset.FontName ?? FontFamily.GenericSansSerif.Name, asset.FontHeight > 0 ? asset.FontHeight : 12f, asset.FontStyle, GraphicsUnit.Pixel))
				using (Brush brush = new SolidBrush(color))
				using (StringFormat format = new StringFormat { Alignment = asset.Alignment, LineAlignment = StringAlignment.Center })
				{
					if (rc.Size.IsEmpty)
					{
						rc.Size = Size.Ceiling(g.MeasureString(text, font));
					}
					g.DrawString(text, font, brush, rc, format);
				}
			}
			return rc;
		}

		#endregion
	}
}
