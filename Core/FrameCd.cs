/*
 * True on frames whose frameCount leaves remainder step when divided by frame; for example, frame
 * 3 and step 1 give frames 1, 4, 7 and so on.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Core
{
    [System.Serializable]
    public struct FrameCd
    {
        public int frame;
        public int step;

        public FrameCd(int frame, int step)
        {
            this.frame = frame;
            this.step = step;
        }

        public FrameCd(int frame) : this(frame, 0)
        {
        }

        public bool cd => Time.frameCount % frame == step;
    }
}
