/*
 * Drives the shift lights of a hosted LCD dash fascia from a slider so rpm bands can be tried by
 * hand. A slider move scales its integer tick by Factor into CurVal. The CurVal setter pushes the
 * tick back to the slider, finds the first matching entry in Bands, then either lights bars
 * progressively or starts the flash timer. Last, it raises PropertyChanged so the bound text box
 * refreshes. SetChannel must be called first; the caller fills Bands and sets ProgressiveMode.
 */
#pragma warning disable 1591
namespace ValviDor.Windows.Forms.LCDDash
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using ValviDor.Drawing.Integration;

    /// <summary>
    /// converts value to a color and runs a test cycle on a generic shift light.
    /// </summary>
    public class ShiftLightTester : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// WinForms timer, so Tick runs on the UI thread; while a flashing band is active it flips
        /// every light's Power each 300 ms.
        /// </summary>
        readonly Timer FlashTimer = new Timer();
        private bool _power;
        private const int FLASH_TIME = 300;
        /// <summary>
        /// Value of one slider tick: the slider holds value / Factor as an integer, and the
        /// magnitude of Factor also sets the decimals shown.
        /// </summary>
        private double Factor;
        private double _CurVal;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private IxtaVik.LCDDashFascia lcdDashFascia1;
        private System.Windows.Forms.Label uxUnits;
        private System.Windows.Forms.TrackBar uxSliderRPM;
        public System.Windows.Forms.Button uxClose;
        private System.Windows.Forms.TextBox uxCurVal;
        private System.Windows.Forms.Label uxMinVal;
        private System.Windows.Forms.Label uxMaxVal;

        /// <summary>
        /// Intializes a new instance of the <see cref="ShiftLightTester"/> class.
        /// </summary>
        public ShiftLightTester()
        {
            this.InitializeComponent();
            this.Factor = 1;
            this.Text = "LCD Shift Light Test";
            this.FlashTimer.Tick += this.FlashTimer_Tick;
            FlashTimer.Interval = FLASH_TIME;
            // Formatting is enabled on the binding so Binding_Format decides how many decimals the
            // text box shows.
            this.uxCurVal.DataBindings.Add("Text", this, "CurVal", true, DataSourceUpdateMode.OnPropertyChanged)
                .Format += this.Binding_Format;
        }
        private void Binding_Format(object sender, ConvertEventArgs e)
        {
            if (e.DesiredType != typeof(string)) return;
            // Decimals are the truncated magnitude of log10(Factor). Factor 0.01 gives -2 and
            // {0:F2}, so 12.345 shows as 12.35; Factor 1 or 0.5 gives F0.
            string format = String.Format("{{0:F{0}}}", (int)Math.Abs(Math.Log10(this.Factor)));
            e.Value = String.Format(format, (double)e.Value);
        }
        void FlashTimer_Tick(object sender, EventArgs e)
        {
            this._power = !this._power;
            foreach (var colorBar in this.lcdDashFascia1.ShiftLightCollection)
                colorBar.Power = this._power;
        }
        /// <summary>
        /// Receives the slider tick rather than CurVal, so band limits must be in tick units; with
        /// no matching band the timer stops and every light goes dark.
        /// </summary>
        void SetRPM(int value)
        {
            RpmBand band = new RpmBand();
            if (this.FindBand(value, out band))
            {
                // A band may run downward (startRpm above endRpm); the lit test then flips to <=
                // so the lights fill as the value falls.
                bool isDecreasing = band.startRpm > band.endRpm;
                if (band.mode == ShiftLightMode.Progressive)
                {
                    // Stops any flashing left over from a previous band so the timer cannot
                    // overwrite the progressive Power values.
                    this.FlashTimer.Enabled = false;
                    // Progressive action. Turn on bar again and again
                    // only if value is major or equal to band
                    int stepsCount = this.lcdDashFascia1.ShiftLightCollection.Length;
                    if (ProgressiveMode == ProgressiveMode.LeftToRight)
                    {
                        // Each light covers an equal share of the band. With Span 2000 and 10
                        // lights, ledSpan is 200, so at startRpm + 500 lights 0 to 2 are on.
                        int ledSpan = Convert.ToInt32(Math.Round(((double)band.Span / (double)stepsCount)));
                        for (int i = 0; i < stepsCount; i++)
                        {
                            this.lcdDashFascia1.ShiftLightCollection[i].OnColor = MediaColorTranslator.ToMedia(band.color);
                            if (isDecreasing)
                                this.lcdDashFascia1.ShiftLightCollection[i].Power = (value <= (band.startRpm + (ledSpan * i)));
                            else
                                this.lcdDashFascia1.ShiftLightCollection[i].Power = (value >= (band.startRpm + (ledSpan * i)));
                        }
                    }
                    else if (this.ProgressiveMode == ProgressiveMode.OutsideToInside)
                    {
                        // Lights work in mirrored pairs i and stepsCount-1-i, so the span is split
                        // over half the count; with an odd count this loop never sets the middle
                        // light.
                        int ledSpan = Convert.ToInt32(Math.Round(((double)band.Span / ((double)stepsCount / 2.0))));
                        for (int i = 0; i < stepsCount / 2; i++)
                        {
                            this.lcdDashFascia1.ShiftLightCollection[i].OnColor = MediaColorTranslator.ToMedia(band.color);
                            this.lcdDashFascia1.ShiftLightCollection[stepsCount - 1 - i].OnColor = MediaColorTranslator.ToMedia(band.color);

                            if (isDecreasing)
                            {
                                this.lcdDashFascia1.ShiftLightCollection[i].Power =
                                        (value <= (band.startRpm + ledSpan * i));
                                this.lcdDashFascia1.ShiftLightCollection[stepsCount - 1 - i].Power =
                                        (value <= (band.startRpm + ledSpan * i));
                            }
                            else
                            {
                                this.lcdDashFascia1.ShiftLightCollection[i].Power =
                                        (value >= (band.startRpm + ledSpan * i));
                                this.lcdDashFascia1.ShiftLightCollection[stepsCount - 1 - i].Power =
                                        (value >= (band.startRpm + ledSpan * i));
                            }
                        }
                    }
                }
                else if (band.mode == ShiftLightMode.Flashing)
                {
                    // Simple flashing action. Start flashing timer.
                    foreach (var colorBar in this.lcdDashFascia1.ShiftLightCollection)
                        colorBar.OnColor = MediaColorTranslator.ToMedia(band.color);
                    // Only the colors are set here; Power is left to FlashTimer_Tick.
                    this.FlashTimer.Enabled = true;
                }
            }
            else
            {
                // Turn off all shift lights 
                // disable flashing timer
                this.FlashTimer.Enabled = false;
                foreach (var colorBar in this.lcdDashFascia1.ShiftLightCollection)
                    colorBar.Power = false;
            }
        }
        bool FindBand(int rpm, out RpmBand band)
        {
            // Bands are tried in list order and the first one whose range holds rpm wins. Both
            // ends are inclusive and either direction matches, so overlapping bands resolve to the
            // earlier one.
            foreach (RpmBand bnd in Bands)
            {
                if ((rpm >= bnd.startRpm && rpm <= bnd.endRpm) ||
                    (rpm >= bnd.endRpm && rpm <= bnd.startRpm))
                {
                    band = bnd;
                    return true;
                }
            }
            band = new RpmBand();
            return false;
        }
        /// <summary>
        /// Set the channel attributes.  Used instead of a constructor to work with the designer.
        /// </summary>
        /// <param name="units">units.</param>
        /// <param name="factor">conversion factor of the slider steps.</param>
        /// <param name="min">min.</param>
        /// <param name="max">max.</param>
        public void SetChannel(string units, double factor, double min, double max)
        {
            this.Factor = factor;
            this.uxUnits.Text = units;
            // The slider range is in ticks: min 0, max 8000 and factor 10 give 0 to 800.
            // Convert.ToInt32 rounds any non-integer quotient.
            this.uxSliderRPM.Maximum = Convert.ToInt32(max / factor);
            this.uxSliderRPM.Minimum = Convert.ToInt32(min / factor);
            this.uxSliderRPM.Value = Convert.ToInt32(min / factor);
            // Uses the same decimal rule as Binding_Format so the range labels match the text box.
            string format = String.Format("{{0:F{0}}}", (int)Math.Abs(Math.Log10(this.Factor)));
            this.uxMinVal.Text = String.Format(format, min);
            this.uxMaxVal.Text = String.Format(format, max);

        }
        public ProgressiveMode ProgressiveMode { get; set; }
        public readonly List<RpmBand> Bands = new List<RpmBand>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public double CurVal
        {
            get { return this._CurVal; }
            set
            {
                this._CurVal = value;
                // Converts back to a tick; the TrackBar throws if the result falls outside the
                // range SetChannel set.
                this.uxSliderRPM.Value = Convert.ToInt32(this._CurVal / this.Factor);
                this.SetRPM(this.uxSliderRPM.Value);
                // Copied to a local before the null check; it is raised last, so the bound text
                // box reads the updated value.
                var ev = PropertyChanged;
                if (ev != null)
                    ev(this, new System.ComponentModel.PropertyChangedEventArgs("CurVal"));
            }
        }
        private void uxSliderRPM_ValueChanged(object sender, EventArgs e)
        {
            this.CurVal = this.uxSliderRPM.Value * this.Factor;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // FlashTimer is not part of components, so it is disposed separately here.
            if (disposing)
            {
                FlashTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hosts the WPF fascia through ElementHost and wires the slider's ValueChanged; the
        /// default slider range of 0 to 11000 lasts until SetChannel replaces it.
        /// </summary>
        private void InitializeComponent()
        {
            this.uxUnits = new System.Windows.Forms.Label();
            this.uxSliderRPM = new System.Windows.Forms.TrackBar();
            this.uxClose = new System.Windows.Forms.Button();
            this.uxCurVal = new System.Windows.Forms.TextBox();
            this.uxMinVal = new System.Windows.Forms.Label();
            this.uxMaxVal = new System.Windows.Forms.Label();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.lcdDashFascia1 = new IxtaVik.LCDDashFascia();
            ((System.ComponentModel.ISupportInitialize)(this.uxSliderRPM)).BeginInit();
            this.SuspendLayout();
            // 
            // uxUnits
            // 
            this.uxUnits.AutoSize = true;
            this.uxUnits.Location = new System.Drawing.Point(10, 529);
            this.uxUnits.Name = "uxUnits";
            this.uxUnits.Size = new System.Drawing.Size(32, 13);
            this.uxUnits.TabIndex = 1;
            this.uxUnits.Text = "Rpm:";
            // 
            // uxSliderRPM
            // 
            this.uxSliderRPM.LargeChange = 100;
            this.uxSliderRPM.Location = new System.Drawing.Point(89, 523);
            this.uxSliderRPM.Maximum = 11000;
            this.uxSliderRPM.Name = "uxSliderRPM";
            this.uxSliderRPM.Size = new System.Drawing.Size(683, 45);
            this.uxSliderRPM.SmallChange = 10;
            this.uxSliderRPM.TabIndex = 3;
            this.uxSliderRPM.TickFrequency = 500;
            this.uxSliderRPM.TickStyle = System.Windows.Forms.TickStyle.None;
            this.uxSliderRPM.ValueChanged += new System.EventHandler(this.uxSliderRPM_ValueChanged);
            // 
            // uxClose
            // 
            this.uxClose.Location = new System.Drawing.Point(778, 545);
            this.uxClose.Name = "uxClose";
            this.uxClose.Size = new System.Drawing.Size(75, 23);
            this.uxClose.TabIndex = 4;
            this.uxClose.Text = "Close";
            this.uxClose.UseVisualStyleBackColor = true;
            // 
            // uxCurVal
            // 
            this.uxCurVal.Location = new System.Drawing.Point(13, 545);
            this.uxCurVal.Name = "uxCurVal";
            this.uxCurVal.Size = new System.Drawing.Size(70, 20);
            this.uxCurVal.TabIndex = 5;
            // 
            // uxMinVal
            // 
            this.uxMinVal.AutoSize = true;
            this.uxMinVal.Location = new System.Drawing.Point(101, 555);
            this.uxMinVal.Name = "uxMinVal";
            this.uxMinVal.Size = new System.Drawing.Size(35, 13);
            this.uxMinVal.TabIndex = 6;
            this.uxMinVal.Text = "label1";
            // 
            // uxMaxVal
            // 
            this.uxMaxVal.AutoSize = true;
            this.uxMaxVal.Location = new System.Drawing.Point(727, 555);
            this.uxMaxVal.Name = "uxMaxVal";
            this.uxMaxVal.Size = new System.Drawing.Size(35, 13);
            this.uxMaxVal.TabIndex = 7;
            this.uxMaxVal.Text = "label1";
            this.uxMaxVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // elementHost1
            // 
            this.elementHost1.Location = new System.Drawing.Point(13, 13);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(840, 504);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.lcdDashFascia1;
            // 
            // ShiftLightTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.uxMaxVal);
            this.Controls.Add(this.uxMinVal);
            this.Controls.Add(this.uxCurVal);
            this.Controls.Add(this.uxClose);
            this.Controls.Add(this.uxSliderRPM);
            this.Controls.Add(this.uxUnits);
            this.Controls.Add(this.elementHost1);
            this.MinimumSize = new System.Drawing.Size(877, 578);
            this.Name = "ShiftLightTester";
            this.Size = new System.Drawing.Size(877, 578);
            ((System.ComponentModel.ISupportInitialize)(this.uxSliderRPM)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
#pragma warning restore 1591
