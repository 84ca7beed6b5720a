// Stand-in for SeeSharp's Xna.Video.VideoPlayer (a DirectShow video player): it decodes nothing.
// It "loads" the given number of blank frames, two thirds before playing and the rest while playing,
// shows the frame it is given, and stops after the last one.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SeeSharp.Xna.Video
{
    public class VideoPlayer
    {
        int frames;

        public VideoState CurrentState { get; set; }
        public int CurrentTexture { get; private set; }
        public int LoadedTexture { get; private set; }
        public Texture2D OutputFrame { get; private set; }

        public VideoPlayer(string file, GraphicsDevice graphicsDevice, int frames)
        {
            this.frames = frames;
            OutputFrame = new Texture2D(graphicsDevice, 16, 9);
            Color[] black = new Color[16 * 9];
            for (int i = 0; i < black.Length; i++)
                black[i] = Color.Black;
            OutputFrame.SetData(black);
            CurrentState = VideoState.Playing;
        }

        public void Play()
        {
            CurrentState = VideoState.Playing;
            LoadedTexture = frames * 2 / 3;
        }

        public void Update(float elapsed, int frame)
        {
            if (CurrentState == VideoState.Stopped)
                return;
            LoadedTexture = frames;
            // A frame before the one shown means the clock it follows has run out and begun again.
            if (frame >= frames - 1 || frame < CurrentTexture)
                CurrentState = VideoState.Stopped;
            CurrentTexture = MathHelper.Clamp(frame, 0, frames - 1);
        }

        public void Clear()
        {
            CurrentState = VideoState.Stopped;
            OutputFrame.Dispose();
        }
    }
}
