using Renderer;
using System;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarSlapFight
{
    /// <summary>
    /// Basic camera class. Can freely fly around or sit in a purely driven chase camera mode where it follows a target.
    /// It can be set to switch between these modes.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Gets or sets the position of the camera.
        /// </summary>
        public Vector3 Position { get; set; }
        /// <summary>
        /// Gets or sets the yaw of the camera.
        /// </summary>
        public float Yaw
        {
            get { return yaw; }
            set { yaw = MathHelper.WrapAngle(value); }
        }
        /// <summary>
        /// Gets or sets the pitch of the camera.
        /// </summary>
        public float Pitch
        {
            get { return pitch; }
            set
            {
                pitch = value;
                // Kept just short of ±90°, where a yaw/pitch basis would look straight up or down
                // and yaw would stop being meaningful.
                if (pitch > MathHelper.PiOver2 * .99f)
                    pitch = MathHelper.PiOver2 * .99f;
                else if (pitch < -MathHelper.PiOver2 * .99f)
                    pitch = -MathHelper.PiOver2 * .99f;
            }
        }

        public bool IsEditMode { get; set; }

        /// <summary>
        /// Gets or sets the speed at which the camera moves.
        /// </summary>
        public float Speed { get; set; }
        /// <summary>
        /// Gets or sets the view matrix used by the current camera.
        /// </summary>
        public Matrix ViewMatrix { get; private set; }
        /// <summary>
        /// Gets or sets the projection matrix used by the current camera.
        /// </summary>
        public Matrix ProjectionMatrix { get; set; }
        /// <summary>
        /// Gets the basis transformation matrix for the current orientation of the camera.
        /// </summary>
        public Matrix WorldMatrix { get; private set; }

        /// <summary>
        /// HandleInput writes these fields directly, so the Yaw wrap and Pitch clamp in the
        /// properties do not run there.
        /// </summary>
        float yaw, pitch;



        Entity entityToChase;
        Vector3 offsetFromChaseTarget;
        bool transformOffset;
        float distanceToTarget;
        Func<BroadPhaseEntry, bool> rayCastFilter;
        bool isChaseCameraMode;
        public bool UseMovementControls = true;
        /// <summary>
        /// Sets the camera to follow a target.
        /// </summary>
        /// <param name="target">Object for the camera to follow.</param>
        /// <param name="offset">Offset from the target's position to place the focal point.</param>
        /// <param name="transform">Whether or not to transform the offset by the orientation of the target.</param>
        /// <param name="distance">Distance away from the target that the camera should sit.</param> 
        public void ActivateChaseCameraMode(Entity target, Vector3 offset, bool transform, float distance)
        {
            entityToChase = target;
            offsetFromChaseTarget = offset;
            transformOffset = transform;
            distanceToTarget = distance;

            isChaseCameraMode = true;
        }

        /// <summary>
        /// Stops following the target.
        /// </summary>
        public void DeactivateChaseCameraMode()
        {
            isChaseCameraMode = false;
        }

        /// <summary>
        /// Constructs a basic camera.
        /// </summary>
        public Camera(Vector3 pos, float s, float p, float y, Matrix projMatrix)
        {
            Position = pos;
            Speed = s;
            Yaw = y;
            Pitch = p;
            ProjectionMatrix = projMatrix;
            // The filter dereferences entityToChase, so it may only run in chase mode after a
            // target is set.
            rayCastFilter = RayCastFilter;
        }

        /// <summary>
        /// Skips the chased entity itself and any entry whose personal rule is above Normal in the
        /// enum, so the camera is not pulled in by the target or by such entries.
        /// </summary>
        bool RayCastFilter(BroadPhaseEntry entry)
        {

            return entry != entityToChase.CollisionInformation && entry.CollisionRules.Personal <= BEPUphysics.CollisionRuleManagement.CollisionRule.Normal;
        }

        /// <summary>
        /// Moves the camera forward along its view vector.
        /// </summary>
        /// <param name="distance">Distance to move.</param>
        public void MoveForward(float distance)
        {
            Position = Position + WorldMatrix.Forward * distance;
        }

        public Vector3 Forward
        {
            get { return WorldMatrix.Forward; }
        }

        public Vector3 Right
        {
            get { return WorldMatrix.Right; }
        }

        /// <summary>
        /// Moves the camera to its right.
        /// </summary>
        /// <param name="distance">Distance to move.</param>
        public void MoveRight(float distance)
        {
            Position = Position + WorldMatrix.Right * distance;
        }



        /// <summary>
        /// Moves the camera directly up in world space.
        /// </summary>
        /// <param name="distance">Distance to move.</param>
        public void MoveUp(float distance)
        {
            Position += new Vector3(0, distance, 0);
        }


        /// <summary>
        /// Gets or sets whether the pitch is inverted.
        /// </summary>
        public bool InvertPitch { get; set; }
        /// <summary>
        /// Gets or sets the look sensitivity.
        /// </summary>
        public float Sensitivity { get; set; }




        /// <summary>
        /// Handles the camera input and moves the camera if necessary.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {

            // Turn rate in radians per second is 0.6 + 2*Sensitivity. For example, Sensitivity 0.5
            // gives 1.6 rad/s at full stick.
            yaw += ControlManager.RightStick(ControlManager.ActiveMenuIndex).X * -(0.6f + 2f * Sensitivity) * gameTime.FractionOfSecond;
            // Outside edit mode, the left stick turns the view too.
            if (!IsEditMode)
            {
                yaw += ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * -(0.6f + 2f * Sensitivity) * gameTime.FractionOfSecond;
            }
            if (InvertPitch)
            {
                pitch += ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y * -(0.6f + 2f * Sensitivity) * gameTime.FractionOfSecond;
                if (!IsEditMode)
                {
                    pitch += ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * -(0.6f + 2f * Sensitivity) * gameTime.FractionOfSecond;
                }
            }
            else
            {
                //With inverted from editor
                pitch -= ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y * -(0.6f + 2f * Sensitivity) * gameTime.FractionOfSecond;
                if (!IsEditMode)
                {
                    pitch -= ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * -(0.6f + 2f * Sensitivity) * gameTime.FractionOfSecond;
                }
            }
            // Outside edit mode, pitch is held in [-1.5, -0.2], so the camera always looks
            // somewhat downward. Edit mode allows ±1.5.
            if (pitch < -1.5f)
            {
                pitch = -1.5f;
            }
            if (IsEditMode)
            {
                if (pitch > 1.5f)
                {
                    pitch = 1.5f;
                }
            }
            else
            {
                if (pitch > -0.2)
                {
                    pitch = -0.2f;
                }
            }
            // Rotation first and then translation, so the camera turns about its own position. The
            // view matrix is the inverse of this world transform.
            WorldMatrix = Matrix.CreateFromYawPitchRoll(Yaw, Pitch, 0);
            WorldMatrix *= Matrix.CreateTranslation(Position);
            ViewMatrix = Matrix.Invert(WorldMatrix);
        }

        /// <summary>
        /// Update's the camera's view and projection matrices.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            // Rotation only here. The translation is applied at the end, once Position is final
            // for this frame.
            WorldMatrix = Matrix.CreateFromYawPitchRoll(Yaw, Pitch, 0);

            if (isChaseCameraMode)
            {
                Vector3 worldOffset;

                //Compute offset in world space.
                if (transformOffset)
                {
                    //If you want to use an offset relative to the target object's orientation space, we need to compute a new vector.
                    
                    worldOffset = BEPUphysics.MathExtensions.Matrix3X3.Transform(offsetFromChaseTarget, entityToChase.BufferedStates.InterpolatedStates.OrientationMatrix);
                }
                else
                {
                    //If there's no specific transform to apply, then just use the standard offset.
                    worldOffset = offsetFromChaseTarget;
                }
                //Determine the target's location in world space.
                Vector3 location = entityToChase.BufferedStates.InterpolatedStates.Position + worldOffset;
                //Put the camera right behind it.  Ideally, we could use some fanciness to give a nice springy look to the camera, but this is fine for now.
                Vector3 direction = WorldMatrix.Backward;

                //Ray cast backwards so the camera stops in front of anything in the way.
                RayCastResult result;
                // The cast goes from the focal point backward along the view. A hit at T places
                // the camera at the obstacle instead of the full distance, so nothing blocks the
                // target.
                if (entityToChase.Space.RayCast(new Ray(location, direction), distanceToTarget, rayCastFilter, out result))
                {
                    Position = location + result.HitData.T * direction;
                }
                else
                {
                    Position = location + distanceToTarget * direction;
                }
            }
            else if (UseMovementControls)
            {
                float distance = Speed;
                float dt = gameTime.FractionOfSecond;
            }
            //Update the camera's other values.
            WorldMatrix *= Matrix.CreateTranslation(Position);
            ViewMatrix = Matrix.Invert(WorldMatrix);
        }
    }
}
