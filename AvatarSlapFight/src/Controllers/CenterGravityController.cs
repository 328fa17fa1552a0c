/*
 * Steers two revolute motors so that a group of bodies keeps its combined centre of mass over an
 * anchor point on a goal body. Bodies are registered with AddEntity, and each Update first folds
 * them into one mass-weighted centre, then measures it against the anchor in a frame that follows
 * only the goal's heading. Two angles of the centre around the anchor, one in the X–Y plane and
 * one in the Z–Y plane, drive the servo goals of m_motor2 and m_motor1. Each goal is stepped
 * toward its target at a fixed rate rather than set directly.
 */
using Renderer;
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Motors;
using Microsoft.Xna.Framework;
using MathTools;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.MathExtensions;

namespace Controllers
{
    public class CenterGravityController
    {
        private List<Entity> m_entities;
        private RevoluteMotor m_motor1;
        private RevoluteMotor m_motor2; 
        private Entity m_goal;
        private int m_dir;
        private UniversalJoint m_jointGoal;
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
            // This is a running weighted average in which each body's share is its mass over the
            // mass seen so far. With masses 2 and 6, the first pass has fraction 1, so center
            // becomes the first body's point. The second pass has fraction 6/8 = 0.75, so center =
            // 0.75·com2 + 0.25·com1, the true mass-weighted centre. With no bodies, center stays
            // at the origin.
            float totalMass = 0.0f;
            Vector3 center = new Vector3();
            for (int i = 0; i < m_entities.Count; i++)
            {
                float mass = m_entities[i].Mass;
                Vector3 com = m_entities[i].Position + m_entities[i].CollisionInformation.Shape.ComputeCenter();
                float combinedMass = mass + totalMass;
                float fractionMass = mass / combinedMass;
                center = ((fractionMass) * com) + ((1.0f - fractionMass) * center);
                totalMass = combinedMass;
            }
            Vector3 pt = m_goal.Position + m_jointGoal.BallSocketJoint.OffsetB;
            Matrix worldmtrx = Matrix3X3.ToMatrix4X4(m_goal.OrientationMatrix);
            Vector3 forward = worldmtrx.Forward;
            // The balance is steered only while the goal's up axis has a Y above 0.5. Otherwise
            // motor2's goal is reset to zero and motor1's goal is left as it is.
            if (m_goal.OrientationMatrix.Up.Y > 0.50f)
            {
                // Forward is flattened onto the horizontal plane, so the inverse frame only
                // removes heading; the mass centre and the anchor are both measured in it.
                forward.Y = 0.0f;
                Matrix lookAtInv = Matrix.Invert(Matrix.CreateWorld(new Vector3(0,0,0), Vector3.Normalize(forward), new Vector3(0.0f, 1.0f, 0.0f)));
                center = Vector3.Transform(center, lookAtInv);
                pt = Vector3.Transform(pt, lookAtInv);
                float angle = VectorTools.GetAngleFromVector(new Vector2(center.X - pt.X, center.Y - pt.Y));
                angle -= MathHelper.Pi / 2;
                float ang = (angle) - m_motor2.Settings.Servo.Goal;
                // When motor2 is within 0.1 rad of its target, a sideways lean of the goal (Up.X
                // beyond ±0.1) replaces the error with a fixed sign chosen by the lean's side, so
                // the goal keeps moving.
                if (Math.Abs(ang) < 0.1f)
                {
                    if (m_goal.OrientationMatrix.Up.X > 0.1f)
                    {
                        ang = -1.0f;
                    }
                    else if (m_goal.OrientationMatrix.Up.X < -0.1f)
                    {
                        ang = 1.0f;
                    }
                }
                // Only the sign of the error is used, so the goal moves at 2 rad per second
                // whatever the error's size. At FractionOfSecond 1/60, each step is about 0.033.
                // An error of exactly zero leaves the goal unchanged.
                m_motor2.Settings.Servo.Goal += Math.Sign(ang) * gameTime.FractionOfSecond * 2.0f;
                angle = VectorTools.GetAngleFromVector(new Vector2(center.Z - pt.Z, center.Y - pt.Y));
                angle -= MathHelper.Pi / 2;
                ang = angle - m_motor1.Settings.Servo.Goal;
                // motor1 follows the front-to-back angle the same way, but with no lean override.
                m_motor1.Settings.Servo.Goal += Math.Sign(ang) * gameTime.FractionOfSecond * 2.0f;
            }
            else
            {
                m_motor2.Settings.Servo.Goal = 0.0f;
            }
        }
    }
}
