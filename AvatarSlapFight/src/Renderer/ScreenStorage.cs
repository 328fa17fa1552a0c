using System.Collections.Generic;

namespace Renderer
{
    /// <summary>
    /// The stack of screens. The top screen alone takes input, updates and draws; each call acts on
    /// whichever screen is on top at the time it is made, so a screen may push or pop screens
    /// from inside its own HandleInput or Update.
    /// </summary>
    public static class ScreenStorage
    {
        private static List<Screen> m_screens = new List<Screen>();

        /// <summary>
        /// Number of screens on the stack; the game ends when it reaches 0.
        /// </summary>
        public static int Count
        {
            get { return m_screens.Count; }
        }

        internal static void PushScreen(Screen screen)
        {
            m_screens.Add(screen);
        }

        /// <summary>
        /// Removes the top screen and tells the screen below, if any, that it has the focus again.
        /// </summary>
        public static void PopScreen(string info)
        {
            if (m_screens.Count == 0)
            {
                return;
            }
            m_screens.RemoveAt(m_screens.Count - 1);
            if (m_screens.Count > 0)
            {
                m_screens[m_screens.Count - 1].OnRegainFocus(info);
            }
        }

        /// <summary>
        /// Empties the stack without notifying any screen.
        /// </summary>
        public static void Clear()
        {
            m_screens.Clear();
        }

        public static void HandleInput(TimeTracker gameTime)
        {
            if (m_screens.Count > 0)
            {
                m_screens[m_screens.Count - 1].HandleInput(gameTime);
            }
        }

        public static void Update(TimeTracker gameTime)
        {
            if (m_screens.Count > 0)
            {
                m_screens[m_screens.Count - 1].Update(gameTime);
            }
        }

        public static void Draw(TimeTracker gameTime)
        {
            if (m_screens.Count > 0)
            {
                m_screens[m_screens.Count - 1].Draw(gameTime);
            }
        }
    }
}
