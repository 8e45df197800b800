using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// Settings for one alarm: the colours and mode of the warning LEDs linked to it. Setters raise
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class Alarm : INotifyPropertyChanged
    {
        #region private fields
        private Color _primaryLEDColor;
        private Color _alternateLEDColor;

        private WarningLEDMode _ledMode;
        #endregion

        /// <summary>
        /// Property notification event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The LEDs in the warning display
        /// </summary>
        public readonly List<int>[] LEDs =
        {
            new List<int>(),
            new List<int>()
        };

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Alarm()
        {
            _primaryLEDColor = Color.Red;
            // Both colours start red, so a flashing alarm keeps red as its alternate colour until
            // AlternateLEDColor is set.
            _alternateLEDColor = Color.Red;
            _ledMode = WarningLEDMode.Solid;
        }

        /// <summary>
        /// The color of all LEDs which are linked to this warning.
        /// </summary>
        public Color LEDColor
        {
            get { return _primaryLEDColor; }
            set
            {
                // Setting the current value again raises no notification, so listeners are not
                // called when nothing changed.
                if (!_primaryLEDColor.Equals(value))
                {
                    _primaryLEDColor = value;
                    OnPropertyChanged("LEDColor");
                }
            }
        }

        /// <summary>
        /// The alternate color of all LEDs which are linked to this warning. Used for
        /// blinking LEDs when the warning is a FLASHING or UNI_FLASHING warning.
        /// </summary>
        public Color AlternateLEDColor
        {
            get { return _alternateLEDColor; }
            set
            {
                if (!_alternateLEDColor.Equals(value))
                {
                    _alternateLEDColor = value;
                    OnPropertyChanged("AlternateLEDColor");
                }
            }
        }

        /// <summary>
        /// The mode for the warning.
        /// </summary>
        public WarningLEDMode LEDMode
        {
            get { return _ledMode; }
            set
            {
                if (!_ledMode.Equals(value))
                {
                    _ledMode = value;
                    OnPropertyChanged("LEDMode");
                }
            }
        }

        /// <summary>
        /// Raises property change notification.
        /// </summary>
        /// <param name="name">The name of the changed property.</param>
        protected void OnPropertyChanged(string name)
        {
            // Copy the handler first so that a subscriber removed between the null test and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
