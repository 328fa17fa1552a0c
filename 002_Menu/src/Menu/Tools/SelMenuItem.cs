using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Menu.Tools
{
    /// <summary>
    /// Represents an item in a menu box.
    /// </summary>
    public abstract class SelMenuItem
    {
        /// <summary>
        /// Gets the height of this item.
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// Handles pressing buttons on controller for this item.
        /// </summary>
        /// <param name="gameTime"></param>
        public abstract void HandleInput(TimeTracker gameTime);

        /// <summary>
        /// Draws the item at the given position.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="pos"></param>
        public abstract void Draw(TimeTracker gameTime, Vector2 pos);
    }
}
