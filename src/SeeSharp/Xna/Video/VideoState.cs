/*
 * Playback state of a video: playing, paused or stopped; Playing is the default.
 */
namespace SeeSharp.Xna.Video
{
    public enum VideoState
    {
        Playing,
        Paused,
        Stopped
    }
}
