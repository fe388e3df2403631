// Stand-in for the annotation application's remoting contract, which IPC_Client calls over the
// ipc://DORMETRO_Annotator_Ch channel. The annotation application serves RemoteObject; it can't be
// had here.
using System;

namespace IPC
{
    public class RemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// The pens that are down in one receiver report, in screen coordinates.
        /// </summary>
        public virtual void MultiPenData(MultiPenData[] multiPenData)
        {
            // The annotation application draws or erases these points; there is nothing to do here.
        }
    }

    [Serializable]
    public class MultiPenData
    {
        public int pen_number;
        public double x;
        public double y;
        /// <summary>
        /// True to draw, false to erase.
        /// </summary>
        public bool draw_or_clean;
    }
}
