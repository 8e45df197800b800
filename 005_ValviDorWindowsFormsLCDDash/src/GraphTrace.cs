/*
 * A graph plot variant that starts at zero with a red line on a black background, hides its text
 * color, title and background color from the property grid, and leaves the channel as its editable
 * data setting.
 */
namespace ValviDor.Windows.Forms.LCDDash {
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Design;
  using System.Runtime.Serialization;

  /// <summary>
  /// Graph Trace
  /// </summary>
  [Serializable]
  public class GraphTrace : GraphPlot {
    #region Public Constructors

    /// <summary>
    /// ImagePath goes straight to the base constructor; only the starting value and the two colors
    /// are set here.
    /// </summary>
    public GraphTrace(string ImagePath)
      : base(ImagePath) {
      this.Value = 0;
      this.LineColor = Color.Red;
      this.BackColor = System.Drawing.Color.Black;
    }

    /// <summary>
    /// Deserialization constructor; field restoring is left entirely to the base class.
    /// </summary>
    protected GraphTrace(SerializationInfo info, StreamingContext context)
      : base(info, context) { }

    #endregion Public Constructors

    #region Public Properties

    [Category("Appearance")]
    [DisplayName("Text Color")]
    [Description("The text color of the digital value.")]
    [Editor(typeof(ColorSubsetEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof(ColorListConverter))]
    [Browsable(false)]
    public override string TextColor { get; set; }

    /// <summary>
    /// The name to use as a label
    /// </summary>
    [Category("Appearance")]
    [DisplayName("Title")]
    [Description("The title for this graph plot.")]
    [Browsable(false)]
    public override string Label { get; set; }

    /// <summary>
    /// Overriding with an auto-property gives this class its own storage, so reads through the base
    /// type return the value set here, starting as black from the constructor.
    /// </summary>
    [Category("Appearance")]
    [DisplayName("BackColor")]
    [Description("The background color of the graph plot.")]
    [Editor(typeof(ColorDialogEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof(ColorDialogConverter))]
    [Browsable(false)]
    public override Color BackColor { get; set; }

    /// <summary>
    /// The type converter supplies the channel choices in the property grid; the value itself is
    /// stored by the base class.
    /// </summary>
    [Category("Data")]
    [Description("The channel connected to this graph.")]
    [TypeConverter(typeof(ChannelListConverter))]
    public override string Channel {
      get { return base.Channel; }
      set {
        base.Channel = value;
        Channel ch = ChannelList.Find(
          delegate(Channel item) { return item.Name.Equals(value); });
      } // set
    }

    #endregion Public Properties
  }
}
