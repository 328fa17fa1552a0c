/*
 * Draws a thin cylinder stretched between SourceTarget and DestTarget as a beam in the 3D scene.
 * Update rebuilds the world matrix from the two end points and counts down the lock timer. Draw
 * uses that matrix, so Update has to run before Draw for the beam to follow its targets. Setting
 * TimedLockState keeps the beam drawn in the colour it had at that moment until the timer runs
 * out, even while IsActive is false.
 */
using Renderer;
using System;
using Microsoft.Xna.Framework;


namespace Screens
{
    class BeamSelector
    {
        private Primitives3D.CylinderPrimitive m_vis;

        public bool IsActive { get; set; }
        public Vector3 SourceTarget { get; set; }
        public Vector3 DestTarget { get; set; }
        public Color Color { get; set; }

        private int m_iLockedTimer;
        private Color m_lockedColor;
        AvatarSlapFight.Game1 m_game;
        private Matrix m_worldMatrix;
        public BeamSelector(AvatarSlapFight.Game1 game)
        {
            m_game = game;
            m_vis = new Primitives3D.CylinderPrimitive(m_game.GraphicsDevice, 1);
            IsActive = false; 
            SourceTarget = new Vector3();
            DestTarget = new Vector3();
            Color = Color.Cyan;
            TimedLockState = 0;
        }

        public int TimedLockState
        {
            set
            {
                // The current Color is copied here, so later changes to Color don't alter the beam
                // while the lock lasts.
                m_iLockedTimer = value;
                m_lockedColor = this.Color;
            }
        }


        public void Draw(TimeTracker gameTime)
        {
            if (m_iLockedTimer > 0 || IsActive)
            {
                if (m_iLockedTimer > 0)
                {
                    m_vis.Draw(m_worldMatrix, m_game.Camera.ViewMatrix, m_game.Camera.ProjectionMatrix, m_lockedColor, 1, m_game.Camera.Position);
                }
                else
                {
                    m_vis.Draw(m_worldMatrix, m_game.Camera.ViewMatrix, m_game.Camera.ProjectionMatrix, Color, 1, m_game.Camera.Position);
                }
            }
        }
        /// <summary>
        /// frame by frame changes
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            if (m_iLockedTimer > 0)
            {
                // The timer can drop below zero, and any value at or under zero counts as
                // unlocked.
                m_iLockedTimer -= gameTime.ElapsedMilli;
            }
            var pos = (DestTarget + SourceTarget) / 2f;
            // Example: from (0,0,0) to (3,4,0) the cylinder is 5 long, centred at (1.5,2,0), and
            // turned about (0,0,-3) by acos(0.8), about 0.64 radians.
            var scale = new Vector3(.3f, (DestTarget - SourceTarget).Length(),.3f);
            
            // Rotates the cylinder's up axis onto the beam direction; when the beam points
            // straight up or down (or has no length) the cross product is zero, so it turns about
            // X instead, half a turn when it points down.
            Vector3 axis = Vector3.Cross(Vector3.Up, DestTarget - SourceTarget);
            float angle = axis == Vector3.Zero ? (DestTarget.Y < SourceTarget.Y ? MathHelper.Pi : 0) : (float)Math.Acos((Vector3.Dot(Vector3.Up, Vector3.Normalize(DestTarget - SourceTarget))));
            m_worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateFromAxisAngle(axis == Vector3.Zero ? Vector3.Right : Vector3.Normalize(axis), angle)
                 *Matrix.CreateTranslation(pos);
        }
    }
}
