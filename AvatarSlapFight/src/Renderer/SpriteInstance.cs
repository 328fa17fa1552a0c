using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// A sprite in the layered 2D scene: Position is its centre in scene coordinates (origin at
    /// the screen's centre, y down), SurfaceScale its drawn size in pixels. Draw queues it on
    /// SceneRenderer at its layer for this frame.
    /// </summary>
    public class SpriteInstance
    {
        private SpriteImage m_image;
        private float m_layer;
        // Texture coordinates (left, top, right, bottom) as fractions of the page, from the image.
        private Vector4 m_texCoords;
        private float m_alpha;

        internal SpriteInstance(SpriteImage image, Vector2 position, float layer)
        {
            m_image = image;
            m_layer = layer;
            m_alpha = 1.0f;
            Position = position;
            SurfaceScale = new Vector2(image.Width, image.Height);
            Color = Color.White;
            RecalcTexCoordinates();
        }

        /// <summary>
        /// Centre of the sprite in scene coordinates.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// Drawn size in pixels; starts as the image's size.
        /// </summary>
        public Vector2 SurfaceScale { get; set; }

        /// <summary>
        /// Tint colour.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Opacity 0..1, applied on top of the colour.
        /// </summary>
        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        /// <summary>
        /// Marks a flat, unlit UI sprite; a sprite that is not flat is drawn shaded (darker), as the
        /// level grid does with the thumbnails that are not selected.
        /// </summary>
        public bool FlatColor { get; set; }

        /// <summary>
        /// Offset of the anchor point from the centre, in pixels: the anchor is placed on Position.
        /// (-75, 0) on a 150 wide sprite puts its left end on Position.
        /// </summary>
        public Vector2 Origin { get; set; }

        /// <summary>
        /// Scales the sprite to this width, keeping its aspect ratio.
        /// </summary>
        public float WidthScale
        {
            set
            {
                Vector2 size = SurfaceScale;
                SurfaceScale = size.X != 0 ? new Vector2(value, size.Y * value / size.X) : new Vector2(value, size.Y);
            }
        }

        public SpriteImage GetSpriteImage()
        {
            return m_image;
        }

        /// <summary>
        /// Takes over the image's current rectangle (after its Height was changed, say).
        /// </summary>
        public void RecalcTexCoordinates()
        {
            Texture2D tex = m_image.GetSpritePage().DiffuseTex;
            m_texCoords = new Vector4(m_image.X / tex.Width, m_image.Y / tex.Height,
                (m_image.X + m_image.Width) / tex.Width, (m_image.Y + m_image.Height) / tex.Height);
        }

        /// <summary>
        /// Queues the sprite for this frame's SceneRenderer.Render.
        /// </summary>
        public void Draw(TimeTracker gameTime)
        {
            Texture2D tex = m_image.GetSpritePage().DiffuseTex;
            Rectangle source = new Rectangle(
                (int)System.Math.Round(m_texCoords.X * tex.Width),
                (int)System.Math.Round(m_texCoords.Y * tex.Height),
                (int)System.Math.Round((m_texCoords.Z - m_texCoords.X) * tex.Width),
                (int)System.Math.Round((m_texCoords.W - m_texCoords.Y) * tex.Height));
            Color color = FlatColor ? Color : new Color(Color.ToVector3() * 0.6f);
            SceneRenderer.AddSprite(tex, source, Position - Origin, SurfaceScale, color * m_alpha, m_layer);
        }
    }
}
