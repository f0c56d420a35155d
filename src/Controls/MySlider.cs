using System;
using System.Windows.Forms;

namespace Controls
{
    /// <summary>
    /// The slider inside MyTrackbar. Unlike TrackBar, a Value outside Minimum..Maximum is pinned
    /// to the nearer end instead of throwing, so the step buttons can run past either end.
    /// </summary>
    public class MySlider : System.Windows.Forms.TrackBar
    {
        public MySlider()
        {
            this.AutoSize = false;
            this.TickStyle = TickStyle.None;
        }

        public new int Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = Math.Max(Minimum, Math.Min(Maximum, value));
            }
        }
    }
}
