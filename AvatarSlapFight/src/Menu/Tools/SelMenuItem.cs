/*
 * Base for selectable menu rows. Each row handles its own input and drawing, reports a Height that
 * containers use for stacking, and exchanges the IsInside, MoveUp and MoveDown flags with its
 * container to pass focus between rows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    public abstract class SelMenuItem
    {
        public abstract void HandleInput(TimeTracker gameTime);
        public abstract void Draw(TimeTracker gameTime, Vector2 pos);

        public float Height
        {
            get;
            set;
        }

        public bool MoveUp
        {
            get;
            set;
        }

        public bool MoveDown
        {
            get;
            set;
        }

        public bool IsInside
        {
            get;
            set;
        }
    }
}
