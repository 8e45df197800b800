using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Media;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// Bar display mode.
    /// </summary>
    public enum BarType
    {
        /// <summary>
        /// Horizontal rectangular bar.
        /// </summary>
        HRect = 0,
        /// <summary>
        /// Vertical rectangular bar.
        /// </summary>
        VRect = 1,
        /// <summary>
        /// Arc.
        /// </summary>
        Arc = 2
    }
    /// <summary>
    /// Shift light display mode.
    /// </summary>
    public enum ShiftLightMode
    {
        /// <summary>
        /// Lights achieve maximum brightness in sequence.
        /// </summary>
        Progressive = 0,
        /// <summary>
        /// Lights flash black/maximum brightness in sequence.
        /// </summary>
        Flashing = 1
    }
    /// <summary>
    /// Progressive display mode.
    /// </summary>
    public enum ProgressiveMode
    {
        /// <summary>
        /// Left-to-right, then right-to-left.
        /// </summary>
        LeftToRight = 0,
        /// <summary>
        /// Outside-to-inside, then inside-to-outside.
        /// </summary>
        OutsideToInside = 1
    }

    /// <summary>
    /// Common gauge contract; colors and bezel style are plain strings rather than color types.
    /// </summary>
    public interface IGauge
    {
        string BackgroundColor { get; set; }
        string BezelStyle { get; set; }
        string TextColor { get; set; }
        string Label { get; set; }
        /// <summary>
        /// Value is a float, so integer channel readings are held with float precision.
        /// </summary>
        float Value { get; set; }
        string Units { get; set; }
        string Channel { get; set; }
        bool Visible { get; set; }
    }

    /// <summary>
    /// Flags for which optional sections of the string array are required.
    /// </summary>
    [Flags]
    public enum AssetOptionFlags : ushort
    {
        /// <summary>
        /// Color.
        /// </summary>
        Color = 1,
        /// <summary>
        /// Pivot.
        /// </summary>
        Pivot = 2,
        /// <summary>
        /// Image.
        /// </summary>
        Image = 0x4
    }
}
