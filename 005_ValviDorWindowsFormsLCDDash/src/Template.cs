using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization.Formatters.Binary;
using ValviDor.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// An class representing a stack of LCDDisplayComponent drawing objects.
    /// </summary>
    [Serializable]
    public class Template : ISerializable
    {
        /// <summary>
        /// An event handler to receive notification when reading the template has completed. 
        ///   Its arguments are an AsyncCompletedEventArgs whose Error holds the exception of a failed read.
        /// </summary>
        public event EventHandler TemplateLoaded;

        /// <summary>
        /// An event handler to receive notifcation when drawing the template has completed.
        ///   The template must have been previously loaded or nothing will be drawn.
        /// </summary>
        public event EventHandler TemplateDrawCompleted;

        #region Private Variables

        /// <summary>
        /// Provides a fixed culture for conversion of numeric Xml strings to numeric values e.g. decimal.
        ///   (i.e. Uses UK formats "." for decimal points and "," for thousands separator).
        /// </summary>
        static CultureInfo cinfo = CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>
        /// The current component.
        /// </summary>
        private DisplayComponent _component = null;

        /// <summary>
        /// Path to a folder containing individual png format or a ResouceManager icc files to display.
        /// </summary>
        string ImagePath;

        /// <summary>
        /// Path to the Xml file used to read this template.
        /// </summary>
        string TemplateFile;

        /// <summary>
        /// Path to the images used to for each component. 
        /// </summary>
        private StringCollection staticImages = new StringCollection();

        /// <summary>
        /// Backgroundworker used to read template.
        /// </summary>
        private BackgroundWorker loadTemplateThread;

        /// <summary>
        /// Backgroundworker used to draw template.
        /// </summary>
        private BackgroundWorker drawTemplateThread;

        #endregion Private Variables

        /// <summary>
        /// List of components in this template.
        /// </summary>
        public readonly List<DisplayComponent> Components = new List<DisplayComponent>();

        /// <summary>
        /// Initializes a new instance of the Template class.
        /// </summary>
        public Template()
        {
            // Selection is on by default. When it is false, Draw turns off each component's
            // selection.
            this.IsSelectable = true;

            this.loadTemplateThread = new BackgroundWorker();
            this.loadTemplateThread.WorkerReportsProgress = false;
            this.loadTemplateThread.WorkerSupportsCancellation = true;
            this.loadTemplateThread.DoWork += new DoWorkEventHandler(this.loadTemplateThread_DoWork);
            this.loadTemplateThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.loadTemplateThread_RunWorkerCompleted);

            this.drawTemplateThread = new BackgroundWorker();
            this.drawTemplateThread.WorkerReportsProgress = false;
            this.drawTemplateThread.WorkerSupportsCancellation = true;
            this.drawTemplateThread.DoWork += new DoWorkEventHandler(this.drawTemplateThread_DoWork);
            this.drawTemplateThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.drawTemplateThread_RunWorkerCompleted);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Template()
        {
            // Only requests cancellation; the finalizer does not wait for either worker to stop.
            this.CancelDrawTemplate();
            this.CancelReadTemplate();
        }

        /// <summary>
        /// Instanciate a Template class.
        /// </summary>
        /// <param name="info">SerializationInfo object.</param>
        /// <param name="context">StreamingContext object.</param>
        protected Template(SerializationInfo info, StreamingContext context)
        {
            // No workers are created here; the Cancel methods allow for that with their null
            // tests.
            Helper.DeserializeObject(this, info);
        }

        /// <summary>
        /// The path to the template definition file.
        /// </summary>
        public string FilePath
        {
            get { return this.TemplateFile; }
        }

        /// <summary>
        /// Gets or sets the name of this template.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of this template.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the x and y resolution of the screen this template gets drawn to.
        /// </summary>
        public Size ScreenSize { get; set; }

        /// <summary>
        /// Gets the last image drawn by this template.
        /// </summary>
        public Bitmap RenderedImage
        {
            get { return this._bitmap; }
        }
        private Bitmap _bitmap;

        /// <summary>
        /// Gets or sets if components can be selected on the screen to modify their display properties.
        /// </summary>
        public bool IsSelectable { get; set; }

        /// <summary>
        /// Gets the category of this template.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets the filenames of the images used to create the bezel image.
        /// </summary>
        public string[] StaticImages
        {
            get
            {
                // Returns a copy, so callers cannot change the internal list.
                string[] array = new string[this.staticImages.Count];
                this.staticImages.CopyTo(array, 0);
                return array;
            }
        }

        /// <summary>
        /// Get or sets whether this template will display a performance meter.
        /// </summary>
        public bool PerformanceMeter { get; set; }

        #region Event Handlers

        /// <summary>
        /// Raises the TemplateLoaded event.
        /// </summary>
        /// <param name="e">Data related to the event.</param>
        protected virtual void OnTemplateLoaded(EventArgs e)
        {
            if (this.TemplateLoaded != null)
            {
                this.TemplateLoaded(this, e);
            }
        }

        /// <summary>
        /// Raises the TemplateDrawCompleted event.
        /// </summary>
        /// <param name="e">Data related to the event.</param>
        protected virtual void OnDrawTemplateCompleted(EventArgs e)
        {
            if (this.TemplateDrawCompleted != null)
            {
                this.TemplateDrawCompleted(this, e);
            }
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Sets an objects property based on attribute information.
        /// </summary>
        /// <param name="reader">XmlReader to read the current element.</param>
        /// <param name="attributeName">The attribute to read.</param>
        /// <param name="propertyName">The property to set.</param>
        /// <param name="objectInstance">The object.</param>
        /// <returns>True if the property was set.</returns>
        private static bool SetObjectProperty(XmlReader reader, string attributeName, string propertyName, object objectInstance)
        {
            bool result = false;

            string text = reader.GetAttribute(attributeName);
            // A missing or empty attribute leaves the property untouched and returns false.
            // Callers use the result to set flags only for attributes actually present.
            if (string.IsNullOrEmpty(text))
                return result;

            string[] values = text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // An unknown property name is not an error either: nothing is set and false is
            // returned.
            PropertyInfo pi = objectInstance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);
            if (pi != null)
            {
                if (pi.PropertyType != typeof(string))
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(pi.PropertyType);
                    if (converter != null && converter.CanConvertFrom(typeof(string)))
                    {
                        object value = null;
                        if (values.Length == 1)
                        {
                            // A single part converts the whole attribute text with the fixed
                            // culture, so numbers parse the same whatever the machine's locale.
                            value = converter.ConvertFrom(null, cinfo, text);
                        }
                        else
                        {
                            int total = 0;
                            foreach (string str in values)
                            {
                                // Several '|'-separated parts are combined with a bitwise OR, as
                                // for a flags enum, and each converted part must unbox to int. For
                                // example "Bold|Italic" on a FontStyle property gives 1 | 2 = 3.
                                int elem = (int)converter.ConvertFrom(null, cinfo, str);
                                total |= elem;
                            }
                            value = total;
                        }

                        if (value != null)
                        {
                            pi.SetValue(objectInstance, value, null);
                            result = true;
                        }
                    }
                }
                else
                {
                    // String properties take the raw text, '|' characters included, without
                    // splitting.
                    pi.SetValue(objectInstance, text, null);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Read a Selector element from the XmlReader.
        /// </summary>
        /// <param name="reader">The XmlReader instance.</param>
        private void ReadSelector(XmlReader reader)
        {
            if (!reader.HasAttributes)
            {
                throw new XmlException("Asset element requires attributes.");
            }

            Selector selector = new Selector();

            String gaugeName = reader.GetAttribute("Gauge");

            SetObjectProperty(reader, "Color", "MaskColor", selector);
            SetObjectProperty(reader, "Transparent", "IsTransparent", selector);

            string assets = reader.GetAttribute("Assets");
            if (!string.IsNullOrEmpty(assets))
            {
                // Assets is a comma-separated list, and empty entries are dropped.
                selector.Assets = assets.Split(new char[] { ',' },
                            StringSplitOptions.RemoveEmptyEntries);
            }
            SetObjectProperty(reader, "Center", "Center", selector);
            SetObjectProperty(reader, "Rectangle", "IsRectangle", selector);
            SetObjectProperty(reader, "Circle", "IsCircle", selector);
            SetObjectProperty(reader, "FileName", "FileName", selector);

            // The selector is attached only if the current component's GetGauge returns a gauge.
            // Otherwise it is discarded, together with GaugeNumber.
            DisplayComponent displayComponent = this._component.GetGauge(gaugeName);
            if (displayComponent != null)
            {
                displayComponent.Selector = selector;
                SetObjectProperty(reader, "GaugeNumber", "GaugeNumber", displayComponent);
            }
        }

        /// <summary>
        /// Read an Asset element from the XmlReader.
        /// </summary>
        /// <param name="reader">The XmlReader instance.</param>
        private void ReadAsset(XmlReader reader)
        {

            if (!reader.HasAttributes)
            {
                throw new XmlException("Asset element requires attributes.");
            }

            string name = reader.GetAttribute("Name");
            if (string.IsNullOrEmpty(name))
            {
                throw new XmlException("Asset element requires 'Name' attribute.");
            }

            Asset asset = new Asset();
            SetObjectProperty(reader, "Location", "Location", asset);
            SetObjectProperty(reader, "Size", "Size", asset);
            if (SetObjectProperty(reader, "Alignment", "Alignment", asset))
            {
                asset.Flags |= Asset.AssetFlags.Alignment;
            }
            SetObjectProperty(reader, "Image", "ImageFile", asset);
            SetObjectProperty(reader, "Draw", "Draw", asset);
            // Only the presence of Static matters, not its value. Each image file is recorded
            // once, in first-seen order.
            if (!string.IsNullOrEmpty(reader.GetAttribute("Static")) && !string.IsNullOrEmpty(asset.ImageFile) && !staticImages.Contains(asset.ImageFile))
            {
                staticImages.Add(asset.ImageFile);
            }
            string propertyName = string.Empty;
            // Gauge and property come from the Name attribute, e.g. "Needle_Color". A name without
            // exactly two '_' parts belongs to the current component, with the whole name as the
            // property.
            asset.GaugeName = Template.GetGaugeName(name, ref propertyName, this._component.Name);
            asset.PropertyName = propertyName;
            SetObjectProperty(reader, "Pivot", "Pivot", asset);
            // PivotPoint, when present, forces Pivot on whatever the Pivot attribute said.
            if (SetObjectProperty(reader, "PivotPoint", "PivotCenter", asset))
            {
                asset.Pivot = true;
            }
            if (SetObjectProperty(reader, "Text", "Text", asset))
            {

                // Text engine assets must be drawn every cycle for dynamic text.
                asset.Flags |= Asset.AssetFlags.Text;
            }
            SetObjectProperty(reader, "TextColor", "TextColor", asset);
            SetObjectProperty(reader, "FontHeight", "FontHeight", asset);
            SetObjectProperty(reader, "Font", "FontName", asset);
            SetObjectProperty(reader, "FontStyle", "FontStyle", asset);
            SetObjectProperty(reader, "Format", "Format", asset);
            SetObjectProperty(reader, "Background", "IsBackground", asset);
            SetObjectProperty(reader, "RotateFlipType", "RotateFlipType", asset);
            SetObjectProperty(reader, "LineColor", "LineColor", asset);
            SetObjectProperty(reader, "BackColor", "BackColor", asset);
            SetObjectProperty(reader, "DrawColor", "DrawColor", asset);

            string label = reader.GetAttribute("Label");
            // Any label counts as dynamic text. The substring tests can set several flags at once;
            // for example "MinValue" sets both ValueLabel and MinValLabel.
            if (!string.IsNullOrEmpty(label))
            {
                // text in the label causes an image containing text to be generated.
                asset.Flags |= Asset.AssetFlags.Text; // assets must be drawn every cycle for dynamic text.
                if (label.IndexOf("Units") > -1)
                {
                    asset.Flags |= Asset.AssetFlags.UnitLabel;
                }
                if (label.IndexOf("Channel") > -1)
                {
                    asset.Flags |= Asset.AssetFlags.ChannelLabel;
                }
                if (label.IndexOf("Value") > -1)
                {
                    asset.Flags |= Asset.AssetFlags.ValueLabel;
                }
                if (label.IndexOf("MaxVal") > -1)
                {
                    asset.Flags |= Asset.AssetFlags.MaxValLabel;
                }
                if (label.IndexOf("MinVal") > -1)
                {
                    asset.Flags |= Asset.AssetFlags.MinValLabel;
                }
            }

            asset.Default = reader.GetAttribute("Default");

            // The asset is added before its default is applied, and GetGauge below may create the
            // gauge it names.
            _component.Assets.Add(asset);

            if (!string.IsNullOrEmpty(asset.Default))
            {
                DisplayComponent component = GetGauge(asset.GaugeName);
                BindingFlags bf = BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance;
                PropertyInfo pi = component.GetType().GetProperty(asset.PropertyName, bf);
                string[] propertyOptions = component.GetPropertyOptions(asset.PropertyName);
                if (pi != null && pi.CanWrite)
                {
                    // When the property has option lists, Default names an entry in the first
                    // list. An unknown entry, or one that is neither colour nor image, leaves the
                    // property unchanged. Colours are stored by name.
                    if (propertyOptions.Length > 0)
                    {
                        AssetOptions assetOptions = component.OptionList[propertyOptions[0]];
                        if (assetOptions.AssetList.ContainsKey(asset.Default))
                        {
                            AssetOption opt = assetOptions.AssetList[asset.Default];
                            if (opt.IsColor)
                            {
                                pi.SetValue(component, ColorEx.Name(opt.Color), null);
                            }
                            else if (opt.IsImage)
                            {
                                pi.SetValue(component, opt.ImageFile, null);
                            }

                        }

                    }
                    else
                    {
                        // Without option lists the Default text is assigned directly, so the
                        // property must be of type string.
                        pi.SetValue(component, asset.Default, null);
                    }
                }
            }

        }

        /// <summary>
        /// Read a PropertyOption element.
        /// </summary>
        /// <param name="reader">The XmlReader instance.</param>
        /// <param name="options">The list of assets to add to.</param>
        private void ReadPropertyOption(XmlReader reader, IDictionary<string, AssetOption> options)
        {

            // Fewer than two attributes throws, while a missing Name with two or more attributes
            // is skipped silently.
            if (reader.AttributeCount < 2)
            {
                throw new XmlException("PropertyOption element requires attributes.");
            }

            string name = reader.GetAttribute("Name");
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            AssetOption option = new AssetOption();
            if (SetObjectProperty(reader, "Color", "Color", option))
            {
                option.Flags |= AssetOptionFlags.Color;
            }
            if (SetObjectProperty(reader, "Image", "ImageFile", option))
            {
                option.Flags |= AssetOptionFlags.Image;
                // PivotPoint is only read for image options.
                if (SetObjectProperty(reader, "PivotPoint", "PivotCenter", option))
                {
                    option.Flags |= AssetOptionFlags.Pivot;
                }
                if (!string.IsNullOrEmpty(reader.GetAttribute("Static")) && !string.IsNullOrEmpty(option.ImageFile) && !staticImages.Contains(option.ImageFile))
                {
                    staticImages.Add(option.ImageFile);
                }
            }
            // A Name repeated within one OptionList makes Add throw ArgumentException.
            options.Add(name, option);
        }

        /// <summary>
        /// Get the gauge name from a asset name found in the template file.
        /// </summary>
        /// <param name="str">The whole asset name.</param>
        /// <param name="PropertyName">Reference parameter prividing the associated property name.</param>
        /// <param name="defaultName">The default name to return is the asset name is not valid.</param>
        /// <returns>The name of the gauge this asset belong to.</returns>
        public static string GetGaugeName(string str, ref string PropertyName, string defaultName)
        {
            // Exactly two non-empty parts split the name into gauge and property. For example
            // "Boost_Color" gives gauge "Boost" and property "Color". Any other count, such as
            // "A_B_C" or "_X", returns defaultName and leaves PropertyName as the whole string.
            string[] names = str.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            string gaugeName = defaultName;
            PropertyName = str;
            if (names.Length == 2)
            {
                gaugeName = names[0];
                PropertyName = names[1];
            }
            return gaugeName;
        }

        /// <summary>
        /// Get the Gauge object associated with the component by name.
        /// </summary>
        /// <param name="gaugeName">Name of gauge to find.</param>
        /// <returns>The gauge, or component if the names match, or the gauge if it has not been found it will be created.</returns>
        private DisplayComponent GetGauge(string gaugeName)
        {
            DisplayComponent gauge = null;
            // Requires a current component, so Asset and OptionList elements must come after a
            // Component element.
            if (gaugeName.Equals(this._component.Name))
            { // Belongs to the main component i.e Display
                gauge = this._component;
            }
            else
            { // A sub component.
                if (this._component.Gauges.ContainsKey(gaugeName))
                {
                    gauge = this._component.Gauges[gaugeName];
                }
                else
                {
                    // An unknown gauge name creates a Gauge on the spot, registers it with the
                    // current component and appends it to Components. An Asset or OptionList can
                    // therefore introduce a gauge without its own Component element.
                    gauge = new Gauge(this.ImagePath);
                    gauge.Name = gaugeName;
                    gauge.Container = this._component;
                    this._component.Gauges.Add(gaugeName, gauge);
                    this.AddComponent(gauge);
                }
            }
            return gauge;
        }

        /// <summary>
        /// Add a range to a list of ranges.
        /// </summary>
        /// <param name="text">The text describing the range.</param>
        /// <param name="rlist">The list to add the range to.</param>
        private void AddRange(string text, List<GaugeRange> rlist)
        {
            // Tokens are taken in pairs, and the second of each pair is passed first. For example
            // "a:b!c:d" yields GaugeRange(b, a), then GaugeRange(d, c). With an odd token count,
            // values[i + 1] throws IndexOutOfRangeException on the last pair.
            string[] values = text.Split(new char[] { ':', '!' }, StringSplitOptions.RemoveEmptyEntries);
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Range));
            if (converter != null && converter.CanConvertFrom(typeof(string)))
            {
                for (int i = 0; i < values.Length; i += 2)
                {
                    rlist.Add(new GaugeRange((Range)converter.ConvertFrom(null, cinfo, values[i + 1]),
                        (Range)converter.ConvertFrom(null, cinfo, values[i])));
                }
            }
        }

        /// <summary>
        /// Set the option properties from a PropertyOption Xml element.
        /// </summary>
        /// <param name="reader">The XmlReader instance.</param>
        /// <param name="name">The name associated with this option list.</param>
        /// <param name="options">The list to add the options to.</param>
        /// <param name="gauge">The gauge owning the option list.</param>
        private void SetOptionProperties(XmlReader reader, ref string name, AssetOptions options, DisplayComponent gauge)
        {
            // A name with at least three '|' parts carries the units, the gauge ranges and,
            // optionally, the plot Y ranges. With fewer parts the name and ranges are left as they
            // are.
            string[] tokens = name.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length > 2)
            {
                options.Units = tokens[1];
                AddRange(tokens[2], options.GaugeRanges);
                if (tokens.Length > 3)
                {
                    AddRange(tokens[3], options.PlotRangesY);
                }
                // The key is rebuilt with the range part replaced by
                // options.AbsoluteRange.ValueRange, after the ranges were added.
                // ReadPropertyOptions uses this rewritten name for its duplicate check and as the
                // OptionList key.
                name = tokens[0] + "|" + tokens[1] + "|" + options.AbsoluteRange.ValueRange;
                if (gauge is Gauge)
                {
                    // RangePropertyName takes the part of the first token before any '_'. For
                    // example "Speed_Max" gives "Speed".
                    string[] vals = tokens[0].Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    ((gauge as Gauge)).RangePropertyName = vals[0];
                }
            }
            // The Units attribute is applied after the name tokens, so it overrides units taken
            // from the name.
            SetObjectProperty(reader, "Units", "Units", options);
            SetObjectProperty(reader, "CounterClock", "CounterClock", options);
        }

        /// <summary>
        /// Read a PropertyOptions element.
        /// </summary>
        /// <param name="reader">The XmlReader instance.</param>
        private void ReadPropertyOptions(XmlReader reader)
        {

            if (!reader.HasAttributes)
            {
                throw new XmlException("PropertyOptions element must have a 'Name' attribute.");
            }

            string fullName = reader.GetAttribute("Name");
            string name = string.Empty;

            // name receives the property part of the Name attribute, or the whole attribute when
            // it does not split into exactly two parts.
            DisplayComponent gauge = GetGauge(Template.GetGaugeName(fullName, ref name, this._component.Name));
            AssetOptions options = new AssetOptions();
            string idStr = reader.GetAttribute("ID");
            int id = -1;
            // An absent or non-numeric ID leaves the list's ID at -1.
            if (!string.IsNullOrEmpty(idStr) && Int32.TryParse(idStr, out id))
            {
                options.ID = id;
            }
            else
            {
                options.ID = -1;
            }
            SetOptionProperties(reader, ref name, options, gauge);

            // Moves the reader into the first Option child. With none, the list is dropped, though
            // GetGauge above may already have created the gauge.
            if (!reader.ReadToDescendant("Option"))
            {
                return;
            }

            // An OptionList whose key already exists on the gauge is skipped; its Option elements
            // are left for the main loop, which ignores them. A list that ends up with no options
            // is not added either.
            if (!gauge.OptionList.ContainsKey(name))
            {
                do
                {
                    ReadPropertyOption(reader, options.AssetList);
                }
                while (reader.ReadToNextSibling("Option"));
                if (options.AssetList.Count > 0)
                {
                    gauge.OptionList.Add(name, options);
                }
            }
        }

        /// <summary>
        /// Read a Component element.
        /// </summary>
        /// <param name="reader">The XmlReader instance.</param>
        private void ReadComponent(XmlReader reader, bool child = false)
        {
            // A top-level Component stays the current component for the Asset, Selector and
            // OptionList elements that follow, until the next Component.
            DisplayComponent parent = null;
            if (this._component != null)
            {
                parent = this._component; // Save the current component
            }

            if (!reader.HasAttributes)
            {
                throw new XmlException("Component element requires attributes.");
            }

            string classType = reader.GetAttribute("Class");
            // Class is required. An unrecognised class is ignored and the current component stays
            // as it was.
            if (classType.Equals("Display"))
            {
                this._component = new Display(this.ImagePath);
            }
            else if (classType.Equals("Gauge"))
            {
                this._component = new Gauge(this.ImagePath);
            }
            else if (classType.Equals("DigitalGauge"))
            {
                this._component = new DigitalGauge(this.ImagePath);
            }
            else if (classType.Equals("LapTimeDisplay"))
            {
                this._component = new LapTimeDisplay(this.ImagePath);
            }
            else if (classType.Equals("SpecificDigitalGauge"))
            {
                this._component = new SpecificDigitalGauge(this.ImagePath);
            }
            else if (classType.Equals("BarGauge"))
            {
                this._component = new BarGauge(this.ImagePath);
            }
            else if (classType.Equals("SpecificBarGauge"))
            {
                this._component = new SpecificBarGauge(this.ImagePath);
            }
            else if (classType.Equals("Graphic"))
            {
                this._component = new DisplayComponent(this.ImagePath);
            }
            else if (classType.Equals("Graph"))
            {
                this._component = new GraphPlot(this.ImagePath);
            }
            else if (classType.Equals("Trace"))
            {
                this._component = new GraphTrace(this.ImagePath);
            }
            else if (classType.Equals("GraphCanvas"))
            {
                this._component = new GraphCanvas(this.ImagePath);
            }
            else if (classType.Equals("Plot"))
            {
                this._component = new Plot(this.ImagePath);
            }
            else
            {
                return;
            }

            // Added before its attributes are read. AddComponent copies the template's ScreenSize
            // now, so the Template element must precede components for them to receive it.
            this.AddComponent(this._component);

            SetObjectProperty(reader, "Name", "Name", this._component);
            SetObjectProperty(reader, "Location", "Location", this._component);
            SetObjectProperty(reader, "Size", "ComponentSize", this._component);
            SetObjectProperty(reader, "GaugeNumber", "GaugeNumber", this._component);
            SetObjectProperty(reader, "Channel", "Channel", this._component);
            SetObjectProperty(reader, "BarType", "BarType", this._component);
            SetObjectProperty(reader, "BarExtent", "BarExtent", this._component);
            SetObjectProperty(reader, "Hidden", "Hidden", this._component);
            SetObjectProperty(reader, "Units", "AllowableUnits", this._component);
            SetObjectProperty(reader, "Rate", "Rate", this._component);
            SetObjectProperty(reader, "PlotNumber", "PlotNumber", this._component);
            SetObjectProperty(reader, "ChannelX", "ChannelX", this._component);
            SetObjectProperty(reader, "ChannelY", "ChannelY", this._component);
            SetObjectProperty(reader, "Visible", "Visible", this._component);

            // A child is registered in the parent's Gauges under its Name, so Name must be set and
            // unique there. The current component then reverts to the parent, so later Asset
            // elements attach to the parent and not the child. ChildComponent must follow a
            // Component, since parent is null otherwise.
            if (child)
            { // Restore current component
                parent.Gauges.Add(this._component.Name, this._component);
                this._component.Container = parent;
                this._component = parent;
            }
        }

        #endregion Private Methods

        #region Array Handling

        /// <summary>
        /// Add a component to this template.
        /// </summary>
        /// <param name="component">The object to add.</param>
        private void AddComponent(DisplayComponent component)
        {
            // Size is a value type, so later changes to the template's ScreenSize do not reach
            // components already added.
            component.ScreenSize = ScreenSize;
            Components.Add(component);
        }
        #endregion Properties

        #region Public Methods.

        #region Thread Handlers

        /// <summary>
        /// Start the process of creating a bitmap of the LCDDisplayComponents.
        /// </summary>
        /// <seealso cref="OnDrawTemplateCompleted"/>
        public void DrawAsync()
        {
            // A draw request while one is running is ignored, unlike ReadTemplateAsync, which
            // throws.
            if (drawTemplateThread.IsBusy)
                return;
            drawTemplateThread.RunWorkerAsync(this);
        }

        /// <summary>
        /// Process the DoWork event from the draw template background task.
        /// </summary>
        /// <param name="sender"> The source of the DoWork event.</param>
        /// <param name="e">A DoWorkEventArgs object used to pass the Template object to process.</param>
        private void drawTemplateThread_DoWork(object sender, DoWorkEventArgs e)
        {
            Template template = e.Argument as Template;
            e.Result = template.Draw();
        }

        /// <summary>
        /// Process the RunCompleted event from the background worker drawTemplateThread.
        /// </summary>
        /// <param name="sender">The source of the completed event.</param>
        /// <param name="e">A RunWorkerCompletedEventArgs object providing the bitmap of the LCD display.</param>
        private void drawTemplateThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Neither a cancelled nor a failed draw raises TemplateDrawCompleted. Handlers read
            // the image from RenderedImage, since e.Result is not passed on.
            if (e.Cancelled || e.Error != null)
            {
                return;
            }
            OnDrawTemplateCompleted(new EventArgs());
        }

        /// <summary>
        /// Lets settings name only the types SaveConfiguration writes: this library's own, and the
        /// colours, sizes and channel lists their properties hold. Any other type is refused.
        /// </summary>
        private sealed class ConfigurationBinder : SerializationBinder
        {
            static readonly Type[] Allowed = { typeof(Color), typeof(Size), typeof(List<Channel>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The assembly name is ignored. A type is looked up by full name in this library's
                // assembly first, then among the allowed framework types.
                Type type = typeof(Template).Assembly.GetType(typeName) ?? Array.Find(Allowed, t => t.FullName == typeName);
                if (type == null)
                {
                    throw new SerializationException(string.Format("Type '{0}' is not part of the settings", typeName));
                }
                return type;
            }
        }

        // Class to hold parameters passed from ReadTemplateAsync to ReadTemplate
        private class ReadTemplateData
        {
            public Template Template;
            public string ImagePath;
            public string TemplateFile;

            public ReadTemplateData(Template template, string imagePath, string templateFile)
            {
                this.Template = template;
                this.ImagePath = imagePath;
                this.TemplateFile = templateFile;
            }
        }

        /// <summary>
        /// Start the process of reading the template's definition xml file.
        /// </summary>
        /// <param name="packagePath">The path to the package containing the template.</param>
        /// <param name="templateFile">The path to the template's definition file.</param>
        /// <exception cref="Exception">Thrown if an attempt is made to read the template 
        /// before the previous read process has completed.</exception>
        /// <example>
        /// Prior to calling this method a handler needs to be assigned to the TemplateLoaded event.
        /// <code>
        ///   mTemplate.TemplateLoaded += new EventHandler(TemplateLoaded);
        ///   
        ///   private void TemplateLoaded(Object sender, EventArgs e)
        ///   {
        ///     Template template = sender as Template;
        ///     if (((AsyncCompletedEventArgs)e).Error != null) return; // the read failed
        ///     //Process template 
        ///   }
        /// 
        /// </code>       
        /// </example>
        public void ReadTemplateAsync(string packagePath, string templateFile)
        {
            // Make sure not trying to load template while another load/draw in process 
            if (loadTemplateThread.IsBusy) throw new Exception("Already reading template");

            // Start process of reading in the template
            this.loadTemplateThread.RunWorkerAsync(new ReadTemplateData(this, packagePath, templateFile));
        }
        /// <summary>
        /// Read OnTemplateLoaded event from worker thread.
        /// </summary>
        /// <param name="sender">The source of the completed event.</param>
        /// <param name="e">A RunWorkerCompletedEventArgs object providing the result of the read.</param>
        private void loadTemplateThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
            // e is a RunWorkerCompletedEventArgs, which is an AsyncCompletedEventArgs, so handlers
            // find an exception from ReadTemplate in its Error. A cancelled read raises no event.
            this.OnTemplateLoaded(e);
        }

        /// <summary>
        /// Process the DoWork event from the load template background task.
        /// </summary>
        /// <param name="sender"> The source of the DoWork event.</param>
        /// <param name="e">A DoWorkEventArgs object used to pass ReadTemplateData object to process.</param>
        private void loadTemplateThread_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadTemplateData readData = e.Argument as ReadTemplateData;
            // An exception thrown here is caught by the BackgroundWorker and handed to
            // RunWorkerCompleted as e.Error.
            readData.Template.ReadTemplate(readData.ImagePath, readData.TemplateFile);
        }

        /// <summary>
        /// Cancel reading the template is in progress.
        /// </summary>
        public void CancelReadTemplate()
        {
            // The null test covers instances made by the deserialization constructor, which
            // creates no workers, and calls from the finalizer.
            if (loadTemplateThread != null && loadTemplateThread.IsBusy)
            {
                loadTemplateThread.CancelAsync();
            }
        }

        /// <summary>
        /// Cancel drawing the template is in progress.
        /// </summary>
        public void CancelDrawTemplate()
        {
            // The null test covers instances made by the deserialization constructor, which
            // creates no workers, and calls from the finalizer.
            if (drawTemplateThread != null && drawTemplateThread.IsBusy)
            {
                drawTemplateThread.CancelAsync();
            }
        }
        #endregion Thread Handlers


        /// <summary>
        /// Read the xml file used to define the package.
        ///   The Template property must have first been set to the
        ///   directory containing the package xml configuration files.
        /// </summary>
        /// <param name="imagePath">The full path to the directory containing the valid display package.</param>
        /// <param name="templateFile">The xml configuration file.</param>
        public void ReadTemplate(string imagePath, string templateFile)
        {
            // TemplateFile is stored before the existence check, so FilePath reports the requested
            // file even when this throws.
            this.TemplateFile = templateFile;
            if (string.IsNullOrEmpty(templateFile) || !File.Exists(templateFile))
            {
                throw new ArgumentException(string.Format("Cannot open XML template file '{0}'", templateFile));
            }
            this.ImagePath = imagePath;
            // A second read replaces what the first one read.
            this.Components.Clear();
            this.staticImages.Clear();

            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.IgnoreComments = true;
            xrs.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(templateFile, xrs))
            {
                // Cancellation is only honoured while the load worker is running, so a direct
                // synchronous call always reads to the end.
                while (reader.Read() && (!loadTemplateThread.IsBusy || !loadTemplateThread.CancellationPending))
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Elements are handled in document order regardless of nesting. Which
                        // component an Asset, Selector or OptionList joins depends only on the
                        // last Component read. Any other element name is ignored.
                        if (reader.Name.Equals("Component"))
                        {
                            this.ReadComponent(reader);
                        }
                        else if (reader.Name.Equals("ChildComponent"))
                        {
                            this.ReadComponent(reader, true);
                        }
                        else if (reader.Name.Equals("OptionList"))
                        {
                            this.ReadPropertyOptions(reader);
                        }
                        else if (reader.Name.Equals("Asset"))
                        {
                            this.ReadAsset(reader);
                        }
                        else if (reader.Name.Equals("Selector"))
                        {
                            this.ReadSelector(reader);
                        }
                        else if (reader.Name.Equals("Template"))
                        {
                            SetObjectProperty(reader, "Name", "Name", this);
                            SetObjectProperty(reader, "ScreenSize", "ScreenSize", this);
                            SetObjectProperty(reader, "Category", "Category", this);
                            // The "PM" attribute maps to PerformanceMeter.
                            SetObjectProperty(reader, "PM", "PerformanceMeter", this);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Create a i bitmap of this object. Called by the backgroundWorker thread.
        /// </summary>
        /// <returns>A bitmap containing any defined components of the LCD display page.</returns>
        /// <seealso cref="ReadTemplate"/>
        public Bitmap Draw()
        {
            // Each call replaces RenderedImage with a new bitmap. A zero width or height makes the
            // Bitmap constructor throw ArgumentException.
            this._bitmap = new Bitmap(ScreenSize.Width, ScreenSize.Height);
            using (Graphics g = Graphics.FromImage(this._bitmap))
            {
                foreach (DisplayComponent component in Components)
                {
                    // Cancellation only applies when running on the draw worker. A cancelled draw
                    // still returns the partly drawn bitmap.
                    if (drawTemplateThread.IsBusy && drawTemplateThread.CancellationPending) break;
                    // Turning selection off here is one-way. Setting the template's IsSelectable
                    // back to true does not restore the components' flags.
                    if (!this.IsSelectable && component.IsSelectable)
                    {
                        component.IsSelectable = false;
                    }
                    component.Draw(g);
                }
                // Selectors are drawn in a second pass so they appear above every component.
                // Components are painted in list order, so later ones are drawn on top.
                if (this.IsSelectable)
                {
                    foreach (DisplayComponent component in Components)
                    {
                        if (drawTemplateThread.IsBusy && drawTemplateThread.CancellationPending) break;
                        component.DrawSelector(g);
                    }
                }
            }
            return this._bitmap;
        }

        /// <summary>
        /// Create a png image beside the template file containing only the background assets.
        /// </summary>
        public void CreateBezelImage()
        {
            // TemplateFile is set at the start of ReadTemplate, so this test also passes after a
            // read that failed.
            if (string.IsNullOrEmpty(this.TemplateFile))
            {
                throw new Exception("No template loaded");
            }
            // The PNG is written beside the template under the same name, e.g. "dash.xml" gives
            // "dash.png", replacing any existing file. Only the static elements of each component
            // are drawn.
            string fileName = Path.ChangeExtension(this.TemplateFile, ".png");
            Bitmap bitmap = new Bitmap(this.ScreenSize.Width, this.ScreenSize.Height);
            try
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    foreach (DisplayComponent component in Components)
                    {
                        component.DrawStaticElements(g);
                    }
                }
                bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
            }
            finally
            {
                bitmap.Dispose();
            }

        }

        /// <summary>
        /// Save the non-static property settings of components.
        /// </summary>
        /// <param name="str">The stream to save to.</param>
        public void SaveConfiguration(Stream str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (!str.CanWrite)
            {
                throw new ArgumentException("Stream not writeable");
            }
            BinaryFormatter formatter = new BinaryFormatter();
            // The stream holds the Template first, then one object per component in Components
            // order. LoadConfiguration reads it back in that order.
            formatter.Serialize(str, this);
            foreach (DisplayComponent component in Components)
            {
                formatter.Serialize(str, component);
            }
        }

        /// <summary>
        ///  Save the non-static property settings of components.
        /// </summary>
        /// <param name="filePath">The path and file name to save the settings to.</param>
        public void SaveConfiguration(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            FileStream stream = null;
            try
            {
                // FileMode.Create replaces any existing file.
                stream = new FileStream(filePath, FileMode.Create);
                this.SaveConfiguration(stream);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        ///  Load the non-static property settings of components.
        /// </summary>
        /// <param name="str">The stream to read the settings from.</param>
        /// <returns>False if the template is incorrect for these settings.</returns>
        public bool LoadConfiguration(Stream str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (!str.CanRead)
            {
                throw new ArgumentException("Stream not readable");
            }

            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new ConfigurationBinder();
            object res = formatter.Deserialize(str);
            // Settings for a template with another Name are rejected, leaving the stream
            // positioned after the first object. If the first object is not a Template, this check
            // is skipped.
            if ((res is Template) && !(res as Template).Name.Equals(this.Name))
            {
                return false;
            }

            // One object is read per component currently loaded, so the stream must hold at least
            // that many. Each object is matched by Name and type rather than by position, and
            // unmatched ones are ignored.
            foreach (DisplayComponent component in Components)
            {
                res = formatter.Deserialize(str);
                if (res is DisplayComponent)
                {
                    DisplayComponent desComponent = res as DisplayComponent;
                    DisplayComponent comp = Components.Find(delegate(DisplayComponent item) { return item.Name.Equals(desComponent.Name) && item.GetType() == desComponent.GetType(); });
                    if (comp != null)
                    {
                        // Twice, so that values a later setter resets (a Scope's limits, by its Units) stand.
                        Helper.CopyPropertyValues(desComponent, comp);
                        Helper.CopyPropertyValues(desComponent, comp);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Load the non-static property settings of components.
        /// </summary>
        /// <param name="filePath">The path and file name to read the settings from.</param>
        /// <returns>False if the template is incorrect for these settings.</returns>
        public bool LoadConfiguration(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentException("Invalid configuration filename specified.");
            }

            FileStream stream = null;
            try
            {
                // Opened with FileMode.Open, so the file must already exist; the check above
                // throws first when it does not.
                stream = new FileStream(filePath, FileMode.Open);
                return this.LoadConfiguration(stream);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Serialize the Template class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Helper.SerializeObject(this, info);
        }

        #endregion Public Methods.

        /// <summary>
        /// The same list instance is passed to every component.
        /// </summary>
        public void SetChannelList(List<Channel> clist)
        {
            foreach (DisplayComponent comp in this.Components)
            {
                comp.SetChannelList(clist);
            }
        }
    }
}
