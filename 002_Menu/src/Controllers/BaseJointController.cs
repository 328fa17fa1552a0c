/*
 * Couples two physics entities with a ball-socket joint and lets one of two motor sets hold or
 * drive the rotation between them. Three revolute motors, one per component of a Vector3, run
 * either as servos toward angles or as velocity motors, while a separate angular motor acts alone
 * when the revolute ones are off. The JointsMode setter decides which set is active. Each frame,
 * Update sums the player-driven and timed inputs into one vector and feeds it to the revolute
 * motors as both target angle and target speed. Draw and CheckRay use the same anchor point, so
 * ray picking hits the pink marker.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Constraints.TwoEntity.Motors;

using BEPUphysicsDrawer;
using Primitives3D;
using AvatarSlapFight;

namespace Controllers
{
    public class BaseJointController
    {
        //Rendering
        SpherePrimitive m_visualRep;
        /// <summary>
        /// Same 0.3 radius as the drawn sphere; its center is moved to the anchor before each ray
        /// test.
        /// </summary>
        BoundingSphere m_collisionSphere;

        //Constraints and Motors
        BallSocketJoint m_joint;
        World m_world;
        /// <summary>
        /// Indexes 0, 1 and 2 map to the X, Y and Z components of every vector this class reads or
        /// writes for the motors.
        /// </summary>
        RevoluteMotor[] m_motors;
        /// <summary>
        /// Every entry is polled and summed on each Update; entries are only ever added.
        /// </summary>
        List<PlayerVector3Tool> m_motorControllers;
        /// <summary>
        /// One shared timer whose value is added after the controller sum.
        /// </summary>
        TimedVector3Tool m_motorTimers;
        AngularMotor m_angleMotor;
        JOINT_MODE m_mode;

        public BaseJointController (World sim, Entity e1, Entity e2, Vector3 pos1, Vector3 pos2)
        {
            m_world = sim;

            // The socket sits halfway between the two points; for example, (0,2,0) and (0,0,0)
            // give (0,1,0).
            Vector3 middlePoint = (pos1 + pos2) / 2;

            m_joint = new BallSocketJoint(e1, e2, middlePoint);
            m_world.Space.Add(m_joint);

            m_visualRep = new SpherePrimitive(sim.Game.GraphicsDevice, .3f);
            m_collisionSphere = new BoundingSphere(new Vector3(), .3f);

            m_motors = new RevoluteMotor[3];

            Vector3 diff = pos1 - pos2;

            // First axis runs along pos1 - pos2, the line between the two points.
            m_motors[0] = new RevoluteMotor(m_joint.ConnectionA, m_joint.ConnectionB, diff);
            // Second axis is world up, whatever the points are.
            m_motors[1] = new RevoluteMotor(m_joint.ConnectionA, m_joint.ConnectionB, new Vector3(0,1,0));
            // With diff = (1,0,0) this axis is (0,0,1); a vertical diff has no turn in the XZ
            // plane, so the X axis is used instead.
            m_motors[2] = new RevoluteMotor(m_joint.ConnectionA, m_joint.ConnectionB, diff.X == 0 && diff.Z == 0 ? new Vector3(1, 0, 0) : new Vector3(-diff.Z, 0, diff.X));

            m_angleMotor = new AngularMotor(m_joint.ConnectionA, m_joint.ConnectionB);
            // This 400 matches the revolute motors below, and Tension later changes all four
            // together.
            m_angleMotor.Settings.MaximumForce = 400;
            m_world.Space.Add(m_angleMotor);

            for (int i = 0; i < 3; i++)
            {
                RevoluteMotor rm = m_motors[i];
                m_world.Space.Add(rm);
                rm.Settings.Mode = MotorMode.Servomechanism;
                rm.Settings.MaximumForce = 400;
                // Revolute motors start switched off and run only once JointsMode is set to ANGLE
                // or SPIN.
                rm.IsActive = false;
            }

            m_motorControllers = new List<PlayerVector3Tool>();
            m_motorTimers = new TimedVector3Tool();

            // The field is set directly, so the motor switching in the JointsMode setter does not
            // run here.
            m_mode = JOINT_MODE.NONE;
        }

        public void Draw(TimeTracker gameTime)
        {
            Matrix worldMtx = Matrix.CreateTranslation(m_joint.ConnectionA.Position + m_joint.OffsetA);
            m_visualRep.Draw(worldMtx, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, Color.Pink);
        }

        public void Update(TimeTracker gameTime)
        {
            Vector3 curStatus = new Vector3();

            // Example: controllers giving (1,0,0) and (0,0.5,0), plus a timer value of (0,0,0.2),
            // sum to (1,0.5,0.2).
            for (int i = 0; i < m_motorControllers.Count; i++)
            {
                curStatus += m_motorControllers[i].GetVal(gameTime);
            }
            curStatus += m_motorTimers.GetVal(gameTime);

            // Servo goals are written every frame, even in SPIN mode, so a GoalRev value lasts
            // only until the next Update; the motor mode decides whether the goal or the velocity
            // takes effect.
            m_motors[0].Settings.Servo.Goal = curStatus.X;
            m_motors[1].Settings.Servo.Goal = curStatus.Y;
            m_motors[2].Settings.Servo.Goal = curStatus.Z;

            // With no input at all the spin set by AddActivate is kept.
            if (m_motorControllers.Count > 0 || curStatus != Vector3.Zero)
            {
                m_motors[0].Settings.VelocityMotor.GoalVelocity = curStatus.X;
                m_motors[1].Settings.VelocityMotor.GoalVelocity = curStatus.Y;
                m_motors[2].Settings.VelocityMotor.GoalVelocity = curStatus.Z;
            }
        }

        public bool CheckRay(Ray r)
        {
            // Recomputed on each call because the entity moves between frames.
            m_collisionSphere.Center = m_joint.ConnectionA.Position + m_joint.OffsetA;

            float? intersect = -1;

            // Intersects sets the nullable distance to null on a miss, replacing the -1; a hit at
            // any distance counts.
            r.Intersects(ref m_collisionSphere, out intersect);
            if (intersect != null)
                return true;
            return false;
        }

        public JOINT_MODE JointsMode
        {
            get { return m_mode; }
            set
            {
                // Any mode other than the three below is stored without changing any motor.
                m_mode = value;
                // ANGLE: the revolute servos hold target angles and the angular motor is released.
                if (m_mode == JOINT_MODE.ANGLE)
                {
                    m_motors[0].Settings.Mode = MotorMode.Servomechanism;
                    m_motors[1].Settings.Mode = MotorMode.Servomechanism;
                    m_motors[2].Settings.Mode = MotorMode.Servomechanism;
                    m_motors[0].IsActive = true;
                    m_motors[1].IsActive = true;
                    m_motors[2].IsActive = true;
                    m_angleMotor.IsActive = false;
                }
                else if (m_mode == JOINT_MODE.NONE)
                {
                    m_motors[0].IsActive = false;
                    m_motors[1].IsActive = false;
                    m_motors[2].IsActive = false;
                    m_angleMotor.IsActive = true;
                }
                else if (m_mode == JOINT_MODE.SPIN)
                {
                    m_motors[0].Settings.Mode = MotorMode.VelocityMotor;
                    m_motors[1].Settings.Mode = MotorMode.VelocityMotor;
                    m_motors[2].Settings.Mode = MotorMode.VelocityMotor;
                    m_motors[0].IsActive = true;
                    m_motors[1].IsActive = true;
                    m_motors[2].IsActive = true;
                    m_angleMotor.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Update overwrites these velocities whenever a controller is registered or the summed
        /// input is nonzero.
        /// </summary>
        public Vector3 MotorSpin
        {
            get { return new Vector3(m_motors[0].Settings.VelocityMotor.GoalVelocity,
                                        m_motors[1].Settings.VelocityMotor.GoalVelocity,
                                            m_motors[2].Settings.VelocityMotor.GoalVelocity 
                                        );
                }
            set
            {
                m_motors[0].Settings.VelocityMotor.GoalVelocity = value.X;
                m_motors[1].Settings.VelocityMotor.GoalVelocity = value.Y;
                m_motors[2].Settings.VelocityMotor.GoalVelocity = value.Z;
            }
        }

        /// <summary>
        /// The setter applies one force limit to all four motors; the getter reports only the
        /// angular motor's.
        /// </summary>
        public float Tension
        {
            get { return m_angleMotor.Settings.MaximumForce; }
            set
            {
                m_angleMotor.Settings.MaximumForce = value;
                for (int i = 0; i < 3; i++)
                    m_motors[i].Settings.MaximumForce = value;
            }
        }

        public Vector3 GoalRev
        {
            get
            {
                return new Vector3( m_motors[0].Settings.Servo.Goal,
                                        m_motors[1].Settings.Servo.Goal,
                                            m_motors[2].Settings.Servo.Goal );
            }
            set
            {
                m_motors[0].Settings.Servo.Goal = value.X;
                m_motors[1].Settings.Servo.Goal = value.Y;
                m_motors[2].Settings.Servo.Goal = value.Z;
            }
        }

        /// <summary>
        /// Each call toggles the spin: the first gives (3,0,0), the next reverses every component
        /// to (-3,0,0), then back again. Only X is tested, so a spin such as (0,2,0) is replaced by
        /// (3,0,0).
        /// </summary>
        public void AddActivate()
        {
            JointsMode = JOINT_MODE.SPIN;

            if (MotorSpin.X != 0)
                MotorSpin = -1 * MotorSpin;
            else
                MotorSpin = new Vector3(3, 0, 0);
        }

        /// <summary>
        /// Adds a player input whose value joins the per-frame sum in Update.
        /// </summary>
        public void AddControllerAction(CONTROL_TYPES t, Vector3 def, Vector3 goal)
        {
            m_motorControllers.Add(new PlayerVector3Tool(t, def, goal));
        }

        /// <summary>
        /// Adds a state to the shared timer at timeOffset; only goal is passed on.
        /// </summary>
        public void AddTimerAction(int timeOffset, Vector3 def, Vector3 goal)
        {
            m_motorTimers.AddState(timeOffset, goal);
        }
    }
}
