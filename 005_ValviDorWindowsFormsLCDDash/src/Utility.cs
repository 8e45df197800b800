using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// Offers the distinct channel units of the edited DisplayComponent as a drop-down list in the
    /// property grid.
    /// </summary>
    class UnitsListConverter : StringConverter
    {
        /// <summary>
        /// Return true to show a list to select from.
        /// </summary>
        /// <param name="context">Describes the context of this converter.</param>
        /// <returns>bool</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            
            return true;
        }
        /// <summary>
        /// Return true to limit entries to those on the list.
        /// </summary>
        /// <param name="context">Describes the context of this converter.</param>
        /// <returns>bool</returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {

            
            // Exclusive, so the grid accepts only a unit present in the list.
            return true;
        }
        /// <summary>
        /// Return the standard values - in this case, the distinct units of the component's channels.
        /// </summary>
        /// <param name="context">Describes the context of this converter.</param>
        /// <returns>The list of units.</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Without a DisplayComponent instance, such as with no designer context, the base
            // converter's values are returned.
            if (context != null && context.Instance is DisplayComponent)
            {
                DisplayComponent component = context.Instance as DisplayComponent;
                if (component != null)
                {
                    // pull a list of all channel UNIT values from the ChannelList
                    List<String> units = new List<string>();
                    // Empty or null units and the "LPT" unit are skipped, so they never appear as
                    // choices.
                    IEnumerable<String> channelUnits = (from c in component.ChannelList
                                                 where !string.IsNullOrEmpty(c.Units) && !c.Units.Equals("LPT")
                                                 select c.Units);
                    // Distinct keeps the first occurrence of each unit, so the list follows
                    // channel order.
                    units.AddRange(channelUnits.ToList().Distinct()); //remove dupes
                    return new StandardValuesCollection(units);
                }

            }
            return base.GetStandardValues(context);
        }
    }

    /// <summary>
    /// Struct used to emulate an enumeration for the WarningLEDMode.
    /// </summary>
    public struct WarningLEDMode
    {
        /// <summary>
        /// These static fields are not readonly, so assigning to them changes the shared mode for
        /// every caller.
        /// </summary>
        public static WarningLEDMode Off = new WarningLEDMode("Off", 0);
        public static WarningLEDMode Solid = new WarningLEDMode("Solid", 1);
        public static WarningLEDMode Flashing = new WarningLEDMode("Flashing", 2);
        public static WarningLEDMode Alternating = new WarningLEDMode("Alternating", 3);

        private int _Index;
        private string _Name;

        /// <summary>
        /// The index alone defines equality and the hash, so two modes with the same index but
        /// different names compare equal.
        /// </summary>
        public WarningLEDMode(string Name, int Index)
        {
            _Name = Name;
            _Index = Index;
        }

        public static bool operator ==(WarningLEDMode m1, WarningLEDMode m2)
        {
            return m1.Equals(m2);
        }

        public static bool operator !=(WarningLEDMode m1, WarningLEDMode m2)
        {
            return !m1.Equals(m2);
        }

        public override int GetHashCode()
        {
            return _Index;
        }

        public override bool Equals(object obj)
        {
            // A non-WarningLEDMode argument falls back to ValueType equality, which gives false
            // for a different type.
            if (obj is WarningLEDMode)
                return ((WarningLEDMode)obj)._Index == _Index;
            else
                return base.Equals(obj);
        }

        public override string ToString()
        {
            // A default-constructed instance has a null name, so ToString returns null while its
            // index of 0 still equals Off.
            return _Name;
        }
    }

}
