// Stand-in for XNA's touch panel (Microsoft.Xna.Framework.Input.Touch): it keeps the gestures the
// host's typed flicks queue, for the kinds the app enabled, and hands them out in order.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public Vector2(float x, float y) { X = x; Y = y; }
        public float X;
        public float Y;
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    [System.Flags]
    public enum GestureType { None = 0, Tap = 1, Flick = 128 }

    public struct GestureSample
    {
        internal GestureSample(GestureType type, Vector2 delta) { GestureType = type; Delta = delta; }
        public GestureType GestureType { get; private set; }
        public Vector2 Delta { get; private set; }
    }

    public static class TouchPanel
    {
        static readonly Queue<GestureSample> gestures = new Queue<GestureSample>();

        public static GestureType EnabledGestures { get; set; }
        public static bool IsGestureAvailable { get { return gestures.Count > 0; } }
        public static GestureSample ReadGesture() { return gestures.Dequeue(); }

        internal static void Queue(GestureType type, Vector2 delta)
        {
            if ((EnabledGestures & type) != 0)
            {
                gestures.Enqueue(new GestureSample(type, delta));
            }
        }
    }
}
