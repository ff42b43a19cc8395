// Stand-in for Android.Content.PM: the screen orientations an activity can ask for, and the
// protection levels a declared permission can take.
namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9,
        FullSensor = 10,
        UserLandscape = 11,
        UserPortrait = 12,
        FullUser = 13,
        Locked = 14,
    }

    public enum Protection
    {
        Normal = 0,
        Dangerous = 1,
        Signature = 2,
        SignatureOrSystem = 3,
    }
}
