/*
 * Runs a sandbox building screen. The player, shown as a box body, spawns, grabs, rotates, scales,
 * welds, joins and recolors physics shapes in a BEPUphysics space. Each frame, input goes to one
 * menu container, and its buttons call back into the public methods here. The field lastCreated
 * holds the block currently being carried. While a block is held, Update steers two grab
 * constraints so the block follows a point in front of the camera and keeps its orientation
 * relative to the view. A two-step pick in m_weld1 links the weld and joint tools. A joint options
 * screen takes over all input until it reports that it is done.
 */
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.DataStructures;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Paths.PathFollowing;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Avatar;
using AvatarSlapFight;
using BEPUphysics.Constraints.SolverGroups;

namespace Screens
{
    //Main game that has actual buttons you can push
    public class GameScreen : Screen
    {
        /// <summary>
        /// Number of tool menus that NextTool and PrevTool cycle through. It must match the
        /// branches 0 to 4 in Draw and HandleInput, or a tool index would draw and handle nothing.
        /// </summary>
        private const int NUM_MENUS=5;
        //Physics
        private World m_sim;
        //Goal: we want to keep track of:
        //Entities int this space
        //All of the shapes related to these blocks
        //Dependencies between the entities

        //Working with individual blocks
        private BEPUphysics.Entities.Entity lastCreated;
        /// <summary>
        /// Extra rotation the player has added to the held block, built up by ManualRotate.
        /// AddBlock resets it to identity, but GrabBlock does not, so a grabbed block takes on the
        /// previous offset.
        /// </summary>
        private Matrix m_additionalRot;
        //main list of shapes
        private List<Shapes.ShapeController> m_shapes;
        //what is the controller of this particular entity that we are holding?
        private Dictionary<BEPUphysics.Entities.Entity, Shapes.ShapeController> m_shapeMap;
        /// <summary>
        /// The order here is the order ChangeBlock cycles through. MAX_TYPE only marks the end and
        /// is never kept as the current type.
        /// </summary>
        private enum ENT_TYPES{ CUBE,CYLINDER, CONE, CAPSULE, SPHERE, DOLL, WHEEL_SMALL, ROCKET, MAX_TYPE};
        /// <summary>
        /// Shape that AddBlock spawns next. Only ChangeBlock changes it, and it never leaves it at
        /// MAX_TYPE, so one switch case in AddBlock always matches.
        /// </summary>
        private ENT_TYPES m_entityType;

        //working with dependency stuff
        private BEPUphysics.Entities.Entity m_weld1;

        //ram menu
        private int m_iCurMenu;

        //Create different menus
        private Menu.MenuContainer m_menu;
        /// <summary>
        /// Build menu used while a block is held and neither rotate nor scale mode is on.
        /// </summary>
        private Menu.MenuContainer m_holdingMenu;
        /// <summary>
        /// Build menu used while scale mode is on.
        /// </summary>
        private Menu.MenuContainer m_scaleMenu;
        /// <summary>
        /// Build menu used while rotate mode is on. Draw and HandleInput check it before the scale
        /// menu.
        /// </summary>
        private Menu.MenuContainer m_rotateMenu;
        private Menu.MenuContainer m_weldTool;
        private Menu.MenuContainer m_materialTool;
        private Menu.MenuContainer m_jointTool;
        private Menu.MenuContainer m_nothingTool;
        //Ground object
        private Primitives3D.CubePrimitive m_groundPrim;
        /// <summary>
        /// World matrix for drawing the ground. It is computed once in the constructor from the
        /// ground box's size and transform.
        /// </summary>
        private Matrix m_groundMatrix;

        //rotation
        private bool m_bRotateMode;

        //scaling
        private bool m_bScaleMode;

        //joint properties
        private Vector3 m_joinPos1;

        //what do we draw at the center?
        private SpriteInstance m_sprCenter;

        //what is your character currently?
        private Shapes.CubeObj m_playerRep;
        /// <summary>
        /// Turns the player's box body. It is handed to every CharacterMotionController so that all
        /// tools share one player orientation.
        /// </summary>
        private EntityRotator m_playerRotator;

        /// <summary>
        /// The rotator and mover act on the held block. When nothing is held they point at the
        /// ground with updating stopped, so they always have an entity.
        /// </summary>
        private EntityRotator m_grabRotator;
        private EntityMover m_grabMover;

        //joints that we have created!
        private List<Controllers.BaseJointController> m_joints;
        /// <summary>
        /// Non-null while a joint's options are being edited. In that state HandleInput sends all
        /// input to it and nothing else.
        /// </summary>
        private Menu.JointOptionsScreen m_jointOpts;

        /// <summary>
        /// Builds the player body, one menu container per tool or mode, the ground drawing data and
        /// the two grab constraints. The world passed in must already have its Ground as a Box,
        /// because the ground matrix casts it.
        /// </summary>
        public GameScreen(World sim)
            : base(false, false, false)
        {
            //Physics Settings
            m_sprCenter = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetScreenDim() / 2, 1f);
            // The value set here is later passed to AvatarHandler when a doll is spawned.
            ControlManager.ActiveMenuIndex = 0;

            m_sim = sim;
            //set our initial representation of all of this shit
            m_playerRep=new Shapes.CubeObj(m_sim,m_sim.Game.Camera.Position,2,4,2);
            BEPUphysics.Entities.Entity defPart=m_playerRep.GetDefaultPart();
            // Full angular damping stops the body spinning by itself, so only the rotator below
            // turns it.
            defPart.AngularDamping = 1;
            m_playerRotator=new EntityRotator(defPart);
            // The rotator must be in the space for the solver to apply it each step.
            m_sim.Space.Add(m_playerRotator);

            lastCreated = null;
            m_additionalRot = Matrix.Identity;
            //physics initial settings
            //don't generate cubes in the space where the character is ever
            m_shapes = new List<Shapes.ShapeController>();
            m_shapeMap = new Dictionary<BEPUphysics.Entities.Entity, Shapes.ShapeController>();
            m_entityType = ENT_TYPES.CUBE;
            m_weld1 = null;

            // Free build menu: A spawns a block, X changes its type, B grabs the block under the
            // crosshair. Every menu here binds the D-pad left and right to switching tools.
            m_menu = new Menu.MenuContainer();
            m_menu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.A, AddBlock));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.X, ChangeBlock));
            m_menu.AddItem(new Menu.Tools.CharacterMotionController(this, m_playerRep, m_playerRotator));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.B, GrabBlock));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_menu.SetRenderScale();

            m_holdingMenu = new Menu.MenuContainer();
            // A and B both drop the held block. The triggers enter rotate or scale mode, Y freezes
            // the block in place, and X deletes it.
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.A, DropBlock));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.B, DropBlock));
            m_holdingMenu.AddItem(new Menu.Tools.CharacterMotionController(this, m_playerRep, m_playerRotator));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.LeftTrigger, SetRotateModeOn));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.RightTrigger, SetScaleModeOn));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.Y, MakeKinematic));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.X, DeleteBlock));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_holdingMenu.SetRenderScale();

            m_scaleMenu = new Menu.MenuContainer();
            // The same trigger that turned scale mode on is bound here to turn it off. Only this
            // menu gets input while scale mode is on.
            m_scaleMenu.AddItem(new Menu.Tools.GenericReleaseAcivator(this, Buttons.RightTrigger, SetScaleModeOff));
            m_scaleMenu.AddItem(new Menu.Tools.ManualScale(this));
            m_scaleMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_scaleMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_scaleMenu.SetRenderScale();

            m_rotateMenu = new Menu.MenuContainer();
            // As with scale, the left trigger that started rotate mode is bound here to end it.
            m_rotateMenu.AddItem(new Menu.Tools.GenericReleaseAcivator(this, Buttons.LeftTrigger, SetRotateModeOff));
            m_rotateMenu.AddItem(new Menu.Tools.ManualRotate(this));
            m_rotateMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_rotateMenu.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_rotateMenu.SetRenderScale();

            m_weldTool = new Menu.MenuContainer();
            m_weldTool.AddItem(new Menu.Tools.CharacterMotionController(this, m_playerRep, m_playerRotator));
            // A marks the first and then the second body of a weld.
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.A, WeldBlock));
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_weldTool.SetRenderScale();


            m_materialTool = new Menu.MenuContainer();
            m_materialTool.AddItem(new Menu.Tools.CharacterMotionController(this, m_playerRep, m_playerRotator));
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            // A gives the shape under the crosshair a random color.
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.A, SetColor));
            m_materialTool.SetRenderScale();


            m_jointTool = new Menu.MenuContainer();
            m_jointTool.AddItem(new Menu.Tools.CharacterMotionController(this, m_playerRep, m_playerRotator));
            // A picks the two ends of a joint. B opens the options of a joint the crosshair points
            // at.
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.A, JoinBlock));

            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.B, ConstrainJoint));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_jointTool.SetRenderScale();

            // Tool index 4 does nothing but let the player switch tools again.
            m_nothingTool = new Menu.MenuContainer();
            m_nothingTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadRight, NextTool));
            m_nothingTool.AddItem(new Menu.Tools.GenericAcivator(this, Buttons.DPadLeft, PrevTool));
            m_nothingTool.SetRenderScale();


            //create the ground
            m_groundPrim = new Primitives3D.CubePrimitive(m_sim.Game.GraphicsDevice);
            // Scaling by the box's width, height and length comes before the world transform, so
            // the size applies along the box's own axes before it is placed.
            m_groundMatrix = Matrix.CreateScale(((Box)m_sim.Ground).Width, ((Box)m_sim.Ground).Height, ((Box)m_sim.Ground).Length);
            m_groundMatrix *= m_sim.Ground.WorldTransform;

            m_bRotateMode = false;
            m_bScaleMode = false;

            m_iCurMenu = 0;

            m_joinPos1 = new Vector3();

            //this is all we need to do to ensure that we enact rotational motion about a particular shape
            m_grabRotator = new EntityRotator(m_sim.Ground);
            // Stopped until a block is held. EnableGrabControls retargets it and turns it on.
            m_grabRotator.IsUpdating = false;
            m_sim.Space.Add(m_grabRotator);
            //Same thing for grabbing, moving towards the point in front of the camera
            m_grabMover = new EntityMover(m_sim.Ground);
            // Targeting the ground's own position keeps the parked mover from pulling on anything.
            m_grabMover.TargetPosition = m_sim.Ground.Position;
            m_sim.Space.Add(m_grabMover);

            m_joints = new List<Controllers.BaseJointController>();
            m_jointOpts = null;
           
        }
        //enables rotating the thing in the air
        //besides those two extra constraints
        public void EnableGrabControls()
        {
            m_grabRotator.Entity = lastCreated;
            m_grabRotator.IsUpdating = true;

            m_grabMover.Entity = lastCreated;
            m_grabMover.IsUpdating = true;
            
        }
        //disables both of these constraints
        public void DisableGrabControls()
        {
            m_grabRotator.IsUpdating = false;
            m_grabRotator.Entity = m_sim.Ground;

            m_grabMover.IsUpdating = false;
            m_grabMover.Entity = m_sim.Ground;
        }
        //Drawing
        public override void Draw(TimeTracker gameTime)
        {
            //if we are creating joint options, draw that first
            if (m_jointOpts != null)
            {
                m_jointOpts.Draw(gameTime);
            }
            //draw the center sprite
            m_sprCenter.Position = SceneRenderer.GetCameraPosition();
            m_sprCenter.Draw(gameTime);
            //draw our dude
            m_playerRep.Draw(gameTime);
            //draw all the shapes
            for (int i = 0; i < m_shapes.Count; i++)
            {
                m_shapes[i].Draw(gameTime);
            }
            //draw all the joints
            for (int i = 0; i < m_joints.Count; i++)
            {
                m_joints[i].Draw(gameTime);
            }
            //draw the ground
            m_groundPrim.Draw(m_groundMatrix, m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, Color.Plum);
            //draw menu
            if (m_iCurMenu == 0)
            {
                // Tool 0 has three forms. If nothing is held, the free build menu is used.
                // Otherwise rotate mode wins over scale mode, and the holding menu applies when
                // neither mode is on.
                if (lastCreated != null)
                {
                    if (m_bRotateMode)
                    {
                        m_rotateMenu.Draw(gameTime);
                    }
                    else if (m_bScaleMode)
                    {
                        m_scaleMenu.Draw(gameTime);
                    }
                    else
                    {
                        m_holdingMenu.Draw(gameTime);
                    }
                    
                }
                else
                {
                    m_menu.Draw(gameTime);
                }
            }
            else if (m_iCurMenu == 1)
            {
                m_weldTool.Draw(gameTime);
            }
            else if (m_iCurMenu == 2)
            {
                m_materialTool.Draw(gameTime);
            }
            else if (m_iCurMenu == 3)
            {
                m_jointTool.Draw(gameTime);
            }
            else if (m_iCurMenu == 4)
            {
                m_nothingTool.Draw(gameTime);
            }
           
        }
        /// <summary>
        /// Sends the frame's input to exactly one receiver: the joint options screen if open, or
        /// else the menu for the current tool and hold state.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            //If we have a joint option...
            if (m_jointOpts != null)
            {
                //Are we done? Apply the changes
                if (m_jointOpts.IsDone)
                {
                    // Changes are applied only once the screen reports done. The field is then
                    // cleared, so the next frame goes back to the tool menus.
                    m_jointOpts.ApplyChanges();
                    m_jointOpts = null;
                }
                //otherwise, update that joint option screen
                else
                {
                    m_jointOpts.HandleInput(gameTime);
                }
                
                // Returning here keeps the tool menus from acting on buttons meant for the options
                // screen.
                return;
            }
            //handle input with whatever menu
            if (m_iCurMenu == 0)
            {
                if (lastCreated != null)
                {
                    if (m_bRotateMode)
                    {
                        m_rotateMenu.HandleInput(gameTime);
                    }
                    else if (m_bScaleMode)
                    {
                        m_scaleMenu.HandleInput(gameTime);
                    }
                    else
                    {
                        m_holdingMenu.HandleInput(gameTime);
                    }

                }
                else
                {
                    m_menu.HandleInput(gameTime);
                }
            }
            else if (m_iCurMenu == 1)
            {
                m_weldTool.HandleInput(gameTime);
            }
            else if (m_iCurMenu == 2)
            {
                m_materialTool.HandleInput(gameTime);
            }
            else if (m_iCurMenu == 3)
            {
                m_jointTool.HandleInput(gameTime);
            }
            else if (m_iCurMenu == 4)
            {
                m_nothingTool.HandleInput(gameTime);
            }
        }
        /// <summary>
        /// Runs before every tool switch. Any held block is released through DropBlock, so no block
        /// stays grabbed under a tool that has no drop button. A pending first pick in m_weld1 is
        /// not cleared.
        /// </summary>
        public void ClearState()
        {
            if (lastCreated != null)
            {
                DropBlock();
            }
            // A trigger let go in another tool is never seen by the rotate or scale menu.
            m_bRotateMode = false;
            m_bScaleMode = false;
        }
        //HANDLE MENU STUFF
        public void NextTool()
        {
            // Wraps around. For example, from tool 4 the index goes to 5, which equals NUM_MENUS,
            // so it becomes 0.
            ClearState();
            m_iCurMenu++;
            if (m_iCurMenu >= NUM_MENUS)
            {
                m_iCurMenu = 0;
            }
        }
        public void PrevTool()
        {
            // From tool 0 the index goes to -1 and wraps to NUM_MENUS - 1, which is 4.
            ClearState();
            m_iCurMenu--;
            if (m_iCurMenu < 0)
            {
                m_iCurMenu = NUM_MENUS-1;
            }
        }
        //No longer hold the block
        public void DropBlock()
        {
            if (lastCreated != null)
            {
                // Releasing makes the block a dynamic body of mass 10. The shape's OnDrop hook
                // runs while lastCreated still refers to it, and only then are the reference and
                // the grab constraints cleared.
                lastCreated.BecomeDynamic(10);
                m_shapeMap[lastCreated].OnDrop(lastCreated);
                lastCreated = null;
                DisableGrabControls();
            }
        }
        //Block no longer is affected by gravity
        public void MakeKinematic()
        {
            if (lastCreated != null)
            {
                // Velocities are zeroed first, because a kinematic body keeps moving at whatever
                // velocity it has. The block then stays exactly where it was released, and it is
                // not moved by gravity or collisions.
                lastCreated.AngularVelocity = new Vector3();
                lastCreated.LinearVelocity = new Vector3();
                lastCreated.BecomeKinematic();
                m_shapeMap[lastCreated].OnDrop(lastCreated);
                lastCreated = null;
                DisableGrabControls();
            }
        }
        //Enacting transformations (rotation, scaling)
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
        //Rotating and scaling
        public void ManualRotate(float x, float y)
        {
            if (lastCreated != null)
            {
                //rotation in two dimensions only
                Matrix rotation = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), y);
                Matrix.Multiply(ref m_additionalRot, ref rotation, out m_additionalRot);
                //(second rotation)
                rotation = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), x);
                Matrix.Multiply(ref m_additionalRot, ref rotation, out m_additionalRot);
            }
        }
        /// <summary>
        /// Passes each axis to the held shape only if the shape says it scales on that axis. A
        /// shape that scales on X only ignores y.
        /// </summary>
        public void ManualScale(float x, float y)
        {
            if (lastCreated != null)
            {
                if (m_shapeMap[lastCreated].ScalesX)
                {
                    m_shapeMap[lastCreated].ScaleX(x);
                }
                if (m_shapeMap[lastCreated].ScalesY)
                {
                    m_shapeMap[lastCreated].ScaleY(y);
                }
            }
        }
        //come up with a new block to use!
        public void ChangeBlock()
        {
            // Steps through the enum in order. From ROCKET, the value 7 plus 1 gives MAX_TYPE,
            // which wraps back to CUBE.
            m_entityType = (ENT_TYPES)((int)m_entityType + 1);
            if (m_entityType == ENT_TYPES.MAX_TYPE)
            {
                m_entityType = ENT_TYPES.CUBE;
            }
        }
        //get the one that's in front of you
        public void GrabBlock()
        {
            //see it we can intersect anything...
            RayCastResult result;
            // Casts a ray from the camera along its forward vector and takes the nearest hit.
            bool hit=m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position,m_sim.Game.Camera.Forward),out result);
            //if we do...grab it (assuming it's not the ground)
            if (hit)
            {
                EntityCollidable col = result.HitObject as EntityCollidable;
                if (col.Entity != m_sim.Ground)
                {
                    lastCreated = col.Entity;
                    // Grabbing makes the body dynamic with mass 10 again, which also undoes
                    // MakeKinematic on a frozen block. The entity must be registered in
                    // m_shapeMap.
                    col.Entity.BecomeDynamic(10);
                    m_shapeMap[lastCreated].OnGrab(lastCreated);
                    EnableGrabControls();
                }
                //we grabbed it
            }
        }
        //delete the block that we are currently holding
        public void DeleteBlock()
        {
            //delete block as well as joint
            Shapes.ShapeController target = m_shapeMap[lastCreated];
            //remove it and all of its dependencies
            target.Clean(m_sim, m_shapeMap);
            m_shapes.Remove(target);
            lastCreated = null;
            DisableGrabControls();
        }
        /// <summary>
        /// Two-step pick shared with JoinBlock through m_weld1. The first hit on a non-ground body
        /// is stored, and the second hit welds it to the stored body. The first pick may come from
        /// the joint tool and the second from this one.
        /// </summary>
        public void WeldBlock()
        {
            RayCastResult result;
            bool hit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out result);
            //if we do...weld it (assuming it's not the ground)
            if (hit)
            {
                EntityCollidable col = result.HitObject as EntityCollidable;
                if (col.Entity != m_sim.Ground)
                {
                    //we are the first one
                    if (m_weld1 == null)
                    {
                        m_weld1 = col.Entity;
                        // Kept in case the pick finishes as a join.
                        m_joinPos1 = result.HitData.Location;
                    }
                    else //do the second one and reset the dependency's assignment to null
                    {
                        // The weld is added straight to the space. It is not in m_joints, so it is
                        // never drawn, updated or offered to ConstrainJoint.
                        WeldJoint newJoint = new WeldJoint(m_weld1, col.Entity);
                        m_sim.Space.Add(newJoint);
                        //add each one and put the second to null
                        m_weld1 = null;
                    }
                }
            }
        }
        /// <summary>
        /// Same two-step pick as WeldBlock, but it also records where each ray hit. The joint
        /// controller gets both bodies and both hit points, and m_joints then updates, draws and
        /// lets the player pick it.
        /// </summary>
        public void JoinBlock()
        {
            RayCastResult result;
            bool hit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out result);
            //if we do...join it (assuming it's not the ground)
            if (hit)
            {
                EntityCollidable col = result.HitObject as EntityCollidable;
                if (col.Entity != m_sim.Ground)
                {
                    //we are the first one
                    if (m_weld1 == null)
                    {
                        m_weld1 = col.Entity;
                        m_joinPos1 = result.HitData.Location;
                    }
                    else //do the second one and reset the dependency's assignment to null
                    {

                        m_joints.Add(new Controllers.BaseJointController(m_sim, m_weld1, col.Entity, m_joinPos1, result.HitData.Location));
                        m_weld1 = null;
                    }
                }
            }
        }
        /// <summary>
        /// Tests the view ray against every joint without stopping early. If several are hit, the
        /// last one in m_joints gets the options screen.
        /// </summary>
        public void ConstrainJoint()
        {
            Ray playerRay = new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward);
            for (int i = 0; i < m_joints.Count; i++)
            {
                bool hit = m_joints[i].CheckRay(playerRay);
                if (hit)
                {
                    m_jointOpts = new Menu.JointOptionsScreen(m_joints[i]);
                }
            }
        }
        //set the color of a given shape
        public void SetColor()
        {
            RayCastResult result;
            bool hit = m_sim.Space.RayCast(new Ray(m_sim.Game.Camera.Position, m_sim.Game.Camera.Forward), out result);
            if (hit)
            {
                EntityCollidable col = result.HitObject as EntityCollidable;
                if (col.Entity != m_sim.Ground)
                {
                    // Each color channel is a random integer from RandomGen, and alpha is fully
                    // opaque. The hit entity must be registered in m_shapeMap.
                    m_shapeMap[col.Entity].ChangeColor(new Color(RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), 255));
                }
            }
        }
        //get position in front of us
        public Vector3 GetHeldGoal()
        {
            return m_sim.Game.Camera.Position + m_sim.Game.Camera.Forward * 15;
        }
        //add a block
        public void AddBlock()
        {
            if (lastCreated != null)
            {
                // Any block already held is released first, so the new block takes over the grab
                // constraints alone.
                DropBlock();
            }
            Vector3 pos = GetHeldGoal();
            Shapes.ShapeController newController=null;
            switch (m_entityType)
            {
                case ENT_TYPES.CUBE:
                    {
                        newController = new Shapes.CubeObj(m_sim, pos, 2, 2, 2);
                        break;
                    }
                case ENT_TYPES.CONE:
                    {
                        newController = new Shapes.ConeObj(m_sim, pos, 2, 2);
                        break;
                    }
                case ENT_TYPES.CAPSULE:
                    {
                        newController = new Shapes.CapsuleObj(m_sim, pos, 2, 2);
                        break;
                    }
                case ENT_TYPES.CYLINDER:
                    {
                        newController = new Shapes.CylinderObj(m_sim, pos, 2, 2);
                        break;
                    }
                case ENT_TYPES.SPHERE:
                    {
                        newController = new Shapes.SphereObj(m_sim, pos, 2);
                        break;
                    }
                case ENT_TYPES.DOLL:
                    {
                        // The doll gets a new AvatarHandler built from the index set in the
                        // constructor.
                        newController = new Shapes.AvatarDoll(m_sim, pos, m_sim.Game, new AvatarHandler(ControlManager.ActiveMenuIndex));
                        break;
                    }
                case ENT_TYPES.WHEEL_SMALL:
                    {
                        newController = new Shapes.WheelSmall(m_sim, pos);

                        break;
                    }
                case ENT_TYPES.ROCKET:
                    {
                        newController = new Shapes.PropulsionRocketObj(m_sim, pos,0.5f,2f);

                        break;
                    }
                
            }
            m_shapes.Add(newController);
            // AddShapes registers the shape's entities in m_shapeMap, which the later lookup in
            // this method needs.
            newController.AddShapes(m_shapeMap);

            //set the rotation
            m_additionalRot = Matrix.Identity;
            // The shape's default part becomes the held body. The rotation offset is reset first,
            // so a new block starts aligned with the view.
            lastCreated=newController.GetDefaultPart();
            EnableGrabControls();
            m_shapeMap[lastCreated].OnGrab(lastCreated);
        }
       

        //simulate entities
        public override void Update(TimeTracker gameTime)
        {
            //update each controller so that their position gets added to their shape's world matrix
            for (int i = 0; i < m_shapes.Count; i++)
            {
                m_shapes[i].Update(gameTime);
            }
            for (int i = 0; i < m_joints.Count; i++)
            {
                m_joints[i].Update(gameTime);
            }

            //if we do have the transfomable object held in a goal...
            if (lastCreated != null)
            {
                m_grabMover.TargetPosition = GetHeldGoal();
                //we have to know this in order for rotations to be consistent relative to us
                Matrix camWorld = m_sim.Game.Camera.WorldMatrix;
                Quaternion camQuati ;
                Vector3 scale, translation;
                //decompose it
                camWorld.Decompose(out scale, out camQuati, out translation);
                //so if we create a rotation of 
                //rotating amount relative to current pos of camera...
                    
                Quaternion newRot = Quaternion.CreateFromRotationMatrix(m_additionalRot);
                // Combining the camera orientation with the player's accumulated rotation makes
                // the held block keep its offset relative to the view as the camera turns.
                camQuati *= newRot;
                m_grabRotator.TargetOrientation = camQuati;
            }
            
        }
        /// <summary>
        /// Gives the tool classes access to the simulation that this screen was built with.
        /// </summary>
        public World World
        {
            get
            {
                return m_sim;
            }
        }
    }
}
