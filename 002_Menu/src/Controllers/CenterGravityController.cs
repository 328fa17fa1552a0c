/*
 * Steers two revolute motors so that a group of bodies keeps its mass-weighted centre over a goal
 * entity's joint anchor. Bodies are registered with AddEntity. Each Update averages their centres,
 * puts that point and the anchor into a frame turned only by the goal's yaw, and steps both servo
 * goals toward the angles between the two points. When the goal is not upright, Update only resets
 * the second motor's goal to zero.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using BEPUphysics.Constraints.TwoEntity.Motors;
using BEPUphysics.Constraints.SolverGroups;

namespace Controllers
{
    public class CenterGravityController
    {
        private List<Entity> m_entities;
        private RevoluteMotor m_motor1;
        private RevoluteMotor m_motor2;
        private Entity m_goal;
        private UniversalJoint m_jointGoal;
        private int m_dir;
        public CenterGravityController(RevoluteMotor m1, RevoluteMotor m2, Entity desiredCenter, UniversalJoint j, int direction)
        {
            m_jointGoal = j;
            m_entities = new List<Entity>();
            m_motor1 = m1;
            m_motor2 = m2;
            m_goal = desiredCenter;
            m_dir = direction;
        }

        public void AddEntity(Entity e)
        {
            m_entities.Add(e);
        }

        public void Update(TimeTracker gameTime)
        {
            float totalWeight = 0;
            Vector3 totalWeightedPosition = new Vector3();
            // The average is kept as a running one: each body's share is its mass over the mass
            // summed so far. Masses 2 and 2 at x 0 and x 4 give 0 after the first body (fraction
            // 1), then 0.5·4 + 0.5·0 = 2. With no bodies the centre stays at the origin.
            for (int i = 0; i < m_entities.Count; i++)
            {
                float weight = m_entities[i].Mass;
                Vector3 entityPos = m_entities[i].Position + m_entities[i].CollisionInformation.Shape.ComputeCenter();
                float newWeight = totalWeight + weight;
                float fraction = weight / newWeight;
                totalWeightedPosition = fraction * entityPos + (1-fraction) * totalWeightedPosition;
                totalWeight = newWeight;
            }
            Vector3 anchor = m_goal.Position + m_jointGoal.BallSocketJoint.OffsetB;
            Vector3 forward = Matrix3X3.ToMatrix4X4(m_goal.OrientationMatrix).Forward;
            // Corrections run only while the goal's up axis is within about 60 degrees of
            // vertical.
            if (m_goal.OrientationMatrix.Up.Y > 0.5f)
            {
                // Dropping Y leaves a yaw-only frame, so the mass centre and the anchor are
                // measured without the goal's tilt.
                forward.Y = 0;
                Matrix yawInv = Matrix.Invert(Matrix.CreateWorld(new Vector3(), Vector3.Normalize(forward), new Vector3(0, 1, 0)));
                Vector3 center = Vector3.Transform(totalWeightedPosition, yawInv);
                anchor = Vector3.Transform(anchor, yawInv);
                float angleNow = MathTools.VectorTools.GetAngleFromVector(new Vector2(center.X - anchor.X, center.Y - anchor.Y));
                angleNow -= MathHelper.PiOver2;
                float diff = angleNow - m_motor2.Settings.Servo.Goal;
                // Inside the 0.1 dead zone, a sideways lean of the goal decides the push, opposite
                // in sign to Up.X. With little lean, the sign of the small diff still applies.
                if (Math.Abs(diff) < 0.1f)
                {
                    if (m_goal.OrientationMatrix.Up.X > 0.1f)
                        diff = -1;
                    else if (m_goal.OrientationMatrix.Up.X < -0.1f)
                        diff = 1;
                }
                // The goal moves at a fixed rate of 2 per second of elapsed time, in the direction
                // of the error, so a 1/60 s frame shifts it by about 0.033 whatever the size of
                // the error.
                m_motor2.Settings.Servo.Goal = m_motor2.Settings.Servo.Goal + Math.Sign(diff) * gameTime.FractionOfSecond * 2;


                // The same measure in the Z–Y plane drives the first motor, with no dead zone.
                angleNow = MathTools.VectorTools.GetAngleFromVector(new Vector2(center.Z - anchor.Z, center.Y - anchor.Y));
                angleNow -= MathHelper.PiOver2;
                diff = angleNow - m_motor1.Settings.Servo.Goal;
                m_motor1.Settings.Servo.Goal = m_motor1.Settings.Servo.Goal + Math.Sign(diff) * gameTime.FractionOfSecond * 2;
            }
            else
                m_motor2.Settings.Servo.Goal = 0;
        }

    }
}
