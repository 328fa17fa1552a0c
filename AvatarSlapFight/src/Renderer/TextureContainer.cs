using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Loads images from Content/&lt;name&gt;.png (relative to the working directory) once each and
    /// hands out sprites, images and pages of them. SceneRenderer.Initialize gives it the
    /// GraphicsDevice.
    /// </summary>
    public static class TextureContainer
    {
        private static GraphicsDevice m_device;
        private static Dictionary<string, SpritePage> m_pages = new Dictionary<string, SpritePage>();

        internal static void Initialize(GraphicsDevice device)
        {
            if (m_device != device)
            {
                m_pages.Clear();
            }
            m_device = device;
        }

        /// <summary>
        /// The shared page of an image file, loaded on first use. Its pixels are stored with
        /// premultiplied alpha, as SpriteBatch's default blending expects.
        /// </summary>
        public static SpritePage GetPage(string name)
        {
            SpritePage page;
            if (!m_pages.TryGetValue(name, out page))
            {
                Texture2D tex;
                using (FileStream stream = File.OpenRead(Path.Combine("Content", name + ".png")))
                {
                    tex = Texture2D.FromStream(m_device, stream);
                }
                Color[] data = new Color[tex.Width * tex.Height];
                tex.GetData(data);
                bool changed = false;
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i].A != 255)
                    {
                        data[i] = Color.FromNonPremultiplied(data[i].R, data[i].G, data[i].B, data[i].A);
                        changed = true;
                    }
                }
                if (changed)
                {
                    tex.SetData(data);
                }
                page = new SpritePage(tex);
                m_pages.Add(name, page);
            }
            return page;
        }

        /// <summary>
        /// A new image covering the whole of the named texture.
        /// </summary>
        public static SpriteImage GetImage(string name)
        {
            SpritePage page = GetPage(name);
            return new SpriteImage(page, new Rectangle(0, 0, page.DiffuseTex.Width, page.DiffuseTex.Height));
        }

        /// <summary>
        /// A new sprite showing the whole texture, centred on position, drawn at layer minLayer
        /// (higher layers on top).
        /// </summary>
        public static SpriteInstance GetSprite(string name, Vector2 position = default(Vector2), float minLayer = 0)
        {
            return new SpriteInstance(GetImage(name), position, minLayer);
        }

        /// <summary>
        /// A new sprite showing sourceRect of the texture.
        /// </summary>
        public static SpriteInstance GetSprite(string name, Rectangle sourceRect, Vector2 position, float minLayer)
        {
            return new SpriteInstance(new SpriteImage(GetPage(name), sourceRect), position, minLayer);
        }
    }
}
