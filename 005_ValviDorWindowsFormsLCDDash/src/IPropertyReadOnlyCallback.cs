/*
 * Declares a one-method contract that reports whether a given PropertyDescriptor's property is
 * read-only.
 */
using System.Windows;
using System.ComponentModel;

namespace ValviDor.Windows.Forms.LCDDash
{
    public interface IPropertyReadOnlyCallback
    {
        bool IsReadOnly(PropertyDescriptor pd);
    }
}
