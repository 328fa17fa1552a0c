/*
 * Builds a jointed physics doll out of boxes and a sphere, registers every body and constraint
 * with the simulation and the debug drawers, and then drives its joints each frame. The
 * constructor fills several parallel lists: the bodies in m_entities, a matching render primitive
 * for each body, the arm motor controllers, the leg motor timers and one ankle balance controller
 * per foot. Update waits about two seconds, then switches between the two ankle controllers on a
 * repeating two-second cycle and ticks all the arm and leg controllers. Draw reads m_primitives
 * and m_entities by the same index, so both lists must stay in the same order.
 */
using Renderer;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.EntityStateManagement;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Constraints.TwoEntity.Motors;
using AvatarSlapFight;
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Primitives3D;
using Renderer3D;

namespace Shapes
{
    /// <summary>
    /// The torso must stay first in m_entities because GetDefaultPart returns index 0.
    /// </summary>
    public class PlayerDoll : ShapeController
    {
        /// <summary>
        /// Two controllers share each arm revolute motor, one per opposite right-stick direction.
        /// </summary>
        private List<PlayerMotorController> m_motorControllers;
        /// <summary>
        /// One controller per hip and knee motor, in the order left hip, left knee, right hip,
        /// right knee.
        /// </summary>
        private List<TimedMotorController> m_motorTimers;

        /// <summary>
        /// Index 0 holds the left foot's controller and index 1 the right foot's; Update picks
        /// between them by that index.
        /// </summary>
        private List<CenterGravityController> m_gravFix;

        private Box m_leftFoot;
        private Box m_rightFoot;

        /// <summary>
        /// The sphere is the only non-box body, so it is the only entity drawn with a
        /// SpherePrimitive.
        /// </summary>
        private Entity head;

        /// <summary>
        /// Built in the same order as m_entities, one entry per body, so index i here renders
        /// entity i.
        /// </summary>
        private List<GeometricPrimitive> m_primitives;

        /// <summary>
        /// Counts milliseconds since creation; no joint control runs until it passes 2000.
        /// </summary>
        private int m_iStartTimer;
        /// <summary>
        /// Cycles through (0, 2000] milliseconds to pick which foot's balance controller runs.
        /// </summary>
        private int m_iTimer;

        /// <summary>
        /// Adds 12 bodies in this order: torso, head, the arm on the -X side (upper, lower), the
        /// arm on the +X side, then each leg's upper part, lower part and foot.
        /// </summary>
        public PlayerDoll(World sim, Game1 game)
            : base(sim)
        {
            List<Entity> ents = new List<Entity>();
            // A 1.5 by 2 by 1 box of mass 10 centred at y = 5, so its top is at y = 6 and its
            // bottom at y = 4.
            Entity torso = new Box(new Vector3(0f, 5.0f, 0.0f), 1.5f, 2.0f, 1f, 10f);
            sim.Space.Add(torso);
            ents.Add(torso);

            //Add a head
            head = new Sphere(torso.Position + new Vector3(0.0f, 2.0f, 0.0f), 0.5f, 5.0f);
            sim.Space.Add(head);
            ents.Add(head);
            // The anchor at y = 6.1 lies between the torso top (6.0) and the bottom of the
            // 0.5-radius head at y = 6.5.
            sim.Space.Add(new BallSocketJoint(torso, head, head.Position + new Vector3(0.0f, -0.9f, 0.0f)));
            // Without target settings this motor only resists relative rotation of the head,
            // capped at 150 force.
            AngularMotor angularMotor = new AngularMotor(torso, head);
            angularMotor.Settings.MaximumForce = 150;
            sim.Space.Add(angularMotor);

            //Add an arm
            Entity upperLimb = new Box(torso.Position + new Vector3(-1.6f, 0.8f, 0.0f), 1f, 0.5f, 0.5f, 5f);
            // The upper arm spans x from -2.1 to -1.1; the lower arm, 1.4 further out, spans -3.5
            // to -2.5.
            sim.Space.Add(upperLimb);
            Entity lowerLimb = new Box(upperLimb.Position + new Vector3(-1.4f, 0.0f, 0.0f), 1f, 0.5f, 0.5f, 5f);
            sim.Space.Add(lowerLimb);
            ents.Add(upperLimb);
            ents.Add(lowerLimb);

            // The shoulder anchor sits at x = -0.9, in the gap between the torso edge (-0.75) and
            // the inner end of the upper arm (-1.1).
            UniversalJoint universalJoint = new UniversalJoint(torso, upperLimb, upperLimb.Position + new Vector3(0.7f, 0.0f, 0.0f));
            m_motorControllers = new List<PlayerMotorController>();
            sim.Space.Add(universalJoint);
            // Two servo motors on the shoulder, around Z and around Up, each start with a goal of
            // 0 so the arm holds out straight until a stick input arrives.
            RevoluteMotor revoluteMotor = new RevoluteMotor(torso, upperLimb, Vector3.UnitZ);
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 500.0f;
            revoluteMotor.Settings.Servo.Goal = 0.0f;
            // The last two arguments are 0 and ±π/2; left and right use opposite signs on this
            // motor.
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_LEFT, 0, -(float)Math.PI / 2f));
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_RIGHT, 0, (float)Math.PI / 2f));
            revoluteMotor = new RevoluteMotor(torso, upperLimb, Vector3.Up);
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 500.0f;
            revoluteMotor.Settings.Servo.Goal = 0.0f;
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_UP, 0, -(float)Math.PI / 2f));
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_DOWN, 0, (float)Math.PI / 2f));
            // The elbow anchor at x = -2.3 sits between the upper arm's outer end (-2.1) and the
            // lower arm's inner end (-2.5).
            sim.Space.Add(new BallSocketJoint(upperLimb, lowerLimb, upperLimb.Position + new Vector3(-0.7f, 0.0f, 0.0f)));
            angularMotor = new AngularMotor(upperLimb, lowerLimb);
            angularMotor.Settings.MaximumForce = 150.0f;
            sim.Space.Add(angularMotor);

            //Add another arm
            upperLimb = new Box(torso.Position + new Vector3(1.6f, 0.8f, 0.0f), 1f, 0.5f, 0.5f, 5f);
            sim.Space.Add(upperLimb);
            lowerLimb = new Box(upperLimb.Position + new Vector3(1.4f, 0f, 0f), 1f, 0.5f, 0.5f, 5f);
            sim.Space.Add(lowerLimb);
            ents.Add(upperLimb);
            ents.Add(lowerLimb);

            universalJoint = new UniversalJoint(torso, upperLimb, upperLimb.Position + new Vector3(-0.7f, 0.0f, 0.0f));
            sim.Space.Add(universalJoint);
            revoluteMotor = new RevoluteMotor(torso, upperLimb, Vector3.UnitZ);
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 500.0f;
            revoluteMotor.Settings.Servo.Goal = 0.0f;
            // The signs here are the reverse of the first arm's, so the same stick direction gets
            // mirrored values on the two sides.
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_LEFT, 0, (float)Math.PI / 2f));
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_RIGHT, 0, -(float)Math.PI / 2f));
            revoluteMotor = new RevoluteMotor(torso, upperLimb, Vector3.Up);
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 500.0f;
            revoluteMotor.Settings.Servo.Goal = 0.0f;
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_UP, 0, (float)Math.PI / 2f));
            m_motorControllers.Add(new PlayerMotorController(revoluteMotor, CONTROL_TYPES.RS_DOWN, 0, -(float)Math.PI / 2f));
            sim.Space.Add(new BallSocketJoint(upperLimb, lowerLimb, upperLimb.Position + new Vector3(0.7f, 0f, 0f)));
            angularMotor = new AngularMotor(upperLimb, lowerLimb);
            angularMotor.Settings.MaximumForce = 150.0f;
            sim.Space.Add(angularMotor);

            //Add the legs
            upperLimb = new Box(torso.Position + new Vector3(-0.6f, -2.1f, 0.0f), 0.4f, 1.3f, 0.4f, 8f);
            // With the torso at y = 5, the upper leg centres at 2.9, the lower leg at 1.2 and the
            // foot at -0.2.
            sim.Space.Add(upperLimb);
            lowerLimb = new Box(upperLimb.Position + new Vector3(0f, -1.7f, 0f), 0.4f, 1.3f, 0.4f, 8f);
            sim.Space.Add(lowerLimb);
            m_leftFoot = new Box(lowerLimb.Position + new Vector3(0f, -1.4f, 0f), 1f, 0.2f, 2f, 5f);
            sim.Space.Add(m_leftFoot);
            ents.Add(upperLimb);
            ents.Add(lowerLimb);
            ents.Add(m_leftFoot);

            // The hip hinge turns only around X; its anchor at y = 3.8 lies between the torso
            // bottom (4.0) and the upper leg top (3.55).
            sim.Space.Add(new RevoluteJoint(torso, upperLimb, upperLimb.Position + new Vector3(0f, 0.9f, 0f), new Vector3(1f, 0, 0)));
            m_motorTimers = new List<TimedMotorController>();
            revoluteMotor = new RevoluteMotor(torso, upperLimb, new Vector3(1f, 0, 0f));
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 1000f;
            m_motorTimers.Add(new TimedMotorController(revoluteMotor));
            // The left hip's AddState values stay at 0 until 1000, reach -1.3 at 1500, hold it to
            // 2500 and return to 0 at 3000.
            m_motorTimers.Last().AddState(0, -0f);
            m_motorTimers.Last().AddState(1000, 0f);
            m_motorTimers.Last().AddState(1500, -1.3f);
            m_motorTimers.Last().AddState(2500, -1.3f);
            m_motorTimers.Last().AddState(3000, 0f);

            // The knee anchor at y = 2.0 lies between the upper leg bottom (2.25) and the lower
            // leg top (1.85).
            sim.Space.Add(new RevoluteJoint(upperLimb, lowerLimb, upperLimb.Position + new Vector3(0f, -0.9f, 0f), new Vector3(1f, 0, 0)));
            revoluteMotor = new RevoluteMotor(upperLimb, lowerLimb, new Vector3(1f, 0, 0f));
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 1000f;
            m_motorTimers.Add(new TimedMotorController(revoluteMotor));
            // The left knee gets 1.2 only at 1500, between the 1000 and 2000 entries of 0, at the
            // same time as the left hip reaches -1.3.
            m_motorTimers.Last().AddState(0, 0);
            m_motorTimers.Last().AddState(1000, 0);
            m_motorTimers.Last().AddState(1500, 1.2f);
            m_motorTimers.Last().AddState(2000, 0);
            m_motorTimers.Last().AddState(3000, 0);

            // The ankle joint allows both pitch (X) and roll (Z); the two motors below drive those
            // axes and are handed to the balance controller rather than given fixed goals.
            universalJoint = new UniversalJoint(lowerLimb, m_leftFoot, lowerLimb.Position + new Vector3(0, -0.9f, 0));
            sim.Space.Add(universalJoint);
            RevoluteMotor footPitchMotor = new RevoluteMotor(lowerLimb, m_leftFoot, new Vector3(1f, 0, 0f));
            RevoluteMotor footRollMotor = new RevoluteMotor(lowerLimb, m_leftFoot, new Vector3(0, 0, 1f));
            sim.Space.Add(footPitchMotor);
            footPitchMotor.IsActive = true;
            footPitchMotor.Settings.Mode = MotorMode.Servomechanism;
            footPitchMotor.Settings.MaximumForce = 1000.0f;
            sim.Space.Add(footRollMotor);
            footRollMotor.IsActive = true;
            footRollMotor.Settings.Mode = MotorMode.Servomechanism;
            footRollMotor.Settings.MaximumForce = 1000.0f;
            m_gravFix = new List<CenterGravityController>();
            // The left foot's controller gets the value 1 and the right foot's gets -1, the only
            // argument that differs between the two sides.
            m_gravFix.Add(new CenterGravityController(footPitchMotor, footRollMotor, m_leftFoot, universalJoint, 1));

            //Right side
            upperLimb = new Box(torso.Position + new Vector3(0.6f, -2.1f, 0.0f), 0.4f, 1.3f, 0.4f, 8f);
            sim.Space.Add(upperLimb);
            lowerLimb = new Box(upperLimb.Position + new Vector3(0f, -1.7f, 0f), 0.4f, 1.3f, 0.4f, 8f);
            sim.Space.Add(lowerLimb);
            m_rightFoot = new Box(lowerLimb.Position + new Vector3(0f, -1.4f, 0f), 1f, 0.2f, 2f, 5f);
            sim.Space.Add(m_rightFoot);
            ents.Add(upperLimb);
            ents.Add(lowerLimb);
            ents.Add(m_rightFoot);

            sim.Space.Add(new RevoluteJoint(torso, upperLimb, upperLimb.Position + new Vector3(0f, 0.9f, 0f), new Vector3(1f, 0, 0)));
            revoluteMotor = new RevoluteMotor(torso, upperLimb, new Vector3(1f, 0, 0f));
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 1000f;
            m_motorTimers.Add(new TimedMotorController(revoluteMotor));
            // The right hip's values peak early, at -1.3 from 500 to 1000, then pass 0.5 at 1500
            // and settle at 0 from 2000.
            m_motorTimers.Last().AddState(0, 0f);
            m_motorTimers.Last().AddState(500, -1.3f);
            m_motorTimers.Last().AddState(1000, -1.3f);
            m_motorTimers.Last().AddState(1500, 0.5f);
            m_motorTimers.Last().AddState(2000, 0f);
            m_motorTimers.Last().AddState(3000, 0f);

            sim.Space.Add(new RevoluteJoint(upperLimb, lowerLimb, upperLimb.Position + new Vector3(0f, -0.9f, 0f), new Vector3(1f, 0, 0)));
            revoluteMotor = new RevoluteMotor(upperLimb, lowerLimb, new Vector3(1f, 0, 0f));
            sim.Space.Add(revoluteMotor);
            revoluteMotor.IsActive = true;
            revoluteMotor.Settings.Mode = MotorMode.Servomechanism;
            revoluteMotor.Settings.MaximumForce = 1000f;
            m_motorTimers.Add(new TimedMotorController(revoluteMotor));
            m_motorTimers.Last().AddState(0, 0);
            m_motorTimers.Last().AddState(500, 1.2f);
            m_motorTimers.Last().AddState(1000, 0f);
            m_motorTimers.Last().AddState(1500, 0);
            m_motorTimers.Last().AddState(2000, 0);
            m_motorTimers.Last().AddState(3000, 0);

            universalJoint = new UniversalJoint(lowerLimb, m_rightFoot, lowerLimb.Position + new Vector3(0.0f, -0.9f, 0.0f));
            sim.Space.Add(universalJoint);
            footPitchMotor = new RevoluteMotor(lowerLimb, m_rightFoot, new Vector3(1f, 0, 0f));
            footRollMotor = new RevoluteMotor(lowerLimb, m_rightFoot, new Vector3(0, 0, 1f));
            sim.Space.Add(footPitchMotor);
            footPitchMotor.IsActive = true;
            footPitchMotor.Settings.Mode = MotorMode.Servomechanism;
            footPitchMotor.Settings.MaximumForce = 1000.0f;
            sim.Space.Add(footRollMotor);
            footRollMotor.IsActive = true;
            footRollMotor.Settings.Mode = MotorMode.Servomechanism;
            footRollMotor.Settings.MaximumForce = 1000.0f;
            m_gravFix.Add(new CenterGravityController(footPitchMotor, footRollMotor, m_rightFoot, universalJoint, -1));

            // Every body is added to both balance controllers, so each sees the whole doll and not
            // just its own leg.
            for (int i = 0; i < ents.Count; i++)
            {
                for (int j = 0; j < m_gravFix.Count; j++)
                {
                    m_gravFix[j].AddEntity(ents[i]);
                }
            }

            // The low friction applies only to the feet; the other bodies keep their default
            // material.
            m_leftFoot.Material.StaticFriction = 0.1f;
            m_leftFoot.Material.KineticFriction = 0.1f;
            m_rightFoot.Material.StaticFriction = 0.1f;
            m_rightFoot.Material.KineticFriction = 0.1f;

            m_entities = ents;

            // Runs after m_entities is assigned so that the drawers see the final list.
            foreach (Entity e in m_entities)
            {
                // An entity tagged "noDisplayObject" is kept out of the model drawer, and its tag
                // is cleared.
                if ((string)e.Tag != "noDisplayObject")
                    sim.Game.ModelDrawer.Add(e);
                else
                    e.Tag = null;
                // A line drawer is shown only if its constraint is active at construction time;
                // the drawer may return null, which is skipped.
                foreach (var solverUpdateable in e.SolverUpdateables)
                {
                    var lineDisplayObject = sim.Game.ConstraintDrawer.Add(solverUpdateable);
                    if (lineDisplayObject != null)
                        lineDisplayObject.IsDrawing = solverUpdateable.IsActive;
                }
            }

            // Any entity that is neither a Box nor a Sphere would get no primitive and shift every
            // later index; all 12 bodies here are one of the two.
            m_primitives = new List<GeometricPrimitive>();
            for (int i = 0; i < m_entities.Count; i++)
            {
                if (m_entities[i] is Box)
                    m_primitives.Add(new CubePrimitive(sim.Game.GraphicsDevice));
                else if (m_entities[i] is Sphere)
                    m_primitives.Add(new SpherePrimitive(sim.Game.GraphicsDevice));
            }

            m_objType = Screens.SceneComponents.ENT_TYPES.DOLL;
        }

        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            // The loop runs over m_primitives, and index i is also used for m_entities because the
            // two lists were built in step.
            for(int i = 0; i < m_primitives.Count; i++)
            {
                Matrix matrix;
                if (m_primitives[i] is SpherePrimitive)
                {
                    // The sphere primitive is scaled by the diameter, twice the radius, in all
                    // three axes.
                    matrix = Matrix.CreateScale(((Sphere)m_entities[i]).Radius * 2, ((Sphere)m_entities[i]).Radius * 2, ((Sphere)m_entities[i]).Radius * 2);
                }
                else
                {
                    matrix = Matrix.CreateScale(((Box)m_entities[i]).Width, ((Box)m_entities[i]).Height, ((Box)m_entities[i]).Length);
                }
                // The scale comes first and the body's world transform second, so the unit
                // primitive is sized to the body before it is posed.
                m_primitives[i].Draw(matrix * m_entities[i].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            // ElapsedMilli is added every frame, including before the start delay has passed.
            m_iStartTimer += gameTime.ElapsedMilli;
            if (m_iStartTimer > 2000)
            {
                // After the 2000 ms delay the cycle wraps by subtracting, so with m_iTimer at 1990
                // and 16 ms elapsed it becomes 2006 and then 6, which keeps the leftover time.
                m_iTimer += gameTime.ElapsedMilli;
                if (m_iTimer > 2000)
                    m_iTimer -= 2000;

                // In each cycle (0, 1000] ms runs the left foot's controller and (1000, 2000] ms
                // runs the right foot's; only one runs per frame.
                if (m_iTimer > 1000)
                    m_gravFix[1].Update(gameTime);
                else
                    m_gravFix[0].Update(gameTime);

                // The arm and leg controllers are updated every frame once the start delay has
                // passed, whatever the phase of the two-second cycle.
                for (int i = 0; i < m_motorControllers.Count; i++)
                {
                    m_motorControllers[i].Update(gameTime);
                }

                for (int i = 0; i < m_motorTimers.Count; i++)
                {
                    m_motorTimers[i].Update(gameTime);
                }
            }
        }

        public override Entity GetDefaultPart()
        {
            // Returns the torso, the first body the constructor added.
            return m_entities[0];
        }
    }
}
