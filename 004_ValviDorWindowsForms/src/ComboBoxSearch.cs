using System;
using System.Windows.Forms;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// Typing jumps to the first item that starts with the keys typed so far; a pause of TIMEOUT
    /// milliseconds starts a new search.
    /// </summary>
    public class ComboBoxSearch : ComboBox
    {
        private Timer timer;
        private string searchText;
        private const int TIMEOUT = 1500;

        public ComboBoxSearch()
        {
            // create timer
            timer = new Timer();
            timer.Interval = TIMEOUT;           
            timer.Enabled = false;
            timer.Tick += new EventHandler(timer_Tick);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // reset search text
            searchText = string.Empty;
            timer.Stop();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Mono's ComboBox ignores Handled and jumps to the next item starting with the key, so
            // the base runs first and the search below has the last word.
            base.OnKeyPress(e);

            // add next character to search text
            if (!char.IsControl(e.KeyChar))
            {
                // add char to search text
                searchText += e.KeyChar.ToString();

                // Restarting the timer on every key press keeps the search text alive while the
                // user keeps typing.
                timer.Stop();

                int searchIndex = this.FindString(searchText);
                if (searchIndex > -1)
                    this.SelectedIndex = searchIndex;

                timer.Start();
                // Marking the key as handled stops the native combo box (Windows) from doing its
                // own single-character selection.
                e.Handled = true;
            }
        }
    }
}
