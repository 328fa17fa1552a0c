namespace Renderer
{
    /// <summary>
    /// A full-screen game state. Constructing one pushes it onto ScreenStorage, so
    /// 'new AboutScreen();' is enough to show a screen; it leaves again with ScreenStorage.PopScreen.
    /// Only the top screen takes input, updates and draws.
    /// </summary>
    public abstract class Screen
    {
        /// <summary>
        /// The three flags are kept for the callers' signature; every screen passes false and
        /// none of them changes how the stack treats the screen.
        /// </summary>
        protected Screen(bool flag0, bool flag1, bool flag2)
        {
            ScreenStorage.PushScreen(this);
        }

        public abstract void Draw(TimeTracker gameTime);

        public abstract void Update(TimeTracker gameTime);

        public abstract void HandleInput(TimeTracker gameTime);

        /// <summary>
        /// Called when the screen above this one is popped, with the string given to PopScreen.
        /// </summary>
        public virtual void OnRegainFocus(string applicatorInfo)
        {
        }
    }
}
