/*
 * Drives a ball-socket joint between two physics entities using three revolute motors on
 * perpendicular axes plus one angular motor, and shows the joint as a small sphere at its anchor
 * that rays can pick. Each Update sums the player-input tools and the timer tool into one vector.
 * Its X, Y and Z become both the servo angle goals and the velocity goals of the three revolute
 * motors. JointsMode picks which motors run: servo revolutes for ANGLE, velocity revolutes for
 * SPIN, or only the angular motor for NONE. IsActive and Tension act on all of them together, and
 * Update raises the tension during strong input and lowers it after a quiet spell. The constructor
 * adds the constraints to the world's space and RemoveFromSim takes them out again.
 */
using Renderer;
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Microsoft.Xna.Framework;
using Primitives3D;
using Microsoft.Xna.Framework.Net;
using AvatarSlapFight;
using BEPUphysics.Constraints.TwoEntity.Motors;

namespace Controllers
{
    public class BaseJointController
    {
        /// <summary>
        /// The drawn marker and the pick sphere share radius 0.3, so what is seen matches what
        /// CheckRay can hit; the sphere's centre is moved to the anchor on each test.
        /// </summary>
        SpherePrimitive m_visualRep;
        BoundingSphere m_collisionSphere;

        BallSocketJoint m_joint;
        World m_world;

        /// <summary>
        /// Index 0 turns about the bone axis pos1 - pos2, and indices 1 and 2 turn about two axes
        /// perpendicular to it; Update feeds finalMove X, Y and Z to indices 0, 1 and 2.
        /// </summary>
        RevoluteMotor[] m_motors;
        List<PlayerVector3Tool> m_motorControllers;
        TimedVector3Tool m_motorTimers;
        AngularMotor m_angleMotor;
        JOINT_MODE m_mode;

        /// <summary>
        /// Milliseconds summed over weak-input updates since the joint was last stiffened; only
        /// Update reads or resets it.
        /// </summary>
        int m_iRevertTimer = 0;


        public BaseJointController(World sim, Entity e1, Entity e2, Vector3 pos1, Vector3 pos2)
        {
            m_world = sim;
            // The socket sits halfway between the two positions, e.g. (0,2,0) and (0,0,0) give an
            // anchor at (0,1,0).
            Vector3 cPos = (pos1 + pos2) / 2;
            m_joint = new BallSocketJoint(e1, e2, cPos);

            m_world.Space.Add(m_joint);

            m_visualRep = new SpherePrimitive(sim.Game.GraphicsDevice, .3f);

            m_collisionSphere = new BoundingSphere(new Vector3(), .3f);

            //original position
            Vector3 initAxis = pos1 - pos2;

            m_motors = new RevoluteMotor[3];

            //set up our motors
            RevoluteMotor revMotor1;

            m_motors[0] = new RevoluteMotor(m_joint.ConnectionA, m_joint.ConnectionB, initAxis);

               //get a perpendicular to that bone
               Vector3 xAxis;
               // When the bone axis lies along Y, crossing it with unit Y would give a zero
               // vector, so unit X is used instead; for initAxis (0,2,0) this gives
               // (0,2,0)×(1,0,0) = (0,0,-2).
               if (initAxis.X == 0 && initAxis.Z == 0)
               {
                   // axis is parallel to our secondary axis
                   Vector3 unitX = new Vector3(1, 0, 0);
                   xAxis =  Vector3.Cross(initAxis, unitX);
                   
               }
               else
               {
                   Vector3 unitY = new Vector3(0, 1, 0);
                   xAxis = Vector3.Cross(initAxis, unitY);
               }

                // Crossing the bone axis with xAxis gives a third axis perpendicular to both;
                // continuing the example, (0,2,0)×(0,0,-2) = (-4,0,0). None of the three vectors
                // is normalized here.
                Vector3 yAxis = Vector3.Cross(initAxis, xAxis);

                m_motors[1] = new RevoluteMotor(m_joint.ConnectionA, m_joint.ConnectionB, xAxis);
                m_motors[2] = new RevoluteMotor(m_joint.ConnectionA, m_joint.ConnectionB, yAxis);
                
                // straight angle motor - to enforce firmness
                m_angleMotor = new AngularMotor(m_joint.ConnectionA, m_joint.ConnectionB);
                // 400 is the starting tension; the loop below gives each revolute motor the same
                // force, so the single value the Tension getter reads matches all four motors.
                m_angleMotor.Settings.MaximumForce = 400;
                m_world.Space.Add(m_angleMotor);

                for (int i = 0; i < 3; i++)
                {
                    revMotor1 = m_motors[i];

                    m_world.Space.Add(revMotor1);
                    revMotor1.Settings.Mode = MotorMode.Servomechanism;
                    revMotor1.Settings.MaximumForce = 400;
                    // The revolute motors start switched off; only the JointsMode setter turns
                    // them on.
                    revMotor1.IsActive = false;
                }


            m_motorControllers = new List<PlayerVector3Tool>();
            m_motorTimers = new TimedVector3Tool();

            // Only the field is set, not the JointsMode property, so no motor's active state
            // changes here.
            m_mode = JOINT_MODE.NONE;
        }

        /// <summary>
        /// Takes out of the world's space every constraint the constructor added: the three
        /// revolute motors, the angular motor and the joint.
        /// </summary>
        public void RemoveFromSim()
        {
            for (int i = 0; i < m_motors.Length; ++i)
            {
                m_world.Space.Remove(m_motors[i]);
            }
            m_world.Space.Remove(m_angleMotor);
            m_world.Space.Remove(m_joint);

        }

        public Entity ConnectionA
        {
            get { return m_joint.ConnectionA; }
        }

        public Entity ConnectionB
        {
            get { return m_joint.ConnectionB; }
        }

        public void Draw(TimeTracker gameTime)
        {
            // ConnectionA's position plus OffsetA places the marker on the joint anchor, the same
            // point CheckRay tests against.
            Matrix wM = Matrix.CreateTranslation(m_joint.ConnectionA.Position + m_joint.OffsetA);
            m_visualRep.Draw(wM, m_world.Game.Camera.ViewMatrix,
                m_world.Game.Camera.ProjectionMatrix, Color.Pink, 1, m_world.Game.Camera.Position);
        }

        public void Update(TimeTracker gameTime)
        {
            // With no player tools and a zero timer output the sum stays zero.
            Vector3 finalMove = new Vector3();

            for (int i =0; i< m_motorControllers.Count; ++i)
                finalMove += m_motorControllers[i].GetVal(gameTime);

            finalMove += m_motorTimers.GetVal(gameTime);

            // Tension switching runs only for joints that have at least one player controller.
            if (m_motorControllers.Count > 0)
            {
                //dont make the joints as rigid - in case we are trying some bend
                if (finalMove.Length() > .5f)
                {
                    if (this.Tension < 5000)
                    {
                        m_iRevertTimer = 0;
                        JointsMode = JOINT_MODE.ANGLE;
                        Tension = 10000;
                    }
                }
                else
                {
                    // The count grows only on weak-input updates and strong input does not reset
                    // it once the joint is stiff, so dips add up: 600 ms weak, a strong spell,
                    // then 500 ms weak reaches 1100 and drops the tension to 1000.
                    m_iRevertTimer += gameTime.ElapsedMilli;

                    if (this.Tension >= 5000 && m_iRevertTimer > 1000)
                    {
                        JointsMode = JOINT_MODE.ANGLE;
                        Tension = 1000;
                    }
                }
            }

            //movement
            m_motors[0].Settings.Servo.Goal = finalMove.X;
            // Together with the X line above, the servo goals are overwritten on every Update, so
            // a value set through GoalRev lasts only until the next call.
            m_motors[1].Settings.Servo.Goal = finalMove.Y;
            m_motors[2].Settings.Servo.Goal = finalMove.Z;

            // With no input at all the spin set by AddActivate is kept.
            if (m_motorControllers.Count > 0 || finalMove != Vector3.Zero)
            {
                // The same vector sets the spin speed in SPIN mode, so a joint with any player
                // controller has its spin replaced by finalMove on every call, even when that is
                // zero.
                m_motors[0].Settings.VelocityMotor.GoalVelocity = finalMove.X;
                m_motors[1].Settings.VelocityMotor.GoalVelocity = finalMove.Y;
                m_motors[2].Settings.VelocityMotor.GoalVelocity = finalMove.Z;
            }
        }

        public bool CheckRay(Ray r)
        {
            // The shared sphere is recentred before each test because the connected entities may
            // have moved since the last one.
            m_collisionSphere.Center = m_joint.ConnectionA.Position + m_joint.OffsetA;

            float? val = -1;
            // On a miss Intersects sets val to null; on a hit it sets the distance, replacing the
            // -1.
            r.Intersects(ref m_collisionSphere, out val);

            if (val != null)
                return true;

            return false;
        }

        //get/set whether the items are active or not
        public bool IsActive
        {
            get 
            {
                // Motor 0 stands for all three revolutes because the mode setter switches them
                // together, and the angular motor covers NONE mode.
                return m_motors[0].IsActive || m_angleMotor.IsActive;
            }

            set
            {
                if (value)
                {
                    // Running the mode setter again with the stored mode turns on only the motors
                    // that mode uses, rather than every motor.
                    JointsMode = m_mode; //this will reset the motors
                    m_joint.IsActive = true;
                }
                else
                {
                    m_motors[0].IsActive = false;
                    m_motors[1].IsActive = false;
                    m_motors[2].IsActive = false;

                    m_angleMotor.IsActive = false;
                    m_joint.IsActive = false;
                }
            }
        }

        /// <summary>
        /// ANGLE and SPIN both run the three revolutes and differ only in servo versus velocity
        /// mode; NONE leaves the angular motor alone to hold the joint firm. Any other value is
        /// stored without touching the motors.
        /// </summary>
        public JOINT_MODE JointsMode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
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
                    m_motors[0].Settings.Mode =MotorMode.VelocityMotor;
                    m_motors[1].Settings.Mode = MotorMode.VelocityMotor;
                    m_motors[2].Settings.Mode = MotorMode.VelocityMotor;

                    m_motors[0].IsActive = true;
                    m_motors[1].IsActive = true;
                    m_motors[2].IsActive = true;
                    m_angleMotor.IsActive = false;
                }
            }
        }

        //motor spinning goal Velocity
        public Vector3 MotorSpin
        {
            // Update overwrites these velocity goals whenever the joint has a player controller or
            // a nonzero input.
            set
            {
                m_motors[0].Settings.VelocityMotor.GoalVelocity = value.X;
                m_motors[1].Settings.VelocityMotor.GoalVelocity = value.Y;
                m_motors[2].Settings.VelocityMotor.GoalVelocity = value.Z;
            }
            get
            {
                return new Vector3(m_motors[0].Settings.VelocityMotor.GoalVelocity,
                                m_motors[1].Settings.VelocityMotor.GoalVelocity,
                                m_motors[2].Settings.VelocityMotor.GoalVelocity);
            }
        }

        //motor tension
        public float Tension
        {
            // The getter reads only the angular motor; the setter writes one force to all four
            // motors so they stay equal.
            get
            {
                return m_angleMotor.Settings.MaximumForce;
            }
            set
            {
                m_angleMotor.Settings.MaximumForce = value;
                for (int i = 0; i < 3; i++)
                {
                    m_motors[i].Settings.MaximumForce = value;
                }
            }
        }

        public Vector3 GoalRev
        {
            get
            {
                return new Vector3(m_motors[0].Settings.Servo.Goal,
                                m_motors[1].Settings.Servo.Goal,
                                m_motors[2].Settings.Servo.Goal);
            }

            set
            {
                m_motors[0].Settings.Servo.Goal = value.X;
                m_motors[1].Settings.Servo.Goal = value.Y;
                m_motors[2].Settings.Servo.Goal = value.Z;
            }
        }

        public void AddActivate()
        {
            // Each call enters SPIN mode and then either reverses a running spin or starts one:
            // from 0 it becomes (3,0,0), then (-3,0,0), then (3,0,0) again. Zero - One is
            // (-1,-1,-1), so the product negates every component.
            JointsMode = JOINT_MODE.SPIN;
            if (MotorSpin.X != 0)
                MotorSpin *= Vector3.Zero - Vector3.One;
            else
                MotorSpin = new Vector3(3f, 0, 0);
        }

        /// <summary>
        /// Build the motor controllers
        /// </summary>
        /// <param name="t"> Send Type</param>
        /// <param name="def">Default value</param>
        /// <param name="goal">ActiveValue</param>
        public void AddControllerAction(CONTROL_TYPES t, Vector3 def, Vector3 goal)
        {
            // Update adds every tool in this list into finalMove, and nothing in this class
            // removes tools from it.
            m_motorControllers.Add(new PlayerVector3Tool(t, def, goal));
        }

        /// <summary>
        /// Add a timed state to the motor timers
        /// </summary>
        /// <param name="timeOffset">Time offset</param>
        /// <param name="def">Default value</param>
        /// <param name="goal">ActiveValue</param>
        public void AddTimerAction(int timeOffset, Vector3 def, Vector3 goal)
        {
            // The state is recorded in the one timer tool shared by all of this joint's timed
            // actions, and Update adds that tool's output to finalMove.
            m_motorTimers.AddState(timeOffset, goal);
        }


        #region Network Section
        public bool IsUpdatedProperties
        {
            get;
            set;
        }

        public void WriteChangedProperties(PacketWriter writer)
        {
            // Clears the changed flag; no data goes into the packet.
            IsUpdatedProperties = false;
        }

        public void ReadChangedProperties(PacketReader reader)
        {
            
        }

        #endregion

    }
}
