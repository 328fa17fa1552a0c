using System.Collections.Generic;
using System.IO;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// The layered 2D scene drawn over the 3D view. Sprites and text are queued during the frame and
    /// drawn by Render, lowest layer first (so higher layers are on top; equal layers keep the
    /// order they were queued in). Scene coordinates have their origin at the centre of the screen
    /// and y pointing down.
    /// </summary>
    public static class SceneRenderer
    {
        private const string RegularFontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        private const string BoldFontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf";

        /// <summary>
        /// One queued sprite or text.
        /// </summary>
        private struct DrawItem
        {
            public float Layer;
            public int Order;
            public Texture2D Texture;
            public Rectangle Source;
            public Vector2 Centre;
            public Vector2 Size;
            public SpriteFontBase Font;
            public string Text;
            public Vector2 TopLeft;
            public Vector2 Scale;
            public Color Color;
        }

        private static GraphicsDevice m_device;
        private static SpriteBatch m_batch;
        private static FontSystem m_regular, m_bold;
        private static List<DrawItem> m_queue = new List<DrawItem>();

        static SceneRenderer()
        {
            SkyColor = Color.CornflowerBlue;
        }

        /// <summary>
        /// The colour the frame is cleared with (Game1 clears with it before drawing).
        /// </summary>
        public static Color SkyColor { get; set; }

        /// <summary>
        /// Call once at start with the game's GraphicsDevice; also prepares TextureContainer.
        /// </summary>
        public static void Initialize(GraphicsDevice device)
        {
            m_device = device;
            m_batch = new SpriteBatch(device);
            TextureContainer.Initialize(device);
        }

        /// <summary>
        /// The scene point at the centre of the screen.
        /// </summary>
        public static Vector2 GetCameraPosition()
        {
            return Vector2.Zero;
        }

        /// <summary>
        /// Size of the screen in pixels.
        /// </summary>
        public static Vector2 GetScreenDim()
        {
            if (m_device == null)
            {
                return new Vector2(1280, 720);
            }
            return new Vector2(m_device.PresentationParameters.BackBufferWidth, m_device.PresentationParameters.BackBufferHeight);
        }

        private static SpriteFontBase GetFont(fonts font)
        {
            if (m_regular == null)
            {
                m_regular = new FontSystem();
                m_regular.AddFont(File.ReadAllBytes(RegularFontFile));
                m_bold = new FontSystem();
                m_bold.AddFont(File.ReadAllBytes(BoldFontFile));
            }
            switch (font)
            {
                case fonts.Nevis72:
                    return m_bold.GetFont(64);
                case fonts.Nevis36:
                    return m_bold.GetFont(34);
                case fonts.Outlined:
                    return m_bold.GetFont(30);
                case fonts.MenuFont:
                    return m_regular.GetFont(30);
                case fonts.menuFont:
                    return m_regular.GetFont(24);
                case fonts.Arial:
                    // Menu items draw it at 0.6 to 1.0 scale.
                    return m_regular.GetFont(52);
                case fonts.ConstructionFont:
                    return m_bold.GetFont(20);
                default:
                    return m_regular.GetFont(20);
            }
        }

        /// <summary>
        /// Size of the text in pixels: its width and its line height times the number of lines.
        /// </summary>
        public static Vector2 GetStringWidth(fonts font, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Vector2.Zero;
            }
            SpriteFontBase f = GetFont(font);
            int lines = text.Split('\n').Length;
            return new Vector2(f.MeasureString(text).X, f.LineHeight * lines);
        }

        /// <summary>
        /// Queues text with its top-left corner at position.
        /// </summary>
        public static void DrawString(fonts font, string text, Vector2 position, Color color, float layer)
        {
            QueueText(font, text, position, color, Vector2.One, layer);
        }

        /// <summary>
        /// Queues text centred on position.
        /// </summary>
        public static void DrawStringCentered(fonts font, string text, Vector2 position, Color color, float layer)
        {
            DrawStringCentered(font, text, position, color, Vector2.One, layer);
        }

        /// <summary>
        /// Queues text centred on position, scaled.
        /// </summary>
        public static void DrawStringCentered(fonts font, string text, Vector2 position, Color color, Vector2 scale, float layer)
        {
            Vector2 size = GetStringWidth(font, text) * scale;
            QueueText(font, text, position - size / 2, color, scale, layer);
        }

        private static void QueueText(fonts font, string text, Vector2 topLeft, Color color, Vector2 scale, float layer)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            DrawItem item = new DrawItem();
            item.Layer = layer;
            item.Order = m_queue.Count;
            item.Font = GetFont(font);
            item.Text = text;
            item.TopLeft = topLeft;
            item.Scale = scale;
            item.Color = color;
            m_queue.Add(item);
        }

        internal static void AddSprite(Texture2D texture, Rectangle source, Vector2 centre, Vector2 size, Color color, float layer)
        {
            DrawItem item = new DrawItem();
            item.Layer = layer;
            item.Order = m_queue.Count;
            item.Texture = texture;
            item.Source = source;
            item.Centre = centre;
            item.Size = size;
            item.Color = color;
            m_queue.Add(item);
        }

        /// <summary>
        /// Draws everything queued this frame over what is on the screen, then empties the queue.
        /// Call once a frame after the top screen's Draw. Leaves the device ready for 3D drawing
        /// (default depth, opaque blending, counter-clockwise culling, linear wrap sampling).
        /// </summary>
        public static void Render()
        {
            if (m_batch == null)
            {
                m_queue.Clear();
                return;
            }
            m_queue.Sort((a, b) => a.Layer != b.Layer ? a.Layer.CompareTo(b.Layer) : a.Order.CompareTo(b.Order));

            Vector2 dim = GetScreenDim();
            m_device.Viewport = new Viewport(0, 0, (int)dim.X, (int)dim.Y);
            Vector2 offset = dim / 2 - GetCameraPosition();

            m_batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            for (int i = 0; i < m_queue.Count; i++)
            {
                DrawItem item = m_queue[i];
                if (item.Texture != null)
                {
                    if (item.Source.Width <= 0 || item.Source.Height <= 0)
                    {
                        continue;
                    }
                    Vector2 sourceSize = new Vector2(item.Source.Width, item.Source.Height);
                    m_batch.Draw(item.Texture, item.Centre + offset, item.Source, item.Color, 0, sourceSize / 2,
                        item.Size / sourceSize, SpriteEffects.None, 0);
                }
                else
                {
                    Vector2 pos = item.TopLeft + offset;
                    pos = new Vector2((float)System.Math.Floor(pos.X), (float)System.Math.Floor(pos.Y));
                    item.Font.DrawText(m_batch, item.Text, pos, item.Color, 0, Vector2.Zero, item.Scale);
                }
            }
            m_batch.End();
            m_queue.Clear();

            m_device.DepthStencilState = DepthStencilState.Default;
            m_device.BlendState = BlendState.Opaque;
            m_device.RasterizerState = RasterizerState.CullCounterClockwise;
            m_device.SamplerStates[0] = SamplerState.LinearWrap;
        }
    }
}
