using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using BEPUphysics;
using BEPUphysics.Constraints;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework.GamerServices;
using System.IO.IsolatedStorage;
using System.IO;
using BEPUphysics.MathExtensions;
using BEPUphysics.Paths.PathFollowing;
using Controllers;
using BEPUphysics.Constraints.SolverGroups;
using Shapes;
using Renderer;
using Primitives3D;
using Avatar;

using AvatarSlapFight;
using Menu;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;


namespace Screens
{
    public class GameScreenOld : Screen
    {
        #region Consts

        private const int NUM_MENUS = 5;
        
        public enum ENT_TYPES
        {
            CUBE,   
            CYLINDER,
            CONE,
            CAPSULE,
            SPHERE,
            DOLL,
            WHEEL_SMALL,
            ROCKET,
            MAX_TYPE
        }


        #endregion

        #region Member Fields
        private World m_sim;
        private Entity lastCreated;
        private Matrix m_additionalRot;

        //all the shapes active in the world
        List<ShapeController> m_shapes;        

        // Maps entities to shape controllers
        Dictionary<Entity, ShapeController> m_shapeMap;

        //for networking
        private Dictionary<int, Entity> m_entityIDs;
        private Dictionary<Entity, int> m_IDentities;
        private List<int> m_lastActiveIDs;
       
        private ENT_TYPES m_entityType;

        // A temporary store for one part of a weld joint
        private Entity m_weld1;

        // What offcenter position did the first welded block hit
        Vector3 m_joinPos1;

        private int m_iCurMenu;
        private MenuContainer m_menu;
        private MenuContainer m_holdingMenu;
        private MenuContainer m_scaleMenu;
        private MenuContainer m_rotateMenu;
      
        private MenuContainer m_weldTool;
        private MenuContainer m_materialTool;
        private MenuContainer m_jointTool;
        private MenuContainer m_nothingTool;

        private CubePrimitive m_groundPrim;
        private Matrix m_groundMatrix;

        private bool m_bRotateMode;
        private bool m_bScaleMode;

        private CubeObj m_playerRep;
        private EntityRotator m_playerRotator;

        //for networking multiple dolls
        private CubeObj m_otherPlayerRep;
        private EntityRotator m_otherPlayerRotator;

        // The entity grabbed by the player, moves with them
        private EntityRotator m_grabRotator;
        private EntityMover m_grabMover;

        //for holding another player's entity
        private EntityRotator m_otherGrabRotator;
        private EntityMover m_otherGrabMover;
        private Entity m_otherLastCreated;

        //a list of all active joints
        private List<BaseJointController> m_joints;
        private SpriteInstance m_sprCenter;
        private JointOptionsScreen m_jointOpts;

        AvatarHandler m_playerAvatar;

        //networking data
        NetworkSession m_networkSession;
        PacketWriter m_packetWriter = new PacketWriter();
        PacketReader m_packetReader = new PacketReader();
        bool m_bNetworked;

        //a data structure for the blocks created since the last time this was synced
        List<int> m_newCreationIDs;
        List<Vector3> m_newCreationPos;
        List<ENT_TYPES> m_newCreationTypes;

        // The avatar used for the next created doll
        private AvatarHandler m_avaHandler;

        #endregion

        #region Various Methods
        public GameScreenOld(World sim, NetworkSession session)
            : base(false, false, false)
        {
            m_networkSession = session;
            
            if (m_networkSession == null)
            {
                m_bNetworked = false;
            }
            else
            {
                m_bNetworked = true;
            }

            m_newCreationIDs = new List<int>();
            m_newCreationPos = new List<Vector3>();
            m_newCreationTypes = new List<ENT_TYPES>();

            // The little white center mark-thingy
            m_sprCenter = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetScreenDim() / 2, 1);
            
            // Get the ref to the sim space
            m_sim = sim;
            
            // Create the rep of the player
            m_playerRep = new CubeObj(m_sim, m_sim.Game.Camera.Position, 2f, 4f, 2f);
            //get the rep of the host
            if (m_bNetworked)
            {
                m_otherPlayerRep = new CubeObj(m_sim, m_sim.Game.Camera.Position + new Vector3(7f, 0f, 0f), 2f, 4f, 2f);
                // The first player is placed at the camera and the second 7 units along +X. The
                // host takes the offset body, so each machine's local rep is the other machine's
                // remote rep.
                if (m_networkSession.IsHost)
                {
                    //exchange the catheads, so that they're properly mirrored
                    CubeObj temp = m_otherPlayerRep;
                    m_otherPlayerRep = m_playerRep;
                    m_playerRep = temp;
                }
            }

            Entity defPart = m_playerRep.GetDefaultPart();
            // Because we don't want our cam to tumble around
            defPart.AngularDamping = 1f;

            // Add a little AI to make it turn with the camera
            m_playerRotator = new EntityRotator(defPart);
            m_sim.Space.Add(m_playerRotator);

            //other player's entity
            if (m_bNetworked)
            {
                defPart = m_otherPlayerRep.GetDefaultPart();
                defPart.AngularDamping = 1f;
                m_otherPlayerRotator = new EntityRotator(defPart);
                m_sim.Space.Add(m_otherPlayerRotator);

                //other person's held objects
                m_otherGrabRotator = new EntityRotator(m_sim.Ground);
                m_otherGrabMover = new EntityMover(m_sim.Ground);
                m_otherGrabRotator.IsUpdating = false;
                m_sim.Space.Add(m_otherGrabRotator);
                m_otherGrabMover.TargetPosition = m_sim.Ground.Position;
                m_sim.Space.Add(m_otherGrabMover);
                m_otherLastCreated = null;
            }

            // Store our last created object
            lastCreated = null;

            // Additional rotation
            m_additionalRot = Matrix.Identity;

            // Initialize shape list
            m_shapes = new List<ShapeController>();

            // Allocate the space for all the member fields, just in case
            m_shapeMap = new Dictionary<Entity, ShapeController>();
            //networking dictionaries
            m_entityIDs = new Dictionary<int, Entity>();
            m_IDentities = new Dictionary<Entity, int>();
            
            // The default entity type
            m_entityType = ENT_TYPES.CUBE;

            // the temp joint holder
            m_weld1 = null;

            // Init the menus
            m_menu = new MenuContainer();
            m_menu.SetRenderScale();
            
            m_holdingMenu = new MenuContainer();
            m_holdingMenu.SetRenderScale();
            
            m_scaleMenu = new MenuContainer();
            m_scaleMenu.SetRenderScale();
            
            m_rotateMenu = new MenuContainer();
            m_rotateMenu.SetRenderScale();

            m_weldTool = new MenuContainer();
            m_weldTool.SetRenderScale();

            m_materialTool = new MenuContainer();
            m_materialTool.SetRenderScale();

            m_jointTool = new MenuContainer();
            m_jointTool.SetRenderScale();

            m_nothingTool = new MenuContainer();
            m_nothingTool.SetRenderScale();

            // Ground Prim
            m_groundPrim = new CubePrimitive(m_sim.Game.GraphicsDevice);
            // The unit cube is scaled to the ground box's size and then placed by the ground's
            // transform.
            m_groundMatrix = Matrix.CreateScale(((Box)m_sim.Ground).Width, ((Box)m_sim.Ground).Height,
                            ((Box)m_sim.Ground).Length);
            m_groundMatrix *= m_sim.Ground.WorldTransform;

            // Disable rotate mode
            m_bRotateMode = false;
            m_bScaleMode = false;

            // We start in none of the tool menus
            m_iCurMenu = 0;

            // The relative hold vector
            m_joinPos1 = new Vector3();

            // The entity grabbed by the player, moves with them
            m_grabRotator = new EntityRotator(m_sim.Ground);
            m_grabRotator.IsUpdating = false;
            m_sim.Space.Add(m_grabRotator);

            // The movement
            m_grabMover = new EntityMover(m_sim.Ground);
            m_grabMover.TargetPosition = m_sim.Ground.Position;
            m_sim.Space.Add(m_grabMover);

            //joint data structure
            m_joints = new List<BaseJointController>();

            //the joint options menu
            m_jointOpts = null;

            m_lastActiveIDs = new List<int>();

            if (m_bNetworked && !m_networkSession.IsHost)
            {
                // A client starts its entity IDs at 100000 so that they do not collide with the
                // host's IDs, which start lower, when both create blocks. This holds only while
                // the host creates fewer than 100000 entities.
                ShapeController.EntID = 100000;
            }

            m_avaHandler = new AvatarHandler(3);
            m_avaHandler.RandomizeExpression();
        }

        public void EnableGrabControls()
        {
            // The rotator's target is set to the entity's current orientation, so grabbing does
            // not snap the entity on the first frame.
            m_grabRotator.Entity = lastCreated;
            m_grabRotator.TargetOrientation = m_grabRotator.Entity.Orientation;
            m_grabRotator.IsUpdating = true;
            m_grabMover.Entity = lastCreated;
            m_grabMover.IsUpdating = true;
        }

        /// <summary>
        /// When idle, both controllers are parked on the ground entity with updates turned off, so
        /// they never hold null.
        /// </summary>
        public void DisableGrabControls()
        {
            m_grabRotator.IsUpdating = false;
            m_grabRotator.Entity = m_sim.Ground;

            m_grabMover.IsUpdating = false;
            m_grabMover.Entity = m_sim.Ground;
        }

        public override void Draw(TimeTracker gameTime)
        {
            //if the joint options menu is open, it is drawn as well
            if (m_jointOpts != null)
            {
                m_jointOpts.Draw(gameTime);
            }

            // Keep mr's depth cues on track
            m_sprCenter.Position = SceneRenderer.GetCameraPosition();

            // Draw the center dot
            m_sprCenter.Draw(gameTime);

            //Draw the shape controller structures
            m_playerRep.Draw(gameTime, null);

            //Draw the other player (if we're networked)
            if (m_bNetworked)
            {
                m_otherPlayerRep.Draw(gameTime, null);
            }

            for (int i = 0; i < m_shapes.Count; i++)
            {
                m_shapes[i].Draw(gameTime, null);
            }

            //draws all the joints
            for (int i = 0; i < m_joints.Count; i++)
            {
                m_joints[i].Draw(gameTime);
            }

            // Draw the ground
            m_groundPrim.Draw(m_groundMatrix, m_sim.Game.Camera.ViewMatrix,
                        m_sim.Game.Camera.ProjectionMatrix, Color.Plum, 1, m_sim.Game.Camera.Position);

            // Depending on the menu, draw a different "menu"
            if (m_iCurMenu == 0)
            {
                // Depending on if we're holding something, we draw
                // a different button scheme
                if (lastCreated != null)
                {
                    if (m_bRotateMode)
                        m_rotateMenu.Draw(gameTime);
                    else if (m_bScaleMode)
                        m_scaleMenu.Draw(gameTime);
                    else
                        m_holdingMenu.Draw(gameTime);
                }
                else
                    m_menu.Draw(gameTime);
            }
            else if (m_iCurMenu == 1)
                m_weldTool.Draw(gameTime);
            else if (m_iCurMenu == 2)
                m_materialTool.Draw(gameTime);
            else if (m_iCurMenu == 3)
                m_jointTool.Draw(gameTime);
            else if (m_iCurMenu == 4)
                m_nothingTool.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {

            if (ControlManager.KeyPressed(Keys.L))
            {
                 //This will open an existing file for reading.
                IsolatedStorageFile m_myfile = IsolatedStorageFile.GetUserStoreForApplication();
                BinaryReader br = null;

                
                // Nothing is loaded until a save has been written.
                if (m_myfile.FileExists("BlockProps"))
                {
                    br = new BinaryReader(m_myfile.OpenFile("BlockProps", FileMode.Open, FileAccess.Read));

                    LoadState(br);

                    br.Close();
                }
            }
            if (ControlManager.KeyPressed(Keys.S))
            {
              
               //This will open a new or existing file for writing.
                IsolatedStorageFile m_myfile = IsolatedStorageFile.GetUserStoreForApplication();
                // OpenOrCreate does not truncate, so a shorter save leaves the tail of an older,
                // longer file after the new data.
                BinaryWriter bw = new BinaryWriter(m_myfile.OpenFile("BlockProps", FileMode.OpenOrCreate, FileAccess.Write)); 
                SaveState(bw);

                bw.Close();
            }

            // While the joint options screen is open it takes all input. On the frame it finishes,
            // its changes are applied and input stops there.
            if (m_jointOpts != null)
            {
                if (m_jointOpts.IsDone)
                {
                    m_jointOpts.ApplyChanges();
                    m_jointOpts = null;
                    return;
                }
                else
                {
                    m_jointOpts.HandleInput(gameTime);
                    return;
                }
            }


            // Depending on the menu, handle a different "menu"
            if (m_iCurMenu == 0)
            {
                // Depending on if we're holding something, we use
                // a different button scheme
                if (lastCreated != null)
                {
                    if (m_bRotateMode)
                        m_rotateMenu.HandleInput(gameTime);
                    else if (m_bScaleMode)
                        m_scaleMenu.HandleInput(gameTime);
                    else
                        m_holdingMenu.HandleInput(gameTime);
                }
                else
                    m_menu.HandleInput(gameTime);
            }
            else if (m_iCurMenu == 1)
                m_weldTool.HandleInput(gameTime);
            else if (m_iCurMenu == 2)
                m_materialTool.HandleInput(gameTime);
            else if (m_iCurMenu == 3)
                m_jointTool.HandleInput(gameTime);
            else if (m_iCurMenu == 4)
                m_nothingTool.HandleInput(gameTime);
        }
        #endregion

        #region Tool Methods

        public void ClearState()
        {
            if (lastCreated != null)
                DropBlock();
        }

        /// <summary>
        /// Switching tools drops whatever is held. The index wraps through the NUM_MENUS tool
        /// menus, 0 to 4.
        /// </summary>
        public void NextTool()
        {
            ClearState();
            m_iCurMenu++;
            if (m_iCurMenu >= NUM_MENUS)
                m_iCurMenu = 0;
        }

        public void PrevTool()
        {
            ClearState();
            m_iCurMenu--;
            if (m_iCurMenu < 0)
                m_iCurMenu = NUM_MENUS - 1;
        }

        public void DropBlock()
        {
            if (lastCreated != null)
            {
                // The entity returns to dynamic with a mass of 10 before its shape is told of the
                // drop.
                lastCreated.BecomeDynamic(10f);
                m_shapeMap[lastCreated].OnDrop(lastCreated);
                lastCreated = null;
                DisableGrabControls();
            }
        }

        public void MakeKinematic()
        {
            if (lastCreated != null)
            {
                // Velocities are zeroed first so the kinematic body does not keep drifting with
                // the motion it had while held.
                lastCreated.AngularVelocity = new Vector3();
                lastCreated.LinearVelocity = new Vector3();
                lastCreated.BecomeKinematic();
                m_shapeMap[lastCreated].OnDrop(lastCreated);
                lastCreated = null;
                DisableGrabControls();
            }
        }

        public void SetRotateModeOn()
        {
            m_bRotateMode = true;
        }

        public void SetRotateModeOff()
        {
            m_bRotateMode = false;
        }

        public void SetScaleModeOn()
        {
            m_bScaleMode = true;
        }

        public void SetScaleModeOff()
        {
            m_bScaleMode = false;
        }

        public void ManualRotate(float x, float y)
        {
            if (lastCreated != null)
            {
                Matrix xRot = Matrix.CreateFromAxisAngle(new Vector3(1f, 0f, 0f), y);
                // Pitch input turns about X and yaw input about Y, and both build up in
                // m_additionalRot. AddBlock resets it to identity for each new block.
                Matrix.Multiply(ref m_additionalRot, ref xRot, out m_additionalRot);

                xRot = Matrix.CreateFromAxisAngle(new Vector3(0f, 1f, 0f), x);
                Matrix.Multiply(ref m_additionalRot, ref xRot, out m_additionalRot);
            }
        }

        public void ManualScale(float x, float y)
        {
            if (lastCreated != null)
            {
                if (m_shapeMap[lastCreated].ScalesX)
                    m_shapeMap[lastCreated].ScaleX(x);
                if (m_shapeMap[lastCreated].ScalesY)
                    m_shapeMap[lastCreated].ScaleY(y);
            }
        }
        public void ChangeBlock()
        {
            // Stepping past the last real type wraps back to CUBE. MAX_TYPE is never used as a
            // block type.
            m_entityType++;
            if (m_entityType == ENT_TYPES.MAX_TYPE)
                m_entityType = ENT_TYPES.CUBE;
        }

        public void GrabBlock()
        {
            // Player rep is now a raycast from the center "pixel" of the screen

            // We hit an entity that is not the floor, so "pick up" the block
            RayCastResult rc;
            bool bHit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out rc);
            if (bHit)
            {
                EntityCollidable pHit = rc.HitObject as EntityCollidable;
                // Hits on anything other than an entity make pHit null. The player reps are not in
                // the shape map, so they cannot be grabbed.
                if (pHit.Entity != m_sim.Ground && m_shapeMap.ContainsKey(pHit.Entity))
                {
                    lastCreated = pHit.Entity;
                    // The mass of 10 is applied again in case the block had been made kinematic.
                    pHit.Entity.BecomeDynamic(10f);
                    m_shapeMap[lastCreated].OnGrab(lastCreated);
                    EnableGrabControls();
                }
            }
        }

        public void DeleteBlock()
        {
            // This assumes a block is held, because lastCreated is used as the key without a null
            // check.
            ShapeController sc = m_shapeMap[lastCreated];
            sc.Clean(m_sim, m_shapeMap);
            m_shapes.Remove(sc);
            lastCreated = null;
            DisableGrabControls();
        }

        public void WeldBlock()
        {
            // Player rep is now a raycast from the center "pixel" of the screen
            RayCastResult rc;
            bool bHit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out rc);
            if (bHit)
            {
                EntityCollidable pHit = rc.HitObject as EntityCollidable;
                if (pHit.Entity != m_sim.Ground)
                {
                    // The first hit is only stored; the second hit welds the pair, and the stored
                    // entity is then cleared.
                    if (m_weld1 == null)
                    {
                        m_weld1 = pHit.Entity;
                        return;
                    }

                    // Weld the two entities together
                    m_sim.Space.Add(new WeldJoint(m_weld1, pHit.Entity));
                    m_weld1 = null;
                }
            }
        }

        public void JoinBlock()
        {
            // Player rep is now a raycast from the center "pixel" of the screen
            RayCastResult rc;
            bool bHit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out rc);
            if (bHit)
            {
                EntityCollidable pHit = rc.HitObject as EntityCollidable;

                // If ground is not hit...
                if (pHit.Entity != m_sim.Ground)
                {
                    // If we haven't held an entity, store it
                    if (m_weld1 == null)
                    {
                        m_weld1 = pHit.Entity;
                        // The world-space hit point on the first body is kept, so the joint
                        // anchors where each body was aimed at.
                        m_joinPos1 = rc.HitData.Location;
                        return;
                    }

                    //add the new joint
                    m_joints.Add(new BaseJointController(m_sim, m_weld1, pHit.Entity, m_joinPos1, rc.HitData.Location));
                  
                    m_weld1 = null;

                }
            }
        }

        public void ConstrainJoint()
        {
            // Player rep is now a raycast from the center "pixel" of the screen
            Ray playerRay = new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward);

            // Every joint the ray hits replaces the screen, so the last matching joint in the list
            // is the one that opens.
            for (int i = 0; i < m_joints.Count; i++)
            {
                bool bHit = m_joints[i].CheckRay(playerRay);
                if (bHit)
                {
                    m_jointOpts = new JointOptionsScreen(m_joints[i]);
                }
            }
        }

        public void SetColor()
        {
            RayCastResult rc;
            bool bHit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out rc);
            if (bHit)
            {
                EntityCollidable pHit = rc.HitObject as EntityCollidable;
                if (pHit.Entity != m_sim.Ground && m_shapeMap.ContainsKey(pHit.Entity))
                {
                    m_shapeMap[pHit.Entity].ChangeColor(
                        new Color(RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255),
                                  RandomGen.GetRandInt(0, 255), 255));
                }
            }
        }
        #endregion

        #region Main Methods

        /// <summary>
        /// Held objects float 15 units ahead of the camera along its forward direction.
        /// </summary>
        public Vector3 GetHeldGoal()
        {
            return m_sim.Game.Camera.Position + m_sim.Game.Camera.Forward * 15f;
        }

        public ShapeController GenerateBlock(Vector3 pos, ENT_TYPES entityType, bool isCreatedLocally)
        {
            ShapeController returnMe = null;

            // Our newly created entity
            switch (entityType)
            {
                case ENT_TYPES.CUBE:
                    returnMe = new CubeObj(m_sim, pos, 2f, 2f, 2f);
                    break;
                case ENT_TYPES.CONE:
                    returnMe = new ConeObj(m_sim, pos, 2f, 2f);
                    break;
                case ENT_TYPES.CAPSULE:
                    returnMe = new CapsuleObj(m_sim, pos, 2f, 2f);
                    break;
                case ENT_TYPES.CYLINDER:
                    returnMe = new CylinderObj(m_sim, pos, 2f, 2f);
                    break;
                case ENT_TYPES.SPHERE:
                    returnMe = new SphereObj(m_sim, pos, 2f);
                    break;
                case ENT_TYPES.DOLL:
                    returnMe = new AvatarDoll(m_sim, pos, m_sim.Game, m_avaHandler, 1f, false);

                    //avatar handler must be changed, oops!
                    m_avaHandler = new AvatarHandler(3);
                    m_avaHandler.RandomizeExpression();
                    break;
                case ENT_TYPES.WHEEL_SMALL:
                    returnMe = new WheelSmall(m_sim, pos);
                    break;
                case ENT_TYPES.ROCKET:
                    returnMe = new PropulsionRocketObj(m_sim, pos, 0.5f, 2f);
                    break;
            }

            // Add the entity to our lists of entities
            m_shapes.Add(returnMe);

            //generate networked IDs
            if (isCreatedLocally)
            {
                // Only locally created shapes are added to the staging lists that go to the other
                // player. Shapes built from a received packet pass null, so they are not echoed
                // back.
                returnMe.AddShapes(m_shapeMap, m_entityIDs, m_IDentities, m_newCreationIDs, m_newCreationPos);
                // Each staged part carries its shape's type, so the other side builds the same shape.
                while (m_newCreationTypes.Count < m_newCreationIDs.Count)
                    m_newCreationTypes.Add(entityType);
            }
            else //make sure we don't accidentally overwrite stuff
            {
                returnMe.AddShapes(m_shapeMap, m_entityIDs, m_IDentities, null, null);
            }

            //if we're in single-player mode, DON'T keep track
            
            if (!m_bNetworked)
            {
                m_newCreationIDs.Clear();
                m_newCreationPos.Clear();
                m_newCreationTypes.Clear();
            }

            return returnMe;
        }

        /// <summary>
        /// This method takes care of the messy work of generating
        /// a new shape class to be added to our sim
        /// </summary>
        public void AddBlock()
        {
            if (lastCreated != null)
                DropBlock();

            Vector3 pos = GetHeldGoal();

            //this method handles adding the shape
            ShapeController newShape = GenerateBlock(pos, m_entityType, true);
            
            // Set the global additional rotation
            m_additionalRot = Matrix.Identity;
            
            // Set last as created
            lastCreated = newShape.GetDefaultPart();
            
            // Enable grab controls
            EnableGrabControls();

            // Disable the kinematic movement, and add the entity to sim
            m_shapeMap[lastCreated].OnGrab(lastCreated);
        }


        public override void Update(TimeTracker gameTime)
        {
            m_avaHandler.Update();

            if (m_playerAvatar == null)
            {
                m_playerAvatar = new AvatarHandler(ControlManager.ActiveMenuIndex);
                //avatar handling is done within draw
            }
            else
            {
                m_playerAvatar.Update();
            }




            for (int i = 0; i < m_shapes.Count; i++)
            {
                m_shapes[i].Update(gameTime);
            }

            //same thing for the joints
            for (int i = 0; i < m_joints.Count; i++)
            {
                m_joints[i].Update(gameTime);
            }


            // Raise entity and look at the camera position
            if (lastCreated != null)
            {
                m_grabMover.TargetPosition = GetHeldGoal();


                Matrix worldMat = m_sim.Game.Camera.WorldMatrix;
                
                // We want the dude to see the stuff rotating, so we do this here
                Quaternion newAngle = new Quaternion();
                Vector3 scale, translation;
                worldMat.Decompose(out scale, out newAngle, out translation);

                // The camera's rotation is combined with the accumulated manual rotation, so a
                // held object turns with the view and keeps the player's extra spin.
                Quaternion add = Quaternion.CreateFromRotationMatrix(m_additionalRot);
                newAngle *= add;
                m_grabRotator.TargetOrientation = newAngle;
            }

            if (m_bNetworked)
            {
                GamerCollection<LocalNetworkGamer> localGamers = m_networkSession.LocalGamers;
            
                //send data from each local person
                foreach (LocalNetworkGamer gamer in localGamers)
                {
                    if (m_networkSession.IsHost)
                    {
                        SendServerUpdatedData(m_packetWriter, gamer);                        
                    }
                    else
                    {
                        SendClientUpdatedData(m_packetWriter, gamer);
                    }
                }
                //update the session screen
                m_networkSession.Update();

                //receive data from all the gamers
                foreach (LocalNetworkGamer gamer in localGamers)
                {
                    while (gamer.IsDataAvailable)
                    {
                        NetworkGamer sender;
                        gamer.ReceiveData(m_packetReader, out sender);

                        // Packets this gamer sent itself are skipped; only another gamer's packets
                        // move the remote rep.
                        if (sender != gamer)
                        {
                            ReadData(m_packetReader);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads a packet and uses its data to update the physics and graphics.
        /// </summary>
        /// <param name="reader">The packet reader holding the data.</param>
        private void ReadData(PacketReader reader)
        {
            //figure out what we just got from the other gamer
            int packetType = reader.ReadInt32();

            //update their character data
            Vector3 pos = reader.ReadVector3();
            Vector3 lVel = reader.ReadVector3();
            Vector3 aVel = reader.ReadVector3();            
            Quaternion rot = reader.ReadQuaternion();
            
            m_otherPlayerRep.GetDefaultPart().Position = pos;
            m_otherPlayerRep.GetDefaultPart().LinearVelocity = lVel;
            m_otherPlayerRep.GetDefaultPart().AngularVelocity = aVel;
            m_otherPlayerRotator.TargetOrientation = rot;
            
            //update staging data
            int numStaging = reader.ReadInt32();
            //each staged entry is an id (4 bytes), a position (12 bytes) and a type (4 bytes)
            if (numStaging < 0 || numStaging > (reader.Length - reader.Position) / 20)
            {
                return;
            }
            for (int i = 0; i < numStaging; i++)
            {
                int id = reader.ReadInt32();
                Vector3 stagedPos = reader.ReadVector3();
                ENT_TYPES stagedType = (ENT_TYPES)reader.ReadInt32();

                // An ID already mapped is skipped, so a repeated creation entry never makes a
                // second block.
                if (m_entityIDs.ContainsKey(id))
                {
                    continue;
                }
                
                //THIS IS A HACK JOB TO PROVIDE DECENT CONNECTIVITY
                
                //record the creation ID
                int oldID = ShapeController.EntID;
                //set the global creation ID to the requested
                ShapeController.EntID = id;
                
                //create the new block (knows about the ID now)
                GenerateBlock(stagedPos, stagedType, false);
                
                //set the ID back, don't want to break host order
                ShapeController.EntID = oldID;


            }

            //update their grab data
            bool holding = reader.ReadBoolean();
            if (holding)
            {
                int id = reader.ReadInt32();
                Vector3 goal = reader.ReadVector3();
                Quaternion orig = reader.ReadQuaternion();
                
                Entity heldEntity;
                if (m_entityIDs.TryGetValue(id, out heldEntity))
                {
                    m_otherLastCreated = heldEntity;
                    m_otherGrabMover.Entity = m_otherLastCreated;
                    m_otherGrabRotator.Entity = m_otherLastCreated;
                    m_otherGrabMover.IsUpdating = true;
                    m_otherGrabRotator.IsUpdating = true;
                    m_otherGrabMover.TargetPosition = goal;
                    m_otherGrabRotator.TargetOrientation = orig;
                }
                else
                {
                    m_otherLastCreated = null;
                    m_otherGrabMover.IsUpdating = false;
                    m_otherGrabRotator.IsUpdating = false;
                }
                
                bool mouse = reader.ReadBoolean();
                // The mouse target is read only to move the reader past it and is not used.
                if (mouse)
                {
                    Vector3 mouseTarget = reader.ReadVector3();
                }
            }
            else
            {
                m_otherLastCreated = null;
                m_otherGrabMover.IsUpdating = false;
                m_otherGrabRotator.IsUpdating = false;
            }

            //updated physical properties (if we are a client)
            if (packetType == 0)
            {
                int numProps = reader.ReadInt32();
                //each entry is an id (4), an orientation (16) and three vectors (36)
                if (numProps < 0 || numProps > (reader.Length - reader.Position) / 56)
                {
                    return;
                }
                for (int i = 0; i < numProps; i++)
                {
                    int id = reader.ReadInt32();
                    Quaternion ori = reader.ReadQuaternion();
                    Vector3 poso = reader.ReadVector3();
                    Vector3 lVelo = reader.ReadVector3();
                    Vector3 aVelo = reader.ReadVector3();

                    Entity propEntity;
                    // A prop whose ID has not been created here yet is read and then dropped.
                    if (!m_entityIDs.TryGetValue(id, out propEntity))
                    {
                        continue;
                    }

                    propEntity.Orientation = ori;
                    propEntity.Position = poso;
                    propEntity.LinearVelocity = lVelo;
                    propEntity.AngularVelocity = aVelo;
                }
            }

            
        }

        /// <summary>
        /// Writes the state of the player to the network stream
        /// </summary>
        /// <param name="writer">The output stream to send down</param>
        private void WritePlayerSpecificData(PacketWriter writer)
        {
            //are we the host?
            if (m_networkSession.IsHost)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(1);
            }

            //write the position of our avatar
            writer.Write(m_playerRep.GetDefaultPart().Position);
            writer.Write(m_playerRep.GetDefaultPart().LinearVelocity);
            writer.Write(m_playerRep.GetDefaultPart().AngularVelocity);
            writer.Write(m_playerRotator.TargetOrientation);
            
            //write what we staged since the last time
            writer.Write(m_newCreationIDs.Count);
            // Each creation is written as an ID, a position and a type, 20 bytes per entry, which
            // is the size ReadData checks for. The lists are then cleared so each creation is sent
            // only once.
            for (int i = 0; i < m_newCreationIDs.Count; i++)
            {
                writer.Write(m_newCreationIDs[i]);
                writer.Write(m_newCreationPos[i]);
                writer.Write((int)m_newCreationTypes[i]);
            }
            //clean it out
            m_newCreationIDs.Clear();
            m_newCreationPos.Clear();
            m_newCreationTypes.Clear();

            //write our grab data

            writer.Write(lastCreated != null);
            if (lastCreated != null)
            {
                //write our object's position
                writer.Write(m_IDentities[lastCreated]);
                writer.Write(m_grabMover.TargetPosition);
                writer.Write(m_grabRotator.TargetOrientation);
                //ignore mouse for now
                writer.Write(false);
            }
           
        }


        /// <summary>
        /// This method reads the data available to the local gamer into
        /// a packet, and sends it.
        /// </summary>
        /// <param name="writer">The packet to be sent</param>
        /// <param name="gamer">The person who's sending the data</param>
        private void SendClientUpdatedData(PacketWriter writer, LocalNetworkGamer gamer)
        {
            //write our current position to the packet
            WritePlayerSpecificData(writer);

            //send it
            gamer.SendData(writer, SendDataOptions.InOrder, m_networkSession.Host);
        }

        /// <summary>
        /// This handles host-specific updating (such as keeping server-side systems under control!)
        /// </summary>
        /// <param name="writer">The network packet to send</param>
        /// <param name="gamer">The gamer that sent it ('cause we're locals)</param>
        private void SendServerUpdatedData(PacketWriter writer, LocalNetworkGamer gamer)
        {
            //write our current position to the packet
            WritePlayerSpecificData(writer);


            //make sure we send ALL data (or at least ALL active data) in this case
            int numProps = m_lastActiveIDs.Count;
            //count the active props that are not in the list yet
            foreach (int key in m_entityIDs.Keys)
            {
                if (m_entityIDs[key].IsActive && !m_lastActiveIDs.Contains(key))
                    numProps++;
            }

            writer.Write(numProps);
            //comparing how many we have to send in this packet
            foreach (int key in m_entityIDs.Keys)
            {
                //write the properties of all active props
                if (m_entityIDs[key].IsActive)
                {
                    // An active prop is dropped from the previous-frame list so that the loop
                    // below does not write it a second time.
                    if (m_lastActiveIDs.Contains(key))
                        m_lastActiveIDs.Remove(key);

                    writer.Write(key);

                    writer.Write(m_entityIDs[key].Orientation);
                    writer.Write(m_entityIDs[key].Position);
                    writer.Write(m_entityIDs[key].LinearVelocity);
                    writer.Write(m_entityIDs[key].AngularVelocity);

                }
            }

            //sending the remaining pieces of priority data (objects that were active last time)
            for (int i = 0; i < m_lastActiveIDs.Count; i++)
            {
                int key = m_lastActiveIDs[i];
                writer.Write(key);

                writer.Write(m_entityIDs[key].Orientation);
                writer.Write(m_entityIDs[key].Position);
                writer.Write(m_entityIDs[key].LinearVelocity);
                writer.Write(m_entityIDs[key].AngularVelocity);
            }

            //update our list of priority data
            m_lastActiveIDs.Clear();
            // This list is rebuilt after writing so that the next packet sends one last update for
            // props that fall asleep before then.
            foreach (int key in m_entityIDs.Keys)
            {
                if (m_entityIDs[key].IsActive && !m_lastActiveIDs.Contains(key))
                {
                    m_lastActiveIDs.Add(key);
                }
            }
            //send it
            gamer.SendData(writer, SendDataOptions.InOrder);
        }

        public World World
        {
            get { return m_sim; }
        }

        /// <summary>
        /// Takes the physically simulated state of the space as well as any other relevant graphical properties of interest and writes
        /// them to a file, so that they may later be reconstructed
        /// </summary>
        /// <param name="writer">the file writer, which handles writing to the disk</param>
        public void SaveState(BinaryWriter writer)
        {
            //write the number of blocks in the world
            writer.Write(m_shapes.Count);

            //for each block, write all of the appropriate, descriptive information
            for (int i = 0; i < m_shapes.Count; i++)
            {
                m_shapes[i].WriteState(writer);
            }


        }

        /// <summary>
        /// This takes in a state written by the above method and reconstructs the entire physics world properly
        /// </summary>
        /// <param name="reader">The input reader to find the state in</param>
        public void LoadState(BinaryReader reader)
        {
            //read in how many blocks are in there
            int numBlocks = reader.ReadInt32();

            // The saved blocks replace the ones in the world, with their joints.
            ClearState();
            foreach (ShapeController shape in m_shapes)
                shape.Clean(m_sim, m_shapeMap);
            m_shapes.Clear();
            m_joints.Clear();

            //for each of the blocks, generate a new block with the specified parameters
            for (int i = 0; i < numBlocks; i++)
            {
                // Each saved entry begins with its type as an int, followed by the shape's own
                // state. Blocks are spawned high up and then moved by ReadState. They are created
                // as local, so in a session they are sent to the other player as well.
                ShapeController curBlock = GenerateBlock(new Vector3(0f, 140f, 0f), (GameScreenOld.ENT_TYPES)reader.ReadInt32(), true);
                curBlock.ReadState(reader);
            }
        }

        #endregion


    }
}
