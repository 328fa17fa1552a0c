using Renderer;
using Microsoft.Xna.Framework;

namespace Menu
{
    /// <summary>
    /// Base class for any part of the menu. Defines a draw and update fucntion.
    /// </summary>
    public abstract class MenuItem
    {
        /// <summary>
        /// Gets the size of the menu item.
        /// </summary>
        public Vector2 Size { get { return m_size; } }
        protected Vector2 m_size;
        protected Screens.GameScreen m_screen;
        /// <summary>
        /// Each item reads controller state here once per frame, using the frame's elapsed time.
        /// </summary>
        public abstract void HandleInput(TimeTracker gameTime);

        /// <summary>
        /// Draws the label if it's visible.
        /// </summary>
        public virtual void Draw()
        {

        }

        public virtual void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        protected MenuItem()
        {
        }

        public MenuItem( Screens.GameScreen screen)
        {
           
            // Subclasses act through this screen, for example its World or its manual rotate and
            // scale.
            m_screen = screen;
            
        }
    }
}
