// Stand-in for the FingerGestures swipe library: the gesture it hands to OnSwipe. The game's start
// makes one for each typed swipe.
using UnityEngine;

public class SwipeGesture
{
    public Vector2 Move;
    public float Velocity;
}
