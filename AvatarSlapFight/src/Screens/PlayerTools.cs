/*
 * Turns gamepad input into building actions: creating, grabbing, rotating, scaling, freezing and
 * deleting blocks, and welding, joining and painting them. Four tool pages (build, weld, material,
 * joint) are cycled with the d-pad. The build page switches among its idle, holding, rotate and
 * scale menus by whether a block is held and which trigger mode is set. Actions on an existing
 * entity or joint park their target in buffer fields and ask the screen for a lock on its scene
 * ID, passing the matching Real method as the callback that performs the work. While a
 * joint-options screen or material editor is open, it takes all input and drawing until it reports
 * done.
 */
using Microsoft.Xna.Framework.Input;
using System;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using AvatarSlapFight;

using Renderer;


namespace Screens
{
    public class PlayerTools
    {
        /// <summary>
        /// HandleInput and Draw each have a branch for pages 0 to 3, so a new page needs a branch
        /// in both as well as a larger count here.
        /// </summary>
        private const int NUM_MENUS = 4;

        /// <summary>
        /// 0 is build, 1 is weld, 2 is material and 3 is joint, matching the branches in
        /// HandleInput and Draw.
        /// </summary>
        int m_iCurMenu;

        /// <summary>
        /// Build page menu used while nothing is held.
        /// </summary>
        Menu.MenuContainer m_menu;

        /// <summary>
        /// Build page menu used while a block is held and neither trigger mode is on.
        /// </summary>
        Menu.MenuContainer m_holdingMenu;

        /// <summary>
        /// Scale and rotate menus replace the holding menu while their trigger mode is on.
        /// </summary>
        Menu.MenuContainer m_scaleMenu;
        Menu.MenuContainer m_rotateMenu;

        Menu.MenuContainer m_weldTool;
        Menu.MenuContainer m_materialTool;
        Menu.MenuContainer m_jointTool;
        /// <summary>
        /// Non-null while a joint-options screen is open. It then gets all input and drawing until
        /// IsDone, and it is set back to null in that same frame.
        /// </summary>
        Menu.JointOptionsScreen m_jointOpts;
        /// <summary>
        /// Non-null while the material editor is open. Its results are copied into m_colorSet and
        /// m_materialSurface only when it finishes.
        /// </summary>
        Menu.MaterialEditor m_materialEditor;

        /// <summary>
        /// Rotate mode is tested before scale mode, so if both are set only the rotate menu is
        /// used.
        /// </summary>
        bool m_bRotateMode;
        bool m_bScaleMode;

        GameScreen m_screen;

        /// <summary>
        /// Non-null exactly while a block is carried. IsHolding, the build page menu choice and the
        /// manual scale and rotate calls all key off it.
        /// </summary>
        Entity m_heldEntity;
        Player m_player;

        World m_sim;
        SceneComponents m_scene;

        /// <summary>
        /// Shared target for every lock-based entity action. The first step stores it and the Real
        /// callback reads it. Picking actions only refill it while the screen is not waiting on a
        /// lock.
        /// </summary>
        Entity m_entityBuffer;
        Controllers.BaseJointController m_jointBuffer;
        /// <summary>
        /// Hit point returned with the viewed entity; join uses it as the anchor on each body.
        /// </summary>
        Vector3 m_positionBuffer;
        /// <summary>
        /// First pick of a two-pick join or weld, or null when the next pick starts a new pair. The
        /// join and weld tools share it, and ClearState does not reset it.
        /// </summary>
        Entity m_savedEntity1;

        Vector3 m_savedPosition1;


        /// <summary>
        /// Block kind that AddBlock generates; ChangeBlock cycles it and the idle build menu prints
        /// it.
        /// </summary>
        SceneComponents.ENT_TYPES m_entityType;

        /// <summary>
        /// Rotation built up by ManualRotate and exposed as AdditionalRot. AddBlock resets it to
        /// identity for each new block, but grabbing an existing block leaves it unchanged.
        /// </summary>
        Matrix m_additionalRot;

        /// <summary>
        /// Material applied by RealSetColor. The constructor starts it as white with surface 1, and
        /// the material editor replaces both when it closes.
        /// </summary>
        Color m_colorSet;
        int m_materialSurface;

        /// <summary>
        /// Builds every menu at the start, each ending with SetRenderScale so its background fits
        /// its items. Item order is also the top-to-bottom draw order.
        /// </summary>
        public PlayerTools(GameScreen screen, Player p)
        {
            m_entityBuffer = null;   
            m_jointBuffer = null;
            m_savedEntity1 = null;
            //----An object is being worked with-----
            m_iCurMenu = 0;

            m_screen = screen;
            m_player = p;
            m_sim = m_screen.World;
            m_scene = m_screen.Scene;

            m_heldEntity = null;

            m_bRotateMode = false;
            m_bScaleMode = false;

            m_menu = new Menu.MenuContainer();
            m_menu.AddItem(new Menu.Tools.GenericAcivator(Buttons.A, AddBlock, "Create", BUTTON_TYPES.A));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(Buttons.B, GrabBlock, "Grab", BUTTON_TYPES.B));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(Buttons.X, ChangeBlock, "Change Type", BUTTON_TYPES.X));
            m_menu.AddItem(new Menu.Tools.CharacterMotionController(m_screen, m_player));
            m_menu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            // PrevTool gets its own binding with an empty label and NIL, so the single "Change
            // Tool" prompt shown as DPAD_LR stands for both directions.
            m_menu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_menu.SetRenderScale();


            m_holdingMenu = new Menu.MenuContainer();
            // Throw and Drop both run DropBlock, so this class treats A and B the same here.
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.A, DropBlock, "Throw", BUTTON_TYPES.A));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.B, DropBlock, "Drop", BUTTON_TYPES.B));
            m_holdingMenu.AddItem(new Menu.Tools.CharacterMotionController(m_screen, m_player));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.LeftTrigger, SetRotateModeOn, "Rotate", BUTTON_TYPES.LT));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.RightTrigger, SetScaleModeOn, "Scale", BUTTON_TYPES.RT));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.Y, MakeKinematic, "Freeze", BUTTON_TYPES.Y));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.X, DeleteBlock, "Delete", BUTTON_TYPES.X));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            m_holdingMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_holdingMenu.SetRenderScale();


            m_scaleMenu = new Menu.MenuContainer();
            // Releasing the right trigger ends scale mode, the opposite of SetScaleModeOn bound to
            // the same trigger in the holding menu.
            m_scaleMenu.AddItem(new Menu.Tools.GenericReleaseAcivator(Buttons.RightTrigger, SetScaleModeOff));
            // Receives this instance, whose public ManualScale applies the amounts to the held
            // shape.
            m_scaleMenu.AddItem(new Menu.Tools.ManualScale(this));
            m_scaleMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            m_scaleMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_scaleMenu.SetRenderScale();

            m_rotateMenu = new Menu.MenuContainer();
            // Releasing the left trigger ends rotate mode, the opposite of SetRotateModeOn in the
            // holding menu.
            m_rotateMenu.AddItem(new Menu.Tools.GenericReleaseAcivator(Buttons.LeftTrigger, SetRotateModeOff));
            m_rotateMenu.AddItem(new Menu.Tools.ManualRotate(this));
            m_rotateMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            m_rotateMenu.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_rotateMenu.SetRenderScale();

            //----Joining Parts-----
            m_weldTool = new Menu.MenuContainer();
            m_weldTool.AddItem(new Menu.Tools.CharacterMotionController(m_screen, m_player));
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.A, WeldBlock, "Weld Object", BUTTON_TYPES.A));
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.B, UnweldBlock, "Unweld All", BUTTON_TYPES.B));
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            m_weldTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_weldTool.SetRenderScale();
            
            
            //----Setting Materials-----
            m_materialTool = new Menu.MenuContainer();
            m_materialTool.AddItem(new Menu.Tools.CharacterMotionController(m_screen, m_player));
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.A, SetColor, "Apply Material", BUTTON_TYPES.A));
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.B, MaterialEditor, "Change Material", BUTTON_TYPES.B));
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            m_materialTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_materialTool.SetRenderScale();


            m_jointTool = new Menu.MenuContainer();
            m_jointTool.AddItem(new Menu.Tools.CharacterMotionController(m_screen, m_player));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.A, JoinBlock, "Join Object", BUTTON_TYPES.A));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.B, ConstrainJoint, "Change Joint Properties", BUTTON_TYPES.B));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.X, DeleteJoint, "Delete Joint", BUTTON_TYPES.X));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadRight, NextTool, "Change Tool", BUTTON_TYPES.DPAD_LR));
            m_jointTool.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadLeft, PrevTool, "", BUTTON_TYPES.NIL));
            m_jointTool.SetRenderScale();
            
            
            m_jointOpts = null;
            m_materialEditor = null;
            // Identity means the first created block starts with no extra rotation.
            m_additionalRot = Matrix.Identity;

            m_colorSet = Color.White;
            m_materialSurface = 1;
            
        }

        #region Properties
        public Matrix AdditionalRot
        {
            get
            {
                return m_additionalRot;
            }
        }

        public bool IsHolding
        {
            get
            {
                return m_heldEntity != null;
            }
        }

        #endregion
        #region Manual Scale/Rotate
        /// <summary>
        /// Does nothing when no block is held. Each axis rotation is multiplied on after the
        /// existing total, in X, Y, Z order. Input y turns about the X axis and input x about the Y
        /// axis: a call with y = 0.1 adds a 0.1 radian turn about X.
        /// </summary>
        public void ManualRotate(float x, float y, float z)
        {
            if (m_heldEntity != null)
            {
                //Accumulate small frame rotations into a larger
                // rotation stored by the player.
                Matrix addition = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), y);
                Matrix.Multiply(ref m_additionalRot, ref addition, out m_additionalRot);
                addition = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), x);
                Matrix.Multiply(ref m_additionalRot, ref addition, out m_additionalRot);
                addition = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), z);
                Matrix.Multiply(ref m_additionalRot, ref addition, out m_additionalRot);
            }
        }

        /// <summary>
        /// Each amount is passed to the shape only on axes that the held shape reports as scalable.
        /// CubeObj adds the amount to its box size, so the values act as per-call steps, not
        /// absolute sizes.
        /// </summary>
        public  void ManualScale(float x, float y, float z)
        {
            if (m_heldEntity != null)
            {
                //Mappings of degrees of freedom are not uniform.
                // However, mappings cannot be done internally
                // because they vary depedning on the model.
                // The plus is only a rough appproximation
                // to what strictly speaking should be scaling.
                if (m_scene.GetShape(m_heldEntity).ScalesX)
                {
                    m_scene.GetShape(m_heldEntity).ScaleX(x);
                }
                if (m_scene.GetShape(m_heldEntity).ScalesY)
                {
                    m_scene.GetShape(m_heldEntity).ScaleY(y);
                }
                if (m_scene.GetShape(m_heldEntity).ScalesZ)
                {
                    m_scene.GetShape(m_heldEntity).ScaleZ(z);
                }

               
            }
        }
        #endregion
        #region Menu Functions
        /// <summary>
        /// ClearState runs before the page changes, so a held block is dropped and its lock
        /// released. Stepping past page 3 wraps to 0.
        /// </summary>
        private void NextTool()
        {
            ClearState();
            m_iCurMenu++;
            if (m_iCurMenu >= NUM_MENUS)
            {
                m_iCurMenu = 0;
            }
        }
        /// <summary>
        /// Same clearing as NextTool; stepping back from page 0 wraps to page 3.
        /// </summary>
        private void PrevTool()
        {
            ClearState();
            m_iCurMenu--;
            if (m_iCurMenu < 0)
            {
                m_iCurMenu = NUM_MENUS - 1;
            }
        }
         
        private void ClearState()
        {
            // Dropping also disables grab controls and releases the screen lock.
            if (m_heldEntity != null)
            {
                DropBlock();
            }
            // A trigger let go in another tool is never seen by the rotate or scale menu.
            m_bRotateMode = false;
            m_bScaleMode = false;
        }

        /// <summary>
        /// Ignored while a lock request is pending and when the viewed entity is the ground. Both
        /// buffers are filled before AcquireLock, because RealJoinBlock reads them.
        /// </summary>
        private void JoinBlock()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Entity e;
                Vector3 v;
                bool val = m_screen.GetViewedEntity(out e, out v);
                if (val == true
                    && e != m_sim.Ground)
                {
                    m_entityBuffer = e;
                    m_positionBuffer = v;

                    int id = m_scene.GetEntityID(e);
                    m_screen.AcquireLock(id, RealJoinBlock);

                }
            }
        }

        /// <summary>
        /// Runs in pairs: the first call stores the pick and the second joins the stored pick to
        /// the new one at their two hit points. Picking A and then B gives AddJoint(A, B, hitA,
        /// hitB), and the third pick starts a new pair.
        /// </summary>
        private void RealJoinBlock()
        {

            if (m_savedEntity1 == null)
            {
                m_savedEntity1 = m_entityBuffer;
                m_savedPosition1 = m_positionBuffer;
            }
            else
            {
                m_scene.AddJoint(m_savedEntity1, m_entityBuffer, m_savedPosition1, m_positionBuffer);
                m_savedEntity1 = null;
            }

        }

        /// <summary>
        /// Asks for a lock on the viewed joint's ID. The callback then opens the options screen on
        /// the buffered joint.
        /// </summary>
        private void ConstrainJoint()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Controllers.BaseJointController bjc;
                bool val = m_screen.GetViewedJoint(out bjc);
                if (val == true)
                {
                    m_jointBuffer = bjc;

                    int id = m_scene.GetJointID(bjc);
                    m_screen.AcquireLock(id, RealConstrainJoint);

                }
            }
        }

        private void RealConstrainJoint()
        {
            // From here HandleInput and Draw go to this screen. When it reports done, its changes
            // are applied once and the screen is dropped.
            m_jointOpts = new Menu.JointOptionsScreen(m_jointBuffer);

        }

        /// <summary>
        /// Opens without a lock: the editor only changes the pending material, which is copied back
        /// once it is done.
        /// </summary>
        private void MaterialEditor()
        {
            m_materialEditor = new Menu.MaterialEditor();
        }

        /// <summary>
        /// Same lock pattern as ConstrainJoint, but the callback removes the buffered joint from
        /// the scene.
        /// </summary>
        private void DeleteJoint()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Controllers.BaseJointController bjc;
                bool val = m_screen.GetViewedJoint(out bjc);
                if (val == true)
                {
                    m_jointBuffer = bjc;

                    int id = m_scene.GetJointID(bjc);
                    m_screen.AcquireLock(id, RealDeleteJoint);

                }
            }
        }

        private void RealDeleteJoint()
        {
            m_scene.RemoveJoint(m_jointBuffer);
        }

        /// <summary>
        /// Besides the ground and pending-lock checks, only entities with a positive scene ID are
        /// painted. The buffers are filled only when the lock is actually requested.
        /// </summary>
        private void SetColor()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Entity e;
                Vector3 v;

                bool val = m_screen.GetViewedEntity(out e, out v);
                if (val == true
                            && e != m_sim.Ground)
                {
                    int id = m_scene.GetEntityID(e);
                    if (id > 0)
                    {
                        m_entityBuffer = e;
                        m_positionBuffer = v;
                        m_screen.AcquireLock(id, RealSetColor);
                    }

                }
            }
         }

        private void RealSetColor()
        {
            // Material surface is set first, then colour, both from the values the material editor
            // last returned. The player's ForceBeam is then called at the painted entity's
            // position.
            m_scene.GetShape(m_entityBuffer).ChangeMaterial(m_materialSurface);
            m_scene.GetShape(m_entityBuffer).ChangeColor(m_colorSet);
            m_screen.GetPlayer().ForceBeam(Color.Lime, 100, m_entityBuffer.Position);
        }


        /// <summary>
        /// Same lock and ground checks as JoinBlock. The callback pairs picks for welding.
        /// </summary>
        private void WeldBlock()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Entity e;
                Vector3 v;

                bool val = m_screen.GetViewedEntity(out e, out v);
                if (val == true
                            && e != m_sim.Ground)
                {
                    m_entityBuffer = e;
                    m_positionBuffer = v;

                    int id = m_scene.GetEntityID(e);
                    m_screen.AcquireLock(id, RealWeldBlock);

                }
            }
        }

        private void RealWeldBlock()
        {

            // Same two-step pattern as joining; the first pick waits for a second, and keeps its hit
            // point in case it finishes as a join.
            if (m_savedEntity1 == null)
            {
                m_savedEntity1 = m_entityBuffer;
                m_savedPosition1 = m_positionBuffer;
            }
            else
            {
                // Welds the stored first pick to this one and clears it, so the next pick starts a
                // new pair.
                m_scene.WeldEntities(m_savedEntity1, m_entityBuffer);
                m_savedEntity1 = null;
            }
        }
        /// <summary>
        /// Only the entity buffer is filled, since RealUnweldBlock needs no hit point.
        /// </summary>
        private void UnweldBlock()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Entity e;
                Vector3 v;

                bool val = m_screen.GetViewedEntity(out e, out v);
                if (val == true
                            && e != m_sim.Ground)
                {
                    m_entityBuffer = e;
                    int id = m_scene.GetEntityID(e);
                    m_screen.AcquireLock(id, RealUnweldBlock);
                }
            }

        }

        private void RealUnweldBlock()
        {
            m_scene.RemoveWelds(m_entityBuffer);

        }

        /// <summary>
        /// Besides the ground check, the entity must have a positive scene ID. The lock taken here
        /// is held for as long as the block is carried.
        /// </summary>
        private void GrabBlock()
        {
            if (m_screen.IsWaitingLock() == false)
            {
                Entity e;
                Vector3 v;

                bool val = m_screen.GetViewedEntity(out e, out v);
                if (val == true
                    && m_screen.Scene.GetEntityID(e) > 0
                            && e != m_sim.Ground)
                {

                    m_entityBuffer = e;

                    int id = m_scene.GetEntityID(e);
                    m_screen.AcquireLock(id, RealGrabBlock);
                }
            }

        }

        /// <summary>
        /// The carried entity is switched through KinematicEntity, the counterpart of the
        /// DynamicEntity call in DropBlock. The shape and the player are then told about the grab.
        /// </summary>
        private void RealGrabBlock()
        {
            m_heldEntity = m_entityBuffer;
            m_scene.KinematicEntity(m_heldEntity);
            m_scene.GetShape(m_heldEntity).OnGrab(m_heldEntity);
            m_player.EnableGrabControls(m_heldEntity);
        }
        /// <summary>
        /// Ends the hold but leaves the block kinematic. Both velocities are cleared first, since a
        /// kinematic BEPU entity keeps moving at its set velocity. The lock is released as in
        /// DropBlock.
        /// </summary>
        private void MakeKinematic()
        {
            if (m_heldEntity != null)
            {
                m_heldEntity.AngularVelocity = new Vector3();
                m_heldEntity.LinearVelocity = new Vector3();

                m_scene.KinematicEntity(m_heldEntity);

                m_scene.GetShape(m_heldEntity).OnDrop(m_heldEntity);

                m_heldEntity = null;
                m_player.DisableGrabControls();
                m_screen.ReleaseLock();

            }
        }

        /// <summary>
        /// Reached only from the holding menu, which HandleInput uses only while m_heldEntity is
        /// non-null. Removes the whole shape that owns the held part.
        /// </summary>
        private void DeleteBlock()
        {
            m_scene.RemoveShape(m_scene.GetShape(m_heldEntity));
            m_heldEntity = null;
            m_player.DisableGrabControls();
            m_screen.ReleaseLock();
        }


        private void AddBlock()
        {
            // A grab waiting for its lock would take the hand from the new block.
            if (m_screen.IsWaitingLock())
            {
                return;
            }
            // Any block already held is dropped first, which releases its lock.
            if (m_heldEntity != null)
            {
                DropBlock();
            }


            m_additionalRot = Matrix.Identity;
            // New block is generated at the player's current hold point with the chosen type, and
            // its default part becomes the held entity.
            Vector3 v = m_player.GetHeldGoal();
            Shapes.ShapeController sp = m_scene.GenerateBlock(v, m_entityType, true);

            m_heldEntity = sp.GetDefaultPart();
            m_scene.KinematicEntity(m_heldEntity);
            m_player.EnableGrabControls(m_heldEntity);
            m_scene.GetShape(m_heldEntity).OnGrab(m_heldEntity);
        }

        /// <summary>
        /// Ignored when nothing is held. The entity goes back to dynamic and gets OnDrop while the
        /// reference is still set, and only then is the hold cleared and the lock released.
        /// </summary>
        private void DropBlock()
        {
            if (m_heldEntity != null)
            {
                m_scene.DynamicEntity(m_heldEntity);
                m_scene.GetShape(m_heldEntity).OnDrop(m_heldEntity);
                m_heldEntity = null;
                m_player.DisableGrabControls();
                m_screen.ReleaseLock();
            }
        }
        /// <summary>
        /// Trigger mode flags: HandleInput reads them only while a block is held, and ClearState
        /// resets both.
        /// </summary>
        private void SetRotateModeOn()
        {
            m_bRotateMode = true;
        }
        private void SetScaleModeOn()
        {
            m_bScaleMode = true;
        }

        private void SetRotateModeOff()
        {
            m_bRotateMode = false;
        }
        private void SetScaleModeOff()
        {
            m_bScaleMode = false;
        }
        /// <summary>
        /// Advances to the next enum value, and hitting MAX_TYPE wraps to CUBE.
        /// </summary>
        private void ChangeBlock()
        {

            m_entityType = (SceneComponents.ENT_TYPES)(1 + (int)m_entityType);
            if (m_entityType == SceneComponents.ENT_TYPES.MAX_TYPE)
            {
                m_entityType = SceneComponents.ENT_TYPES.CUBE;
            }
        }
        #endregion
        #region Input Handling
        /// <summary>
        /// Left empty; all per-frame work runs through HandleInput.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {

        }

        /// <summary>
        /// Checks in priority order: an open joint-options screen, then an open material editor,
        /// then the current page. In the frame an editor reports done, no page menu gets input.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {
            if (m_jointOpts != null)
            {
                if (m_jointOpts.IsDone)
                {
                    m_jointOpts.ApplyChanges();
                    m_jointOpts = null;
                }
                else
                {
                    m_jointOpts.HandleInput(gameTime);
                }
            }
            else if(m_materialEditor != null)
            {
                if (m_materialEditor.IsDone)
                {
                    m_colorSet = m_materialEditor.Material;
                    m_materialSurface = m_materialEditor.Surface;
                    m_materialEditor = null;
                }
                else
                {
                    m_materialEditor.HandleInput(gameTime);
                }
            }
            else if(m_iCurMenu == 0)
            {
                // On the build page the menu depends on state: rotate mode comes before scale
                // mode, then the holding menu; with nothing held the idle menu is used.
                if (m_heldEntity != null)
                {
                    if (m_bRotateMode == true)
                    {
                        m_rotateMenu.HandleInput(gameTime);
                    }
                    else if(m_bScaleMode == true)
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
        }

        #endregion
        #region Rendering
        /// <summary>
        /// Follows the same priority as HandleInput, so the screen drawn is always the one
        /// receiving input.
        /// </summary>
        public void Draw(TimeTracker gameTime)
        {
            if (m_jointOpts != null)
            {
                m_jointOpts.Draw(gameTime);
            }
            else if(m_materialEditor != null)
            {
                m_materialEditor.Draw(gameTime);
            }
            else if (!m_screen.DrawControls)
            {
                // Hide Controls leaves out the tool prompts only.
            }
            else if (m_iCurMenu == 0)
            {
                if (m_heldEntity != null)
                {
                    if (m_bRotateMode == true)
                    {
                        m_rotateMenu.Draw(gameTime);
                    }
                    else if (m_bScaleMode == true)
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
                    // Only the idle build menu shows the block type that Create will make.
                    SceneRenderer.DrawString(fonts.ConstructionFont, m_entityType.ToString(), new Vector2(-100, 100), Color.Black, 1000);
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
        }
        #endregion
    }
}
