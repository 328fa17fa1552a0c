using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// One loaded texture. TextureContainer keeps one page per image file and shares it.
    /// </summary>
    public class SpritePage
    {
        private Texture2D m_diffuseTex;

        internal SpritePage(Texture2D texture)
        {
            m_diffuseTex = texture;
        }

        public Texture2D DiffuseTex
        {
            get { return m_diffuseTex; }
        }
    }
}
