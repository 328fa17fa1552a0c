/*
 * A sphere target in the physics space that a chosen ragdoll player scores on by touching it. The
 * sphere reports contacts but does not push back. After SetCollider names the player, the first
 * contact from one of that player's collidables plays a sound, adds one to the player's score and
 * disables the target. Once disabled, Draw stops showing the sphere and instead animates a burst
 * of 30 small spheres from its last position that fall and shrink until gone. The scale overrides
 * tie the shape's scale to the sphere radius.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Input;
using Primitives3D;
using AvatarSlapFight;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;
using Renderer3D;
using Renderer;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using static Screens.SceneComponents;


using BEPUphysics.EntityStateManagement;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;

using Microsoft.Xna.Framework.Audio;


namespace Shapes
{
    public class Target : ShapeController
    {
        private GeometricPrimitive m_sphere;
        Screens.RagdollPlayer m_player;
        private bool m_bEnabled;
        private List<Vector3> m_particlePositions;
        private List<Vector3> m_particleVels;
        private List<float> m_particleScales;

        private SoundEffect m_sound;

        public Target(World  sim, Vector3 pos, float radius )
            : base(sim)
        {
            m_sound = SoundManager.GetSoundEffect("sounds/selected");
            m_particlePositions = new List<Vector3>();
            m_particleVels = new List<Vector3>();
            m_particleScales = new List<float>();
            // Particles start where the sphere is hit and fly out on a random horizontal heading at
            // speed 8 with an upward speed of 8 to 14.
            for (int i = 0; i < 30; i++)
            {
                m_particlePositions.Add(pos);
                
                float angle = RandomGen.GetRand(0, MathHelper.TwoPi);

                m_particleVels.Add(new Vector3(8f * (float)Math.Sin(angle),
                    RandomGen.GetRand(4f, 7f) * 2f, 8f * (float)Math.Cos(angle)));

                m_particleScales.Add(1);
            }
            m_player = null;
            // A sphere of mass 10; it is added to the space and kept as m_entities[0], which the
            // other members read back as a Sphere.
            Sphere s = new Sphere(pos, radius,10);
            m_entities.Add(s);
            sim.Space.Add(s);

            AddShapeToRender(s, sim);

            s.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);




            m_sphere = new SpherePrimitive(sim.Game.GraphicsDevice);
            ScalesX = true;

            m_objType = Screens.SceneComponents.ENT_TYPES.TARGET;
            //access collision information for the collidable to get and set rules
            s.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver;
        
            m_bEnabled = true;
        }

        public void SetCollider(Screens.RagdollPlayer ragdollPlayer)
        {
            m_player = ragdollPlayer;
            // The handler is attached only here, so a target counts no hits until SetCollider has
            // been called.
            m_entities[0].CollisionInformation.Events.InitialCollisionDetected += OnTargetCollideEvent;
        }

        private void OnTargetCollideEvent(EntityCollidable sender, Collidable other, CollidablePairHandler collisionPair)
        {
            // m_bEnabled is cleared on the first matching hit, so later contacts are ignored.
            if (m_bEnabled && m_player.HasCollidable(other))
            {
                SoundManager.AddSoundToPlay(m_sound,1,0,0);
                m_bEnabled = false;
                m_player.Score++;
                for (int i = 0; i < m_particleScales.Count; i++)
                {
                    // Every particle restarts at the sphere's radius and current position, so all
                    // of them share one scale value for the whole burst.
                    m_particleScales[i] = ((Sphere)m_entities[0]).Radius;
                    m_particlePositions[i] = m_entities[0].Position;
                }
            }
        }
        

        public override void Draw(TimeTracker gameTime, ShapeInstanceHandler handler)
        {
            if (m_bEnabled)
            {
                // Scaled by the diameter on all three axes, then moved and turned with the
                // entity's world transform.
                Matrix world = Matrix.CreateScale(((Sphere)m_entities[0]).Radius * 2, ((Sphere)m_entities[0]).Radius * 2, ((Sphere)m_entities[0]).Radius * 2);
                // With no handler the sphere is drawn at once; otherwise it is registered with the
                // handler to be drawn later.
                if (handler == null)
                {
                    m_sphere.Draw(world * m_entities[0].WorldTransform, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color,m_RenderType, m_world.Game.Camera.Position);
                }
                else
                {
                    handler.AddRegisteredShape(world * m_entities[0].WorldTransform, m_color, m_RenderType);
                }
            }
            else
            {
                // All scales start equal and shrink by the same amount each frame, so the first
                // one stands for the whole burst; with radius 0.5 the burst lasts half a second.
                if (m_particleScales[0] > 0)
                {
                    for (int i = 0; i < m_particleScales.Count; i++)
                    {
                        // Gravity of 20 units per second squared and a shrink of one unit per
                        // second, both scaled by the frame's fraction of a second; the particles
                        // advance here in Draw.
                        m_particleVels[i] += new Vector3(0, -20, 0) * gameTime.FractionOfSecond;
                        m_particlePositions[i] += m_particleVels[i] * gameTime.FractionOfSecond;
                        m_particleScales[i] -= gameTime.FractionOfSecond;

                        Matrix world = Matrix.CreateTranslation(m_particlePositions[i]);
                        Matrix scale = Matrix.CreateScale(m_particleScales[i]);
                        if (handler == null)
                        {
                            m_sphere.Draw(scale * world, m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix, m_color, m_RenderType, m_world.Game.Camera.Position);
                        }
                        else
                        {
                            handler.AddRegisteredShape(scale * world, m_color, m_RenderType);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// f is added straight to the radius after the base handling, so it is a change in radius
        /// rather than a factor.
        /// </summary>
        public override void ScaleX(float f)
        {
            base.ScaleX(f);
            ((Sphere)m_entities[0]).Radius += f;
        }
        /// <summary>
        /// The radius is reported on all three axes, and SetScale reads only v.X back as the
        /// radius.
        /// </summary>
        public override Vector3 GetScale()
        {
            return new Vector3(((Sphere)m_entities[0]).Radius);
        }
        public override void SetScale(Vector3 v)
        {
            base.SetScale(v);
            ((Sphere)m_entities[0]).Radius = v.X;
        }
        /// <summary>
        /// BecomeKinematic is called on the dropped entity, so physics forces such as gravity no
        /// longer move it.
        /// </summary>
        public override void OnDrop(Entity e)
        {
            e.BecomeKinematic();
        }
    }
}
