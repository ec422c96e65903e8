/*
 * Event arguments holding a float From and To pair, like FrameSegmentEventArgs; without
 * constructor arguments, both stay zero.
 */
using System;

namespace Zalraria.Controls
{
    public class ProgressSegmentEventArgs : EventArgs
    {
        public float From { get; set; }
        public float To { get; set; }

        public ProgressSegmentEventArgs() { }

        public ProgressSegmentEventArgs(float from, float to)
        {
            From = from;
            To = to;
        }
    }
}
