using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using BEPUphysics.Settings;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.DataStructures;

namespace AvatarSlapFight
{
    /// <summary>
    /// Free-fly or chase camera; Update rebuilds WorldMatrix from yaw, pitch and Position each
    /// frame, and ViewMatrix is its inverse.
    /// </summary>
    public class Camera
    {
        float yaw;
        float pitch;
        Entity entityToChase;
        Vector3 offsetFromChaseTarget;
        bool transformOffset;
        float distanceToTarget;
        bool isChaseCameraMode;
        Func<BroadPhaseEntry, bool> rayCastFilter;
        public bool UseMovementControls = true;
        public Vector3 Position { get; set; }
        public float Yaw
        {
            get { return yaw; }
            // Kept within -Pi..Pi, so repeated turning never grows the stored angle without bound.
            set { yaw = MathHelper.WrapAngle(value); }
        }
        public float Pitch
        {
            get { return pitch; }
            // Clamped to 99% of straight up or down; at exactly +-Pi/2 the forward vector lines up
            // with world up and the view flips.
            set
            {
                pitch = value;
                if (pitch > MathHelper.PiOver2 * .99f)
                    pitch = MathHelper.PiOver2 * .99f;
                else if (pitch < -MathHelper.PiOver2 * .99f)
                    pitch = -MathHelper.PiOver2 * .99f;
            }
        }
        public float Speed { get; set; }
        //Hold onto the matrices.
        public Matrix ViewMatrix { get; private set; }
        public Matrix ProjectionMatrix { get; set; }
        public Matrix WorldMatrix { get; private set; }

        public Camera(Vector3 pos, float s, float p, float y, Matrix projMatrix)
        {
            Position = pos;
            Speed = s;
            Yaw = y;
            Pitch = p;
            ProjectionMatrix = projMatrix;
            // Stored once as a delegate so each chase ray cast reuses it instead of wrapping the
            // method anew every frame.
            rayCastFilter = RayCastFilter;
        }
        /// <summary>
        /// Uses chase camera mode. 
        /// </summary>
        /// <param name="target">Entity to chase.</param>
        /// <param name="offset">Offset to chased entity's position.</param>
        /// <param name="transform">Whether or not to transform the offset by the entity's world transform.</param>
        /// <param name="distance">Distance from target.  Camera will also use ray casting to not go 'through' surfaces if possible.</param>
        public void ActivateChaseCameraMode(Entity target, Vector3 offset, bool transform, float distance)
        {
            entityToChase = target;
            offsetFromChaseTarget = offset;
            transformOffset = transform;
            distanceToTarget = distance;
            isChaseCameraMode = true;
        }
        public void DeactivateChaseCameraMode(){
            isChaseCameraMode = false;
        }

        /// <summary>
        /// Returns true for entries the camera ray may hit. A rule stricter than Normal (such as
        /// NoBroadPhase) excludes the entry.
        /// </summary>
        bool RayCastFilter(BroadPhaseEntry entry)
        {
            //Do not collide with the chased entity or kinematic entities. Kinematics tend to represent those borderline entities which you don't want
            //mucking about with the camera.
            return entry != entityToChase.CollisionInformation && entry.CollisionRules.Personal <= CollisionRule.Normal;
        }
        public void MoveForward(float distance)
        {
            Position += WorldMatrix.Forward * distance;
        }

        public Vector3 Forward
        {
            get { return WorldMatrix.Forward; }
        }

        public Vector3 Right
        {
            get { return WorldMatrix.Right; }
        }

        public void MoveRight(float distance)
        {
            Position += WorldMatrix.Right * distance;
        }

        public void MoveUp(float distance)
        {
            // Moves along world up, not the camera's up, so pitch does not tilt vertical movement.
            Position += new Vector3(0, distance, 0);
        }

        public void Update(TimeTracker gameTime)
        {
            //Use the left thumbstick to change the position
            //Use the right stick to change the yaw and pitch

            //view rotation
            Yaw -= ControlManager.RightStick(ControlManager.ActiveMenuIndex).X * 1.5f * gameTime.FractionOfSecond;
            // These go through the properties, so yaw wraps and pitch stays short of straight up
            // or down.
            Pitch += ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y * -1.5f * gameTime.FractionOfSecond;

            //move straight
            float moveSpeed = Speed * gameTime.FractionOfSecond;

            //Rotate the camera's vectors to create a matrix which says how much to move.
            WorldMatrix = Matrix.CreateFromYawPitchRoll(Yaw, Pitch, 0);

            if (isChaseCameraMode)
            {
                Vector3 transformedOffset;
                // Transforming the offset makes it turn with the target, e.g. staying behind its
                // back as it rotates.
                if (transformOffset)
                    transformedOffset = Matrix3X3.Transform(offsetFromChaseTarget, entityToChase.BufferedStates.InterpolatedStates.OrientationMatrix);
                else
                    transformedOffset = offsetFromChaseTarget;

                Vector3 targetPosition = entityToChase.BufferedStates.InterpolatedStates.Position + transformedOffset;

                Vector3 direction = WorldMatrix.Backward;

                // The ray goes from the target backwards along the view, so any surface between
                // the target and the camera pulls the camera in front of it.
                RayCastResult result;
                if (entityToChase.Space.RayCast(new Ray(targetPosition, direction), distanceToTarget, rayCastFilter, out result))
                {
                    // T is the distance along the ray because the direction is unit length;
                    // hitting a wall at 3 with distanceToTarget 10 puts the camera 3 units back.
                    Position = targetPosition + result.HitData.T * direction;
                }
                else
                {
                    Position = targetPosition + distanceToTarget * direction;
                }
            }
            else if (UseMovementControls)
            {

                MoveForward(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * moveSpeed);
                MoveRight(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * moveSpeed);
            }

            //Translate it by the camera's position to get a world matrix.
            WorldMatrix *= Matrix.CreateTranslation(Position);


            
            //Set the view matrix.
            ViewMatrix = Matrix.Invert(WorldMatrix);

        }
    }
}
