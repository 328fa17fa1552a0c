using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Primitives3D;
using BEPUphysics;
using BEPUphysics.BroadPhaseSystems;
using AvatarSlapFight;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Quaternion = Microsoft.Xna.Framework.Quaternion;
using Ray = Microsoft.Xna.Framework.Ray;
using BEPUphysics.CollisionTests;
using Microsoft.Xna.Framework.Input;

namespace Shapes
{
    public class AvatarDoll : ShapeController
    {
        List<GeometricPrimitive> m_primitives;
        Avatar.AvatarHandler m_avatarHandler;
        Vector3 m_vStartPos;
        bool m_bLoaded = false;

        public AvatarDoll(World sim, Vector3 pos, Game1 game, Avatar.AvatarHandler avatarHandler)
            : base(sim)
        {
            m_vStartPos = pos;
            m_avatarHandler = avatarHandler;

            if (m_avatarHandler.IsReady && !m_bLoaded)//avatar has loaded, so create it's bones physically
            {
                m_bLoaded = true;
                Init(m_avatarHandler, m_vStartPos);
            }
            else//avatar has not loaded, create some thing to shoot
            {
                BEPUphysics.Entities.Prefabs.Box pOb = new BEPUphysics.Entities.Prefabs.Box(pos, 1, 1, 1, 10);
                this.m_entities.Add(pOb);
                sim.Space.Add(pOb);

                this.AddShapeToRender(pOb, sim);
                // The box starts out facing the same way as the camera.
                pOb.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);

                m_bLoaded = false;//Avatar will be loaded later

                // One primitive per entity, in the same order, because Draw pairs m_primitives[i]
                // with m_entities[i].
                m_primitives = new List<GeometricPrimitive>();

                //Add some prims to shoot
                m_primitives.Add(new CubePrimitive(sim.Game.GraphicsDevice));

            }
        }

        /// <summary>
        /// Polls every frame until the avatar is ready, then builds the ragdoll once; m_bLoaded
        /// stops a second build.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            if (!m_bLoaded) {//Avatar will be loaded later
                if (m_avatarHandler.IsReady)//avatar has loaded, so create it's bones physically
                {
                    m_bLoaded = true;
                    Init(m_avatarHandler, m_vStartPos);
                }
            }
        }

        /// <summary>
        /// Builds the ragdoll from bone distances: each measurement takes only one axis of the gap
        /// between two bones, so a bone pair lying level on that axis gives zero. Sizes subtract
        /// 0.2 or 0.3, so a gap under 0.3 gives a negative box dimension.
        /// </summary>
        public void Init(Avatar.AvatarHandler avatarHandler, Vector3 pos)
        {
            List<BEPUphysics.Entities.Entity> entities = new List<BEPUphysics.Entities.Entity>();
            BEPUphysics.Entities.Prefabs.Box pOb;
            float fChestHeight;
            // Example: the neck at Y 1.2 and the upper back at Y 0.9 give a height of 0.3.
            fChestHeight = Math.Abs((avatarHandler.GetBonePos(AvatarBone.Neck) - avatarHandler.GetBonePos(AvatarBone.BackUpper)).Y);

            float fTorsoLength;
            fTorsoLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackUpper) - avatarHandler.GetBonePos(AvatarBone.BackLower)).Y);

            float fHipLength;
            fHipLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackLower) - avatarHandler.GetBonePos(AvatarBone.HipLeft)).Y);


            float fShoulderWidth;
            fShoulderWidth = Math.Abs((avatarHandler.GetBonePos(AvatarBone.ShoulderRight) - avatarHandler.GetBonePos(AvatarBone.ShoulderLeft)).X);

            float fUpperArmLength;
            fUpperArmLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.ShoulderLeft) - avatarHandler.GetBonePos(AvatarBone.ElbowLeft)).X);

            float fLowerArmLength;
            fLowerArmLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.ElbowLeft) - avatarHandler.GetBonePos(AvatarBone.WristLeft)).X);


            float fUpperLegLength;
            fUpperLegLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.HipLeft) - avatarHandler.GetBonePos(AvatarBone.KneeLeft)).Y);

            float fLowerLegLength;
            fLowerLegLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.KneeLeft) - avatarHandler.GetBonePos(AvatarBone.AnkleLeft)).Y);

            float fHipWidth;
            // Measured from the left hip to the lower back on X, so it is the sideways offset used
            // to place both upper legs.
            fHipWidth = Math.Abs((avatarHandler.GetBonePos(AvatarBone.HipLeft) - avatarHandler.GetBonePos(AvatarBone.BackLower)).X);

            float fNeckLength;
            fNeckLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackUpper) - avatarHandler.GetBonePos(AvatarBone.ShoulderLeft)).Y);


            //Make lower body
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos, fShoulderWidth - 0.3f, fHipLength - 0.2f, fShoulderWidth * 0.5f, 10);
            // The lower body is added first so it is entities[0]; the right upper leg and the
            // stomach joints index it directly, and Draw and GetDefaultPart also read element 0.
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            BEPUphysics.Entities.Prefabs.Box cPrev = pOb;//lower body

            //Make left upper leg
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos + new Vector3(-fHipWidth, -(fHipLength + fUpperLegLength) / 2, 0), 0.2f, fUpperLegLength - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join left upper leg to lower body 
            BEPUphysics.Entities.Prefabs.Box c1 = cPrev;
            BEPUphysics.Entities.Prefabs.Box c2 = pOb;
            // Connection and axis points sit 0.25 either side of the same midpoint, which is half
            // of the ±0.5 written in each formula; every joint below uses the same pattern.
            Vector3 connection = pos + new Vector3(-fHipWidth, -(fHipLength - 0.5f) / 2, 0);
            Vector3 axis = pos + new Vector3(-fHipWidth, -(fHipLength + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make left lower leg
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(fUpperLegLength + fLowerLegLength) / 2, 0), 0.2f, fLowerLegLength - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join left lower leg to left upper leg
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(fUpperLegLength - 0.5f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(fUpperLegLength + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make left foot
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(fLowerLegLength + 0.15f) / 2, -0.3f), 0.3f, 0.3f, 0.6f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join left foot to left lower leg
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(fLowerLegLength - 0.15f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(fLowerLegLength + 0.15f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right upper leg
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos + new Vector3(fHipWidth, -(fHipLength + fUpperLegLength) / 2, 0), 0.2f, fUpperLegLength - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join right upper leg to lower body
            c1 = (BEPUphysics.Entities.Prefabs.Box)entities[0];
            c2 = pOb;
            connection = pos + new Vector3(fHipWidth, -(fHipLength - 0.5f) / 2, 0);
            axis = pos + new Vector3(fHipWidth, -(fHipLength + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right lower leg
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(fUpperLegLength + fLowerLegLength) / 2, 0), 0.2f, fLowerLegLength - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join right lower leg to right upper leg
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(fUpperLegLength - 0.5f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(fUpperLegLength + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right foot
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(fLowerLegLength + 0.15f) / 2, -0.3f), 0.3f, 0.3f, 0.6f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join right foot to right lower leg
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(fLowerLegLength - 0.15f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(fLowerLegLength + 0.15f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);


            //Make stomach
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos + new Vector3(0, (fTorsoLength + fHipLength) / 2, 0), fShoulderWidth - 0.3f, fTorsoLength - 0.2f, fShoulderWidth * 0.5f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join stomach to lower body
            c1 = (BEPUphysics.Entities.Prefabs.Box)entities[0];
            c2 = pOb;
            connection = pos + new Vector3(0, (fHipLength - 0.5f) / 2, 0);
            axis = pos + new Vector3(0, (fHipLength + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make upper torso
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, (fChestHeight + fTorsoLength) / 2, 0), fShoulderWidth - 0.3f, fChestHeight - 0.2f, fShoulderWidth * 0.5f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);
            // Kept so the head and both upper arms are placed and jointed relative to the upper
            // torso, even after pOb moves on.
            Vector3 upperTorsoPos = pOb.Position;

            //join upper torso to stomach
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, (fTorsoLength - 0.5f) / 2, 0);
            axis = c1.Position + new Vector3(0, (fTorsoLength + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make head
            pOb = new BEPUphysics.Entities.Prefabs.Box(upperTorsoPos + new Vector3(0, fChestHeight / 2 + 1, 0), 0.8f, 0.8f, 0.8f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join head to upper torso
            c1 = c2;
            c2 = pOb;
            connection = upperTorsoPos + new Vector3(0, (fChestHeight - 0.5f) / 2, 0);
            axis = upperTorsoPos + new Vector3(0, (fChestHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            // c1 is the upper torso here, since c2 was moved on to the head; both upper arms hang
            // from it.
            cPrev = c1;//upper torso

            //Make left upper arm
            pOb = new BEPUphysics.Entities.Prefabs.Box(upperTorsoPos + new Vector3(-(fShoulderWidth + fUpperArmLength) / 2, -fChestHeight / 2 + fNeckLength, 0), fUpperArmLength - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join upper torso to left upper arm
            c1 = cPrev;
            c2 = pOb;
            connection = upperTorsoPos + new Vector3(-(fShoulderWidth - 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            axis = upperTorsoPos + new Vector3(-(fShoulderWidth + 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make left lower arm
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(-(fUpperArmLength + fLowerArmLength) / 2, 0, 0), fLowerArmLength - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);
            //join left upper arm to left lower arm
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(-(fUpperArmLength - 0.5f) / 2, 0, 0);
            axis = c1.Position + new Vector3(-(fUpperArmLength + 0.5f) / 2, 0, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right upper arm
            pOb = new BEPUphysics.Entities.Prefabs.Box(upperTorsoPos + new Vector3((fShoulderWidth + fUpperArmLength) / 2, -fChestHeight / 2 + fNeckLength, 0), fUpperArmLength - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join upper torso to right upper arm
            c1 = cPrev;
            c2 = pOb;
            connection = upperTorsoPos + new Vector3((fShoulderWidth - 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            axis = upperTorsoPos + new Vector3((fShoulderWidth + 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right lower arm
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3((fUpperArmLength + fLowerArmLength) / 2, 0, 0), fLowerArmLength - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);
            //join right upper arm to right lower arm
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3((fUpperArmLength - 0.5f) / 2, 0, 0);
            axis = c1.Position + new Vector3((fUpperArmLength + 0.5f) / 2, 0, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);
            
            // The placeholder box made before the avatar was ready leaves the space and the drawer.
            foreach (BEPUphysics.Entities.Entity placeholder in m_entities)
            {
                m_world.Space.Remove(placeholder);
                m_world.Game.ModelDrawer.Remove(placeholder);
            }
            //show joints after all objects are made and added
            this.m_entities = entities;
            foreach (BEPUphysics.Entities.Entity entity in m_entities)
            {
                // Entities tagged "noDisplayObject" are not drawn, and their tag is then cleared.
                if ((string)entity.Tag != "noDisplayObject")
                {
                    this.m_world.Game.ModelDrawer.Add(entity);
                }
                else
                {
                    entity.Tag = null;
                }
                foreach (BEPUphysics.Constraints.EntitySolverUpdateable c in entity.SolverUpdateables)
                {
                    BEPUphysicsDrawer.Lines.LineDisplayObjectBase drawer = m_world.Game.ConstraintDrawer.Add(c);
                    if (drawer != null)
                    {
                        // Each constraint drawer is only shown while its constraint is active.
                        drawer.IsDrawing = c.IsActive;

                    }
                }
            }

            // Rebuilt so that its order and count match the new entity list; entities that are
            // neither boxes nor spheres get no primitive, which would put the two lists out of
            // step.
            m_primitives = new List<GeometricPrimitive>();
            for (int i = 0; i < m_entities.Count; i++)
            {
                if (m_entities[i] is BEPUphysics.Entities.Prefabs.Box)
                {

                    //Add some prims for the new sim stuff
                    this.m_primitives.Add(new CubePrimitive(m_world.Game.GraphicsDevice));

                }
                else if (m_entities[i] is BEPUphysics.Entities.Prefabs.Sphere)
                {
                    //Add some prims for the new sim stuff
                    this.m_primitives.Add(new SpherePrimitive(m_world.Game.GraphicsDevice));

                }
            }
        }

        public override void Draw(TimeTracker gameTime)
        {
            World sim = m_world;

            // Every joint rotation is left as identity; only the root pose follows the lower body,
            // taken from entities[0]'s position and orientation.
            m_avatarHandler.SetRotations(
                Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity,
                Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity,
                Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity,
                Matrix.Identity, Matrix.Identity, Matrix.Identity,
                m_entities[0].Position, 0.0f, 1.0f, BEPUphysics.MathExtensions.Matrix3X3.ToMatrix4X4(m_entities[0].OrientationMatrix));

            m_avatarHandler.Draw();
            for (int i = 0; i < m_primitives.Count; i++)
            {

                Matrix scale;
                if (m_primitives[i] is SpherePrimitive)
                {
                    // Unit primitives are scaled up to the body's size; a sphere uses its diameter
                    // on all three axes.
                    scale = Matrix.CreateScale(((BEPUphysics.Entities.Prefabs.Sphere)m_entities[i]).Radius * 2, ((BEPUphysics.Entities.Prefabs.Sphere)m_entities[i]).Radius * 2, ((BEPUphysics.Entities.Prefabs.Sphere)m_entities[i]).Radius * 2);
                }
                else
                {
                    scale = Matrix.CreateScale(((BEPUphysics.Entities.Prefabs.Box)m_entities[i]).Width, ((BEPUphysics.Entities.Prefabs.Box)m_entities[i]).Height, ((BEPUphysics.Entities.Prefabs.Box)m_entities[i]).Length);
                }

                m_primitives[i].Draw(scale * m_entities[i].WorldTransform,
                                            sim.Game.Camera.ViewMatrix,
                                            sim.Game.Camera.ProjectionMatrix, m_color);


            }



        }

        public override BEPUphysics.Entities.Entity GetDefaultPart()
        {
            return m_entities[0];
        }
    }
}
