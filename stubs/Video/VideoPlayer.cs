// Stand-in for SeeSharp's Xna.Video.VideoPlayer (a DirectShow video player): it decodes nothing.
// It "loads" the given number of blank frames in the background, shows the frame it is given, and stops after the last.
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SeeSharp.Xna.Video
{
    public class VideoPlayer
    {
        int frames;
        volatile int loadedTexture;

        public VideoState CurrentState { get; set; }
        public int CurrentTexture { get; private set; }
        public int LoadedTexture { get { return loadedTexture; } }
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
            new Thread(LoadFrames) { IsBackground = true }.Start();
        }

        void LoadFrames()
        {
            while (loadedTexture < frames)
            {
                loadedTexture++;
                Thread.Sleep(1);
            }
        }

        public void Update(float elapsed, int frame)
        {
            if (CurrentState == VideoState.Stopped)
                return;
            CurrentTexture = MathHelper.Clamp(frame, 0, frames - 1);
            if (frame >= frames - 1)
                CurrentState = VideoState.Stopped;
        }

        public void Clear()
        {
            CurrentState = VideoState.Stopped;
            OutputFrame.Dispose();
        }
    }
}
