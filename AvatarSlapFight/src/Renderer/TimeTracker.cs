using System;
using Microsoft.Xna.Framework;

namespace Renderer
{
    /// <summary>
    /// The frame's timing, handed to every Update, Draw and HandleInput. Game1 makes one each frame
    /// from XNA's GameTime.
    /// </summary>
    public class TimeTracker
    {
        private GameTime m_gameTime;

        public TimeTracker(GameTime gameTime)
        {
            m_gameTime = gameTime;
        }

        /// <summary>
        /// The wrapped XNA GameTime of this frame.
        /// </summary>
        public GameTime GameTime
        {
            get { return m_gameTime; }
        }

        /// <summary>
        /// Seconds elapsed this frame, for per-second rates.
        /// </summary>
        public float FractionOfSecond
        {
            get { return (float)m_gameTime.ElapsedGameTime.TotalSeconds; }
        }

        /// <summary>
        /// Milliseconds elapsed this frame, rounded to the nearest whole millisecond.
        /// </summary>
        public int ElapsedMilli
        {
            get { return (int)Math.Round(m_gameTime.ElapsedGameTime.TotalMilliseconds); }
        }
    }
}
