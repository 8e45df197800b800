/*
 * Wires the sixteen LED elements of the fascia into lookup arrays and tracks which of them belong
 * to two selection groups. The constructor finds each LED by name, numbers it and hooks its click.
 * Selection can then change either through SelectLED from code or through mouse clicks in
 * led_Clicked. Both paths edit the same two lists in SelectedCollection. Clicks keep an LED in at
 * most one group, while SelectLED handles each group on its own.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxtaVik
{
    public partial class LCDDashFascia : UserControl
    {
        /// <summary>
        /// Indexed by ID minus one; a slot stays null when no element named LED{ID} is found.
        /// </summary>
        public readonly RGBMultiColorLED[] LedCollection = new RGBMultiColorLED[16];
        /// <summary>
        /// Holds IDs 4 to 13 in order, filled from LedCollection indices 3 to 12.
        /// </summary>
        public readonly RGBMultiColorLED[] ShiftLightCollection = new RGBMultiColorLED[10];
        /// <summary>
        /// Two groups: index 0 is fed by left clicks, index 1 by right clicks.
        /// </summary>
        public readonly List<RGBMultiColorLED>[] SelectedCollection = new List<RGBMultiColorLED>[] { new List<RGBMultiColorLED>(), new List<RGBMultiColorLED>() };

        public LCDDashFascia()
        {
            this.InitializeComponent();

            for (int i = 0; i < this.LedCollection.Length; ++i)
            {
                int id = i + 1;
                object elem = this.FindName(string.Format("LED{0}", id));

                if (elem != null && elem is RGBMultiColorLED)
                {
                    RGBMultiColorLED led = elem as RGBMultiColorLED;
                    led.ID = id;

                    this.LedCollection[i] = led;
                    // For example, i = 3 gives ID 4 at shift slot 0, and i = 12 gives ID 13 at
                    // slot 9.
                    if (i >= 3 && i <= 12)
                    {
                        this.ShiftLightCollection[i - 3] = led;
                    }

                    led.Clicked += this.led_Clicked;
                }
            }
        }

        /// <summary>
        /// Adds or removes the LED with a 1-based ID in one group; repeating a request changes
        /// nothing, so a group list never holds the same LED twice.
        /// </summary>
        public void SelectLED(int ID, int group, bool select)
        {
            int index = ID - 1;
            if (index < 0 || index >= this.LedCollection.Length)
            {
                throw new ArgumentOutOfRangeException("ID");
            }

            if (group < 0 || group >= this.SelectedCollection.Length)
            {
                throw new ArgumentOutOfRangeException("group");
            }

            RGBMultiColorLED led = this.LedCollection[index];

            if (this.SelectedCollection[group].Contains(led) == true && select == false)
            {
                this.SelectedCollection[group].Remove(led);
                return;
            }

            if (this.SelectedCollection[group].Contains(led) == false && select == true)
            {
                this.SelectedCollection[group].Add(led);
            }
        }

        private void led_Clicked(object sender, MouseButtonEventArgs e)
        {
            RGBMultiColorLED led = sender as RGBMultiColorLED;

            // A click on an LED already in either group only removes it; otherwise it joins group
            // 0, so a second left click clears it again.
            if (e.ChangedButton == MouseButton.Left)
            {
                if (this.SelectedCollection[0].Contains(led) == true)
                {
                    this.SelectedCollection[0].Remove(led);
                    return;
                }

                if (this.SelectedCollection[1].Contains(led) == true)
                {
                    this.SelectedCollection[1].Remove(led);
                    return;
                }

                this.SelectedCollection[0].Add(led);
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                if (this.SelectedCollection[1].Contains(led) == true)
                {
                    this.SelectedCollection[1].Remove(led);
                    return;
                }

                if (this.SelectedCollection[0].Contains(led) == true)
                {
                    this.SelectedCollection[0].Remove(led);
                    return;
                }

                this.SelectedCollection[1].Add(led);
            }
        }
    }
}
