using Renderer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Shapes;
using AvatarSlapFight;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.Paths.PathFollowing;
using Microsoft.Xna.Framework.Net;
using BEPUphysics.Entities;
using BEPUphysics;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.GamerServices;

namespace Screens
{
    /// <summary>
    /// A player is a small kinematic box that carries an animated avatar, a beam and the mover and
    /// rotator used to hold one entity.
    /// </summary>
    public class Player
    {
        CubeObj m_playerRep;
        EntityRotator m_playerRotator, m_grabRotator;
        private World m_sim;
        EntityMover m_grabMover;
        private Entity m_heldEnt;        
        GameScreen m_screen;
        bool m_bIsLocal;
        private BeamSelector m_Beam;
        AnimatedAvatarHandler m_avatar;

        public Player(GameScreen screen, bool isLocal)
        {
            m_bIsLocal = isLocal;
            m_screen = screen;
            m_sim = screen.World;
            //Grabbing controls.
            m_grabRotator = new EntityRotator(m_sim.Ground);
            m_grabRotator.IsUpdating = false;
            m_sim.Space.Add(m_grabRotator);
            m_grabMover = new EntityMover(m_sim.Ground);
            m_grabMover.TargetPosition = m_sim.Ground.Position;
            m_sim.Space.Add(m_grabMover);
            m_heldEnt = null;

            //Create physical object
            m_playerRep = new CubeObj(m_sim, m_sim.Game.Camera.Position, 
                0.1f, 0.1f, 0.1f);
            // Kinematic with NoSolver, so the box still reports collisions but is never pushed by
            // them.
            m_playerRep.GetDefaultPart().BecomeKinematic();
            Entity e = m_playerRep.GetDefaultPart();
            e.AngularDamping = 1.0f;
            e.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoSolver;
            m_playerRotator = new EntityRotator(e);
            m_sim.Space.Add(m_playerRotator);

            m_Beam = new BeamSelector(m_screen.World.Game);

            m_avatar = new AnimatedAvatarHandler();
            m_avatar.LoadContent(m_sim.Game.Content);
            m_avatar.LoadAvatar();

            DrawSelf = !isLocal;
        }

        public bool DrawSelf
        {
            get;set;
        }

        public void ForceBeam(Color c, int time, Vector3 target){
            m_Beam.Color = c;
            m_Beam.DestTarget = target;
            m_Beam.TimedLockState = time;
        }

        List<Matrix> poseList = new List<Matrix>();

        public bool HasAdvancedProperties
        {
            get;
            set;
        }

        public bool InPilotMode
        {
            get;
            set;
        }

        public void Draw(TimeTracker gameTime)
        {
            
            if (DrawSelf)
            {

                m_avatar.View = m_sim.Game.Camera.ViewMatrix;
                m_avatar.Projection = m_sim.Game.Camera.ProjectionMatrix;

                m_avatar.Draw();

                m_Beam.Draw(gameTime);
            }

        }

        public void Update(TimeTracker gameTime)
        {
            m_avatar.Update(gameTime.GameTime.ElapsedGameTime);
            // The pose is copied every frame and bones 20, 25 and 33 are overridden. The beam also
            // reads bone 38, so the avatar pose must have at least 39 entries.
            poseList.Clear();
            ReadOnlyCollection<Matrix> list = m_avatar.Pose;
            for(int i = 0; i < list.Count; i++){
                poseList.Add(list[i]);
            }
            Matrix upper = Matrix.CreateRotationY(-(float)Math.PI / 2 + 0.3f);
            poseList[20] = upper;
            poseList[25] = Matrix.Identity;
            poseList[33] = Matrix.CreateRotationZ((float)Math.PI/2);
            m_avatar.SetPose( poseList );
            
            // Scaled by 3, then placed at the box transform, then moved down by the box half
            // height in world space.
            m_avatar.World = Matrix.CreateScale(3.0f) * m_playerRep.GetDefaultPart().WorldTransform *
                Matrix.CreateTranslation(new Vector3(0, -((Box)(m_playerRep.GetDefaultPart())).HalfHeight, 0));
            
            // Only the local player aims the held entity from its own camera; remote players get
            // their targets from ReadState.
            if (m_bIsLocal)
            {
                if (m_heldEnt != null)
                {
                    m_grabMover.TargetPosition = GetHeldGoal();
                    m_grabRotator.TargetOrientation = Quaternion.CreateFromRotationMatrix(m_screen.PlayerTools.AdditionalRot);
                }
            }

            m_avatar.UpdateJointPositions();

            // The beam starts midway between the left wrist and middle finger. UpdateJointPositions
            // must run first or it uses last frame's joints.
            m_Beam.SourceTarget = (m_avatar.GetJointPosition(AvatarBone.WristLeft) + m_avatar.GetJointPosition(AvatarBone.FingerMiddleLeft)) / 2;


            if (m_heldEnt != null)
            {
                m_Beam.DestTarget = m_heldEnt.Position;
                m_Beam.IsActive = true;
            }
            else
            {
                m_Beam.IsActive = false;
            }

            m_Beam.Update(gameTime);

            // Walks above a speed of 1 and idles otherwise. An animation is started only when the
            // type changes, so a running clip is not restarted every frame.
            if (m_playerRep.GetDefaultPart().LinearVelocity.Length() > 1)
            {
                if (m_avatar.AnimType != AnimationType.Walk)
                    m_avatar.PlayAnimation(AnimationType.Walk);
            }
            else
            {
                if (m_avatar.AnimType != AnimationType.Idle)
                    m_avatar.PlayAnimation(AnimationType.Idle);
            }

            

        }

        /// <summary>
        /// For friction and hover capabilities, access here.
        /// </summary>
        public EntityRotator Rotator
        {
            get { return m_playerRotator; }
        }

        /// <summary>
        /// May need access to rep for gun to know initial position
        /// </summary>
        public ShapeController Shape
        {
            get { return m_playerRep; }
        }

        public Vector3 GetHeldGoal()
        {
            // A held entity is pulled to a point 25 units in front of the camera.
            return m_sim.Game.Camera.Position + m_sim.Game.Camera.Forward * 25;
        }

        public void EnableGrabControls(Entity e)
        {
            m_grabRotator.Entity = e;
            // Starting from the entity's current orientation stops it snapping round when grabbed.
            m_grabRotator.TargetOrientation = m_grabRotator.Entity.Orientation;
            m_grabRotator.IsUpdating = true;
            m_grabMover.Entity = e;
            m_grabMover.IsUpdating = true;
            m_heldEnt = e;
        }

        public void DisableGrabControls()
        {
            m_grabRotator.IsUpdating = false;
            m_grabRotator.Entity = m_sim.Ground;
            m_grabMover.IsUpdating = false;
            m_grabMover.Entity = m_sim.Ground;
            m_heldEnt = null;
        }

        /// <summary>
        /// Writes all data necessary to replicate controls from this player to another version of the player on a different machine.
        /// Return true if this is required to be read reliably - the packet writer will be forced onto a reliable packet.
        /// This probably shouldn't happen too often. At max, for spawning objects once, it shouldn't matter.
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public bool WriteState(PacketWriter writer)
        {
            // Order is orientation, position, held id (0 if none), grab position, grab
            // orientation; ReadState reads the same order. Always returns false, so this data
            // never forces a reliable packet.
            writer.Write(m_playerRotator.TargetOrientation);
            writer.Write(m_playerRep.GetDefaultPart().Position);
            if (m_grabMover.Entity == m_sim.Ground)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(m_screen.Scene.GetEntityID(m_grabMover.Entity));
            }
            writer.Write(m_grabMover.TargetPosition);
            writer.Write(m_grabRotator.TargetOrientation);
            return false;
        }

        public bool WriteAdvancedProperties(PacketWriter writer, bool isHost)
        {
            // Nothing is written; the flag is only cleared.
            if(HasAdvancedProperties){
                HasAdvancedProperties = false;
            }
            return false;
        }

        public bool WritePilotData(PacketWriter writer, bool isHost)
        {
            if(InPilotMode){
                InPilotMode = false;
            }
            return false;
        }

        /// <summary>
        /// Reads the data from an existing player's controls.
        /// Allows another player to control another controls.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadState(PacketReader reader)
        {
            //Does stuff the same way it does on all the other forces, etc. on every other instance
            m_playerRotator.TargetOrientation = (reader.ReadQuaternion());
            m_playerRep.GetDefaultPart().Position = (reader.ReadVector3());
            // Id 0 releases the held entity. A nonzero id that is not a known entity changes
            // nothing.
            int entityID = reader.ReadInt32();
            if (entityID != 0)
            {
                if (m_screen.Scene.IsEntity(entityID))
                {
                    //Remove the grab on the grab mover's entity then apply the grab on the new entity
                    if (m_grabRotator.IsUpdating)
                    {
                        // When the held entity changes, the old one is dropped first, as id 0 does.
                        // The same id keeps the current grab without re-enabling it.
                        if (m_screen.Scene.GetEntity(entityID) != m_grabMover.Entity)
                        {
                            m_screen.Scene.GetShape(m_grabMover.Entity).OnDrop(m_grabMover.Entity);
                            DisableGrabControls();
                        }
                    }

                    if (!m_grabRotator.IsUpdating)
                    {
                        // The entity becomes dynamic with mass 10 so the mover and rotator can
                        // drive it.
                        m_screen.Scene.GetEntity(entityID).BecomeDynamic(10);
                        EnableGrabControls(m_screen.Scene.GetEntity(entityID));
                        m_screen.Scene.GetShape(m_grabMover.Entity).OnGrab(m_grabMover.Entity);
                    }

                }
            }
            else
            {
                if (m_grabRotator.IsUpdating)
                {
                    Entity e = m_grabMover.Entity;
                    m_screen.Scene.GetShape(e).OnDrop(e);
                    DisableGrabControls();
                }
            }
            // Read in every case so the next field in the packet stays aligned.
            m_grabMover.TargetPosition = (reader.ReadVector3());
            m_grabRotator.TargetOrientation = (reader.ReadQuaternion());
        }

        public void ReadAdvancedProperties(PacketReader reader, bool isHost)
        {
        }

        public void ReadPilotData(PacketReader reader, bool isHost)
        {
        }



    }
}
