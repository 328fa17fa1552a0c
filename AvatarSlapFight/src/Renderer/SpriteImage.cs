using Microsoft.Xna.Framework;

namespace Renderer
{
    /// <summary>
    /// A rectangle of a page, in texels. Every sprite owns its image, so cropping or swapping the
    /// page of one sprite leaves the others alone. After changing it, the sprite's
    /// RecalcTexCoordinates picks the new rectangle up.
    /// </summary>
    public class SpriteImage
    {
        private SpritePage m_page;
        private float m_x, m_y, m_width, m_height;

        internal SpriteImage(SpritePage page, Rectangle region)
        {
            m_page = page;
            m_x = region.X;
            m_y = region.Y;
            m_width = region.Width;
            m_height = region.Height;
        }

        internal float X
        {
            get { return m_x; }
        }

        internal float Y
        {
            get { return m_y; }
        }

        internal float Width
        {
            get { return m_width; }
        }

        /// <summary>
        /// Height of the rectangle in texels, measured down from its top edge; lowering it crops
        /// the bottom of the image.
        /// </summary>
        public float Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public SpritePage GetSpritePage()
        {
            return m_page;
        }

        /// <summary>
        /// Moves the image onto another page, keeping the same part of it (a whole-page image
        /// shows the whole new page).
        /// </summary>
        public void SetSpritePage(SpritePage page)
        {
            if (m_page != null && page != null && m_page != page)
            {
                float sx = (float)page.DiffuseTex.Width / m_page.DiffuseTex.Width;
                float sy = (float)page.DiffuseTex.Height / m_page.DiffuseTex.Height;
                m_x *= sx;
                m_width *= sx;
                m_y *= sy;
                m_height *= sy;
            }
            m_page = page;
        }
    }
}
