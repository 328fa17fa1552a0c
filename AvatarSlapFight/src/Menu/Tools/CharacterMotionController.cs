using Renderer;
using System.Linq;
using Menu;
using Screens;
using Microsoft.Xna.Framework;
using Shapes;
using AvatarSlapFight;
using BEPUphysics.MathExtensions;
using BEPUphysics.Paths.PathFollowing;

namespace Menu.Tools
{
    public class CharacterMotionController : MenuItem
    {
        bool m_camLock;
        CubeObj m_player;
        EntityRotator m_playerRotator;

        public CharacterMotionController(GameScreen screen,CubeObj player,EntityRotator rotator) : base(screen)
        {
            m_player = player;
            m_camLock = false;
            m_playerRotator = rotator;

        
        }

        public CharacterMotionController(GameScreen screen, Player player)
            : this(screen, (CubeObj)player.Shape, player.Rotator)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (!m_camLock)
            {
                // The camera reads the sticks first, so the player's target orientation uses this
                // frame's yaw.
                m_screen.World.Game.Camera.HandleInput(gameTime);
                Camera c = m_screen.World.Game.Camera;
                // Only yaw is used, so the rotator keeps the player upright.
                Matrix3X3 cm = Matrix3X3.CreateFromAxisAngle(new Vector3(0, 1, 0), c.Yaw);
                Quaternion rotation = new Quaternion();
                Matrix3X3.CreateQuaternion(ref cm, out rotation);
                m_playerRotator.TargetOrientation = rotation;

                //we want to move in the direction relative to the camera's rotation, and not modify the y velocity, gravity, etc
                //we need to use the orientationMatrix from the object
                Matrix3X3 mat = m_player.GetDefaultPart().OrientationMatrix;
                Vector3 velocity = m_player.GetDefaultPart().LinearVelocity;
                // Horizontal velocity is cleared each frame so stick input replaces it instead of
                // accumulating. Vertical velocity, including gravity, is kept.
                velocity.X = 0;
                velocity.Z = 0;
                m_player.GetDefaultPart().LinearVelocity = velocity;
                // A full stick deflection on one axis gives 10 units per second along the body's
                // own forward or right.
                m_player.GetDefaultPart().LinearVelocity += ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * mat.Forward * 10;
                m_player.GetDefaultPart().LinearVelocity += ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * mat.Right * 10;
                // The camera sits 1 unit above the player, where GameScreen.Draw puts it, so the
                // tools' pick rays and the held goal follow the view that is drawn.
                c.Position = m_player.GetDefaultPart().Position + new Vector3(0, 1, 0);
            }
        }
    }
}
