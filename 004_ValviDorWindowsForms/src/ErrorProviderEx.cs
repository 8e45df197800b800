/*
 * An ErrorProvider that also keeps Count, the number of controls whose error text it has set to a
 * non-empty value; Clear resets the count to zero.
 */
using System;
using System.Windows.Forms;

namespace ValviDor.Windows.Forms
{
    public class ErrorProviderEx : ErrorProvider
    {
        // how many error texts are set
        private int _count;

        public ErrorProviderEx()
        {
            _count = 0;
        }

        public void Clear()
        {
            _count = 0;
            base.Clear();
        }

        public void SetError(Control control, string value)
        {
            if (control == null)
                throw new ArgumentNullException();

            // The count changes only on a transition: going from no text to text adds one, going
            // from text to none subtracts one, and replacing one message with another leaves it
            // unchanged.
            if (string.IsNullOrEmpty(this.GetError(control)))
            {
                // if error not set, and setting new value
                if (string.IsNullOrEmpty(value) == false)
                    _count++;
            }
            else
            {
                if (string.IsNullOrEmpty(value))
                    _count--;
            }
            base.SetError(control, value);
        }

        public int Count { get { return _count; } }
    }
}
