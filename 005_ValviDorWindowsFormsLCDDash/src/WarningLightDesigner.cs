/*
 * Lets the user design an LED alarm on a hosted WPF fascia. The color and mode combo boxes are
 * bound to myAlarm, and the fascia keeps two selected collections: index 0 holds normal LEDs and
 * index 1 holds alternate LEDs. ShowLEDSelection sets each LED's color and power from those
 * collections and the mode, and in non-solid modes a timer toggles power every tick. SetLEDs
 * copies myAlarm.LEDs into the selections, and GetLEDs copies the selections back, so myAlarm's
 * LED lists reflect the UI only after GetLEDs runs.
 */
namespace ValviDor.Windows.Forms.LCDDash {
  using IxtaVik;
  using System;
  using System.Diagnostics;
  using System.Windows.Controls;
  using System.Windows.Forms.Integration;
  using System.Windows.Input;
  using System.Windows.Media;
  using ValviDor.Drawing;

  using Drawing = System.Drawing;

  /// <summary>
  /// User control used to design an alarm layout for an LED control
  /// </summary>
  public class WarningLightDesigner : System.Windows.Forms.UserControl {
    #region Fields (5) 

    /// <summary>
    /// Timer interval in milliseconds; a full on-off flash cycle takes two ticks, 600 ms.
    /// </summary>
    private const int FLASH_TIME = 300;
    /// <summary>
    /// Contains the designed alarm layout
    /// </summary>
    public readonly Alarm myAlarm = new Alarm();

    /// <summary>
    /// The current flash phase: normal LEDs take this value, and alternate LEDs in Alternating mode
    /// take its opposite.
    /// </summary>
    bool _power = false;
    /// <summary>
    /// A Windows Forms timer raises Tick on the UI thread, so the tick handler can change LED power
    /// directly.
    /// </summary>
    System.Windows.Forms.Timer FlashTimer = new System.Windows.Forms.Timer();

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button uxClear;
    public System.Windows.Forms.Button uxCancel;
    public System.Windows.Forms.Button uxOK;
    private System.Windows.Forms.Label uxRightClickLabel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox uxLEDMode;
    private ElementHost uxLCDDash;
    private LCDDashFascia lcdDashFascia1;
    private ColorComboBox uxLEDColor;
    private System.Windows.Forms.Label uxAlternateLabel;
    private ColorComboBox uxAlternateLEDColor;

    #endregion Fields 

    #region Constructors (1) 

    public WarningLightDesigner() {
      this.InitializeComponent();
      this.Text = "LCD Warning LED Designer";

      // Set up a timer to flash the LEDs specified
      FlashTimer.Tick += FlashTimer_Tick;
      FlashTimer.Interval = FLASH_TIME;

      // Set up the color and mode choices
      object[] colors = new object[] {
        Drawing.Color.Red, Drawing.Color.Green, Drawing.Color.Blue,
        Drawing.Color.Yellow, Drawing.Color.Cyan, Drawing.Color.Magenta,
        ColorEx.Amber
      };
      
      // Both color boxes share one array of choices, and each binding keeps SelectedItem in step
      // with its alarm property.
      this.uxLEDColor.Items.AddRange(colors);
      this.uxLEDColor.DataBindings.Add("SelectedItem", myAlarm, "LEDColor");

      this.uxAlternateLEDColor.Items.AddRange(colors);
      this.uxAlternateLEDColor.DataBindings.Add("SelectedItem", myAlarm, "AlternateLEDColor");

      this.uxLEDMode.Items.AddRange(new object[] {
        WarningLEDMode.Solid,
        WarningLEDMode.Flashing,
        WarningLEDMode.Alternating
      });
      this.uxLEDMode.DataBindings.Add("SelectedItem", myAlarm, "LEDMode");

      // Add clicked event to all LEDs for display management
      foreach (RGBMultiColorLED led in this.lcdDashFascia1.LedCollection) {
        // Each click refreshes that LED's appearance from the fascia's current selections.
        led.Clicked += new MouseButtonEventHandler(led_Clicked);
      }
      
    }

    #endregion Constructors 

    #region Private Methods (6) 

    /// <summary>
    /// LED numbers are 1-based: ID 3 maps to LedCollection[2]. IDs outside 1..Length are ignored,
    /// and LEDs already selected are skipped. The existing selection is not cleared first, and list
    /// i goes to SelectedCollection[i].
    /// </summary>
    public void SetLEDs() {
      // Sets all the LEDS based on the ID given in myAlarm.LEDs; 
      for (int i = 0; i < myAlarm.LEDs.Length; i++) {
        foreach (int ledNum in myAlarm.LEDs[i]) {
          if (ledNum >= 1 && ledNum <= lcdDashFascia1.LedCollection.Length) {
            RGBMultiColorLED led = lcdDashFascia1.LedCollection[ledNum-1];
            if (!lcdDashFascia1.SelectedCollection[i].Contains(led)) {
              lcdDashFascia1.SelectedCollection[i].Add(led);
              ShowLEDSelection(led); // set the appearance
            }
          }
        }
      }
    }

    /// <summary>
    /// Replaces both of the alarm's lists with the IDs from the current selections.
    /// </summary>
    public void GetLEDs() {
      // Gets all the LEDS from the current UI settings and updates myAlarm.LEDs
      myAlarm.LEDs[0].Clear();
      myAlarm.LEDs[1].Clear();
      foreach (RGBMultiColorLED led in lcdDashFascia1.SelectedCollection[0]) {
        myAlarm.LEDs[0].Add(led.ID);
      }
      foreach (RGBMultiColorLED led in lcdDashFascia1.SelectedCollection[1]) {
        myAlarm.LEDs[1].Add(led.ID);
      }
    }

    /// <summary>
    /// When an LED is in both collections, the normal color wins. In Solid mode only normal LEDs
    /// are powered. In other modes, selected LEDs keep their power until the next timer tick sets
    /// it.
    /// </summary>
    private void ShowLEDSelection(RGBMultiColorLED led) {
      Debug.Assert(led != null, "ShowLEDSelection - LED is null");

      // Set the LED appearance based on the current selections

      // Highlight normal LEDs
      if (lcdDashFascia1.SelectedCollection[0].Contains(led)) {
        led.OnColor = ValviDor.Drawing.Integration.MediaColorTranslator.ToMedia(myAlarm.LEDColor);
      } 
      else if (lcdDashFascia1.SelectedCollection[1].Contains(led)) {
        led.OnColor = ValviDor.Drawing.Integration.MediaColorTranslator.ToMedia(myAlarm.AlternateLEDColor);
      }

      // If the LED is not specified for either type - hide it
      if (!lcdDashFascia1.SelectedCollection[0].Contains(led) && !lcdDashFascia1.SelectedCollection[1].Contains(led)) {
        led.Power = false;
      }

      // If we are displaying in solid mode, power up the normally selected LEDs
      if (myAlarm.LEDMode == WarningLEDMode.Solid) {
        led.Power = lcdDashFascia1.SelectedCollection[0].Contains(led);
      }
    }

    /// <summary>
    /// Example: when a tick sets _power to true, normal LEDs turn on and, in Alternating mode,
    /// alternate LEDs turn off; the next tick swaps them. In Flashing mode alternate LEDs stay off.
    /// </summary>
    void FlashTimer_Tick(object sender, EventArgs e) {
      // Toggle the current power state
      _power = !_power;

      // Apply new power state to normal LEDs
      foreach (RGBMultiColorLED led in lcdDashFascia1.SelectedCollection[0]) {
        led.Power = _power;
      }
      // Apply opposite power state to Alternating LEDs

      foreach (RGBMultiColorLED led in lcdDashFascia1.SelectedCollection[1]) {
        led.Power = (myAlarm.LEDMode == WarningLEDMode.Alternating) ? !_power : false;
      }
    }

    /// <summary>
    /// Called when an LED has been clicked - shows the LED selection
    /// </summary>
    void led_Clicked(object sender, MouseButtonEventArgs e) {
      RGBMultiColorLED led = sender as RGBMultiColorLED;
      Debug.Assert(led != null, "led_Clicked - LED is null");

      ShowLEDSelection(led);
    }

    /// <summary>
    /// Only normal LEDs are recolored; alternate LEDs keep their own color.
    /// </summary>
    private void uxLEDColor_SelectedIndexChanged(object sender, EventArgs e) {
      myAlarm.LEDColor = (Drawing.Color) this.uxLEDColor.SelectedItem;

      // Update all LEDs to use new selection
      foreach (RGBMultiColorLED led in lcdDashFascia1.SelectedCollection[0]) {
        led.OnColor = ValviDor.Drawing.Integration.MediaColorTranslator.ToMedia(myAlarm.LEDColor);
      }
    }

    /// <summary>
    /// Both selections are emptied and every LED is powered off; myAlarm.LEDs stays unchanged until
    /// GetLEDs runs.
    /// </summary>
    void uxClear_Click(object sender, EventArgs e) {
      lcdDashFascia1.SelectedCollection[0].Clear();
      lcdDashFascia1.SelectedCollection[1].Clear();

      foreach (RGBMultiColorLED led in lcdDashFascia1.LedCollection) {
        led.Power = false;
      }
    }

    /// <summary>
    /// The timer runs only for Flashing and Alternating modes.
    /// </summary>
    void uxLEDMode_SelectedIndexChanged(object sender, EventArgs e) {
      myAlarm.LEDMode = (WarningLEDMode) this.uxLEDMode.SelectedItem;

      // Enable the flashing timer if needed
      FlashTimer.Enabled = (myAlarm.LEDMode != WarningLEDMode.Solid);
      // The LEDs leave the phase the timer stopped in and take the new mode's states
      foreach (RGBMultiColorLED led in lcdDashFascia1.LedCollection) {
        ShowLEDSelection(led);
      }

      // Show the right click label only if the user is specifying alternating LEDs
      this.uxAlternateLabel.Visible = (myAlarm.LEDMode == WarningLEDMode.Alternating) ? true : false;
      this.uxAlternateLEDColor.Visible = (myAlarm.LEDMode == WarningLEDMode.Alternating) ? true : false;
      this.uxRightClickLabel.Visible = (myAlarm.LEDMode == WarningLEDMode.Alternating) ? true : false;
    }

    private void uxAlternateLEDColor_SelectedIndexChanged(object sender, EventArgs e) {
      myAlarm.AlternateLEDColor = (Drawing.Color)this.uxAlternateLEDColor.SelectedItem;

      // Update all Alternating LEDs to use new selection
      foreach (RGBMultiColorLED led in lcdDashFascia1.SelectedCollection[1]) {
        led.OnColor = ValviDor.Drawing.Integration.MediaColorTranslator.ToMedia(myAlarm.AlternateLEDColor);
      }
    }

    #endregion Private Methods 

    #region Component Designer generated code

    /// <summary>
    /// FlashTimer is not in components, so it is disposed here, which also stops further ticks.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      if (disposing) {
        FlashTimer.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The ElementHost hosts the WPF fascia. The alternate-color controls start hidden to match a
    /// non-Alternating mode, and when this control sits on a form, OK and Cancel close it through
    /// their DialogResult values.
    /// </summary>
    private void InitializeComponent() {
      this.uxClear = new System.Windows.Forms.Button();
      this.uxCancel = new System.Windows.Forms.Button();
      this.uxOK = new System.Windows.Forms.Button();
      this.uxRightClickLabel = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.uxLEDMode = new System.Windows.Forms.ComboBox();
      this.uxLCDDash = new ElementHost();
      this.lcdDashFascia1 = new LCDDashFascia();
      this.uxAlternateLabel = new System.Windows.Forms.Label();
      this.uxAlternateLEDColor = new ColorComboBox();
      this.uxLEDColor = new ColorComboBox();
      this.SuspendLayout();
      // 
      // uxClear
      // 
      this.uxClear.Location = new Drawing.Point(871, 367);
      this.uxClear.Name = "uxClear";
      this.uxClear.Size = new Drawing.Size(75, 23);
      this.uxClear.TabIndex = 22;
      this.uxClear.Text = "Clear LEDs";
      this.uxClear.UseVisualStyleBackColor = true;
      this.uxClear.Click += new EventHandler(this.uxClear_Click);
      // 
      // uxCancel
      // 
      this.uxCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.uxCancel.Location = new Drawing.Point(880, 532);
      this.uxCancel.Name = "uxCancel";
      this.uxCancel.Size = new Drawing.Size(75, 23);
      this.uxCancel.TabIndex = 21;
      this.uxCancel.Text = "Cancel";
      this.uxCancel.UseVisualStyleBackColor = true;
      // 
      // uxOK
      // 
      this.uxOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.uxOK.Location = new Drawing.Point(880, 503);
      this.uxOK.Name = "uxOK";
      this.uxOK.Size = new Drawing.Size(75, 23);
      this.uxOK.TabIndex = 20;
      this.uxOK.Text = "OK";
      this.uxOK.UseVisualStyleBackColor = true;
      // 
      // uxRightClickLabel
      // 
      this.uxRightClickLabel.AutoSize = true;
      this.uxRightClickLabel.Location = new Drawing.Point(259, 30);
      this.uxRightClickLabel.Name = "uxRightClickLabel";
      this.uxRightClickLabel.Size = new Drawing.Size(348, 13);
      this.uxRightClickLabel.TabIndex = 19;
      this.uxRightClickLabel.Text = "Select or de-select alternating mode LEDs by right-clicking on the image.";
      this.uxRightClickLabel.Visible = false;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new Drawing.Point(303, 11);
      this.label3.Name = "label3";
      this.label3.Size = new Drawing.Size(261, 13);
      this.label3.TabIndex = 18;
      this.label3.Text = "Select or de-select LEDs by left-clicking on the image.";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new Drawing.Point(865, 283);
      this.label2.Name = "label2";
      this.label2.Size = new Drawing.Size(61, 13);
      this.label2.TabIndex = 17;
      this.label2.Text = "LED Mode:";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new Drawing.Point(865, 188);
      this.label1.Name = "label1";
      this.label1.Size = new Drawing.Size(58, 13);
      this.label1.TabIndex = 16;
      this.label1.Text = "LED Color:";
      // 
      // uxLEDMode
      // 
      this.uxLEDMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.uxLEDMode.FormattingEnabled = true;
      this.uxLEDMode.Location = new Drawing.Point(865, 301);
      this.uxLEDMode.Name = "uxLEDMode";
      this.uxLEDMode.Size = new Drawing.Size(86, 21);
      this.uxLEDMode.TabIndex = 15;
      this.uxLEDMode.SelectedIndexChanged += new EventHandler(this.uxLEDMode_SelectedIndexChanged);
      // 
      // uxLCDDash
      // 
      this.uxLCDDash.Location = new Drawing.Point(13, 51);
      this.uxLCDDash.Name = "uxLCDDash";
      this.uxLCDDash.Size = new Drawing.Size(840, 504);
      this.uxLCDDash.TabIndex = 14;
      this.uxLCDDash.Text = "elementHost1";
      this.uxLCDDash.Child = this.lcdDashFascia1;
      // 
      // uxAlternateLabel
      // 
      this.uxAlternateLabel.AutoSize = true;
      this.uxAlternateLabel.Location = new Drawing.Point(865, 235);
      this.uxAlternateLabel.Name = "uxAlternateLabel";
      this.uxAlternateLabel.Size = new Drawing.Size(103, 13);
      this.uxAlternateLabel.TabIndex = 24;
      this.uxAlternateLabel.Text = "Alternate LED Color:";
      // 
      // uxAlternateLEDColor
      // 
      this.uxAlternateLEDColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.uxAlternateLEDColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.uxAlternateLEDColor.FormattingEnabled = true;
      this.uxAlternateLEDColor.Location = new Drawing.Point(865, 253);
      this.uxAlternateLEDColor.Name = "uxAlternateLEDColor";
      this.uxAlternateLEDColor.Size = new Drawing.Size(86, 21);
      this.uxAlternateLEDColor.TabIndex = 25;
      this.uxAlternateLEDColor.SelectedIndexChanged += new EventHandler(this.uxAlternateLEDColor_SelectedIndexChanged);
      // 
      // uxLEDColor
      // 
      this.uxLEDColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.uxLEDColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.uxLEDColor.FormattingEnabled = true;
      this.uxLEDColor.Location = new Drawing.Point(865, 204);
      this.uxLEDColor.Name = "uxLEDColor";
      this.uxLEDColor.Size = new Drawing.Size(86, 21);
      this.uxLEDColor.TabIndex = 23;
      this.uxLEDColor.SelectedIndexChanged += new EventHandler(this.uxLEDColor_SelectedIndexChanged);
      // 
      // WarningLightDesigner
      // 
      this.AutoScaleDimensions = new Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.uxAlternateLEDColor);
      this.Controls.Add(this.uxAlternateLabel);
      this.Controls.Add(this.uxLEDColor);
      this.Controls.Add(this.uxClear);
      this.Controls.Add(this.uxCancel);
      this.Controls.Add(this.uxOK);
      this.Controls.Add(this.uxRightClickLabel);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.uxLEDMode);
      this.Controls.Add(this.uxLCDDash);
      this.MinimumSize = new Drawing.Size(980, 568);
      this.Name = "WarningLightDesigner";
      this.Size = new Drawing.Size(980, 568);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
