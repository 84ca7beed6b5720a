/*
 * A Cube that counts down from five seconds and explodes once, playing its sound effect when sound
 * is enabled. Callers read Exploded and Timer to react.
 */
namespace Cubicity
{
    using Microsoft.Xna.Framework;

    internal class Bomb : Cube
    {
        private const float timeToExplode = 5f;
        private bool exploded;
        private float timer = timeToExplode;

        public bool Exploded
        {
            get
            {
                return exploded;
            }
        }

        /// <summary>
        /// Must be assigned before the bomb explodes with SFX enabled, because Explode plays it
        /// directly.
        /// </summary>
        public Microsoft.Xna.Framework.Audio.SoundEffectInstance soundEffect;
        public float Timer
        {
            get
            {
                return timer;
            }
        }

        public override void Update(float timeDelta)
        {
            // The countdown stops at 0.9 rather than zero, so with the timer starting at 5 the
            // explosion fires after about 4.1 seconds of updates. Explode is then called on every
            // later frame, but its guard makes it take effect once.
            if (timer <= 0.9f)
            {
                Explode();
            }
            else
            {
                timer -= timeDelta;
            }

            base.Update(timeDelta);
        }

        public void Explode()
        {
            if (!exploded)
            {
                exploded = true;
                if (BaseGame.EnableSFX)
                {
                    soundEffect.Play();
                }
            }
        }
    }
}
