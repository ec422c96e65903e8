/*
 * Event arguments holding an integer From and To pair; without constructor arguments, both stay
 * zero.
 */
using System;

namespace Zalraria.Controls
{
    public class FrameSegmentEventArgs : EventArgs
    {
        public int From { get; set; }
        public int To { get; set; }

        public FrameSegmentEventArgs() { }

        public FrameSegmentEventArgs(int from, int to)
        {
            From = from;
            To = to;
        }
    }
}
