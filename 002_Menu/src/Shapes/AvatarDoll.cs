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
        /// <summary>
        /// Bone indices are cast from raw numbers; Init measures segment lengths from the distances
        /// between these bones, so changing any of them reshapes every box built there.
        /// </summary>
        const AvatarBone TorsoCenterBone = (AvatarBone)14;
        const AvatarBone HipsBone = (AvatarBone)5;
        const AvatarBone WaistBone = (AvatarBone)1;
        const AvatarBone SpineBone = (AvatarBone)2;
        const AvatarBone LeftThighBone = (AvatarBone)22;
        const AvatarBone LeftKneeBone = (AvatarBone)20;
        const AvatarBone LeftFootBone = (AvatarBone)25;
        const AvatarBone LeftToeBone = (AvatarBone)33;
        const AvatarBone LeftClavicleBone = (AvatarBone)6;
        const AvatarBone LeftUpperArmBone = (AvatarBone)11;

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
            float iCenterToHipHeight;
            // Example: torso centre at Y 1.2 and hips at Y 0.9 give a height of 0.3.
            iCenterToHipHeight = Math.Abs((avatarHandler.GetBonePos(TorsoCenterBone) - avatarHandler.GetBonePos(HipsBone)).Y);

            float iHipsToWaistHeight;
            iHipsToWaistHeight = Math.Abs((avatarHandler.GetBonePos(HipsBone) - avatarHandler.GetBonePos(WaistBone)).Y);

            float iWaistToSpineHeight;
            iWaistToSpineHeight = Math.Abs((avatarHandler.GetBonePos(WaistBone) - avatarHandler.GetBonePos(SpineBone)).Y);


            float iThighToKneeWidth;
            iThighToKneeWidth = Math.Abs((avatarHandler.GetBonePos(LeftThighBone) - avatarHandler.GetBonePos(LeftKneeBone)).X);

            float iKneeToAnkleWidth;
            iKneeToAnkleWidth = Math.Abs((avatarHandler.GetBonePos(LeftKneeBone) - avatarHandler.GetBonePos(LeftFootBone)).X);

            float iAnkleToToeWidth;
            iAnkleToToeWidth = Math.Abs((avatarHandler.GetBonePos(LeftFootBone) - avatarHandler.GetBonePos(LeftToeBone)).X);


            float iSpineToRibHeight;
            iSpineToRibHeight = Math.Abs((avatarHandler.GetBonePos(SpineBone) - avatarHandler.GetBonePos(LeftClavicleBone)).Y);

            float iRibToShoulderHeight;
            iRibToShoulderHeight = Math.Abs((avatarHandler.GetBonePos(LeftClavicleBone) - avatarHandler.GetBonePos(LeftUpperArmBone)).Y);

            float iClavicleToSpineWidth;
            // Measured from spine to waist on X, so it is the sideways offset used to place both
            // shoulders.
            iClavicleToSpineWidth = Math.Abs((avatarHandler.GetBonePos(SpineBone) - avatarHandler.GetBonePos(WaistBone)).X);

            float iHipsToKneeHeight;
            iHipsToKneeHeight = Math.Abs((avatarHandler.GetBonePos(HipsBone) - avatarHandler.GetBonePos(LeftKneeBone)).Y);


            //Make chest
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos, iThighToKneeWidth - 0.3f, iWaistToSpineHeight - 0.2f, iThighToKneeWidth * 0.5f, 10);
            // The chest is added first so it is entities[0]; the right shoulder and the waist
            // joints index it directly, and Draw and GetDefaultPart also read element 0.
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            BEPUphysics.Entities.Prefabs.Box cPrev = pOb;//main chest, spine

            //Make left shoulder
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos + new Vector3(-iClavicleToSpineWidth, -(iWaistToSpineHeight + iSpineToRibHeight) / 2, 0), 0.2f, iSpineToRibHeight - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join left shoulder to chest 
            BEPUphysics.Entities.Prefabs.Box c1 = cPrev;
            BEPUphysics.Entities.Prefabs.Box c2 = pOb;
            // Connection and axis points sit 0.25 either side of the same midpoint, which is half
            // of the ±0.5 written in each formula; every joint below uses the same pattern.
            Vector3 connection = pos + new Vector3(-iClavicleToSpineWidth, -(iWaistToSpineHeight - 0.5f) / 2, 0);
            Vector3 axis = pos + new Vector3(-iClavicleToSpineWidth, -(iWaistToSpineHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make left arm
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(iSpineToRibHeight + iRibToShoulderHeight) / 2, 0), 0.2f, iRibToShoulderHeight - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join left arm to left shoulder
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(iSpineToRibHeight - 0.5f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(iSpineToRibHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make left hand
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(iRibToShoulderHeight + 0.15f) / 2, -0.3f), 0.3f, 0.3f, 0.6f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join left hand to left arm
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(iRibToShoulderHeight - 0.15f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(iRibToShoulderHeight + 0.15f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right shoulder
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos + new Vector3(iClavicleToSpineWidth, -(iWaistToSpineHeight + iSpineToRibHeight) / 2, 0), 0.2f, iSpineToRibHeight - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join right shoulder to chest
            c1 = (BEPUphysics.Entities.Prefabs.Box)entities[0];
            c2 = pOb;
            connection = pos + new Vector3(iClavicleToSpineWidth, -(iWaistToSpineHeight - 0.5f) / 2, 0);
            axis = pos + new Vector3(iClavicleToSpineWidth, -(iWaistToSpineHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right arm
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(iSpineToRibHeight + iRibToShoulderHeight) / 2, 0), 0.2f, iRibToShoulderHeight - 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join right arm to right shoulder
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(iSpineToRibHeight - 0.5f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(iSpineToRibHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make right hand
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, -(iRibToShoulderHeight + 0.15f) / 2, -0.3f), 0.3f, 0.3f, 0.6f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join right hand to right arm
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, -(iRibToShoulderHeight - 0.15f) / 2, 0);
            axis = c1.Position + new Vector3(0, -(iRibToShoulderHeight + 0.15f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);


            //Make waist
            pOb = new BEPUphysics.Entities.Prefabs.Box(pos + new Vector3(0, (iHipsToWaistHeight + iWaistToSpineHeight) / 2, 0), iThighToKneeWidth - 0.3f, iHipsToWaistHeight - 0.2f, iThighToKneeWidth * 0.5f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join waist to chest
            c1 = (BEPUphysics.Entities.Prefabs.Box)entities[0];
            c2 = pOb;
            connection = pos + new Vector3(0, (iWaistToSpineHeight - 0.5f) / 2, 0);
            axis = pos + new Vector3(0, (iWaistToSpineHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make hip
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(0, (iCenterToHipHeight + iHipsToWaistHeight) / 2, 0), iThighToKneeWidth - 0.3f, iCenterToHipHeight - 0.2f, iThighToKneeWidth * 0.5f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);
            // Kept so the centre box and both thighs are placed and jointed relative to the hip,
            // even after pOb moves on.
            Vector3 hipPos = pOb.Position;

            //join hip to waist
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(0, (iHipsToWaistHeight - 0.5f) / 2, 0);
            axis = c1.Position + new Vector3(0, (iHipsToWaistHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make center of Torso
            pOb = new BEPUphysics.Entities.Prefabs.Box(hipPos + new Vector3(0, iCenterToHipHeight / 2 + 1, 0), 0.8f, 0.8f, 0.8f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join center to hip
            c1 = c2;
            c2 = pOb;
            connection = hipPos + new Vector3(0, (iCenterToHipHeight - 0.5f) / 2, 0);
            axis = hipPos + new Vector3(0, (iCenterToHipHeight + 0.5f) / 2, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            // c1 is the hip here, since c2 was moved on to the centre box; both thighs hang from
            // it.
            cPrev = c1;//hip

            //Make Right thigh
            pOb = new BEPUphysics.Entities.Prefabs.Box(hipPos + new Vector3(-(iThighToKneeWidth + iKneeToAnkleWidth) / 2, -iCenterToHipHeight / 2 + iHipsToKneeHeight, 0), iKneeToAnkleWidth - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join hip to right thigh
            c1 = cPrev;
            c2 = pOb;
            connection = hipPos + new Vector3(-(iThighToKneeWidth - 0.5f) / 2, -iCenterToHipHeight / 2 + iHipsToKneeHeight, 0);
            axis = hipPos + new Vector3(-(iThighToKneeWidth + 0.5f) / 2, -iCenterToHipHeight / 2 + iHipsToKneeHeight, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make Right shin
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3(-(iKneeToAnkleWidth + iAnkleToToeWidth) / 2, 0, 0), iAnkleToToeWidth - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);
            //join right thigh to right shin
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3(-(iKneeToAnkleWidth - 0.5f) / 2, 0, 0);
            axis = c1.Position + new Vector3(-(iKneeToAnkleWidth + 0.5f) / 2, 0, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make Left thigh
            pOb = new BEPUphysics.Entities.Prefabs.Box(hipPos + new Vector3((iThighToKneeWidth + iKneeToAnkleWidth) / 2, -iCenterToHipHeight / 2 + iHipsToKneeHeight, 0), iKneeToAnkleWidth - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);

            //join hip to left thigh
            c1 = cPrev;
            c2 = pOb;
            connection = hipPos + new Vector3((iThighToKneeWidth - 0.5f) / 2, -iCenterToHipHeight / 2 + iHipsToKneeHeight, 0);
            axis = hipPos + new Vector3((iThighToKneeWidth + 0.5f) / 2, -iCenterToHipHeight / 2 + iHipsToKneeHeight, 0);
            new Controllers.BaseJointController(m_world, c1, c2, connection, axis);

            //Make Left shin
            pOb = new BEPUphysics.Entities.Prefabs.Box(pOb.Position + new Vector3((iKneeToAnkleWidth + iAnkleToToeWidth) / 2, 0, 0), iAnkleToToeWidth - 0.2f, 0.2f, 0.2f, 10);
            m_world.Space.Add(pOb);
            entities.Add(pOb);
            //join left thigh to left shin
            c1 = c2;
            c2 = pOb;
            connection = c1.Position + new Vector3((iKneeToAnkleWidth - 0.5f) / 2, 0, 0);
            axis = c1.Position + new Vector3((iKneeToAnkleWidth + 0.5f) / 2, 0, 0);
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

            // Every joint rotation is left as identity; only the root pose follows the chest,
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
