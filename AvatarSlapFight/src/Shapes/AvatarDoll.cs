/*
 * Builds a ragdoll of BEPUphysics boxes whose sizes come from the avatar handler's bone positions,
 * joins neighbouring boxes with joint controllers and twist limits, and on each draw turns the
 * boxes' relative orientations into rotations that pose the avatar. Until the handler reports
 * ready, a single 1×1×1 placeholder box stands in. Update polls readiness, calls Init once, and
 * then steps every joint controller. Draw does nothing of its own until that build has happened,
 * because Init is what assigns the named body-part fields it reads.
 */
using Renderer;
using System;
using System.Collections.Generic;
using BEPUphysics;
using Renderer3D;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Avatar;
using Controllers;
using BEPUphysics.Constraints;


namespace Shapes
{
    /// <summary>
    /// A ShapeController whose physics body is the set of boxes in m_entities, with index 0 being
    /// the lower torso once built. Its avatar handler is posed from those boxes.
    /// </summary>
    public class AvatarDoll : ShapeController
    {
        /// <summary>
        /// Render primitives kept in step with m_entities, one cube per box.
        /// </summary>
        List<Primitives3D.GeometricPrimitive> m_primitives;
        Avatar.AvatarHandler m_avatarHandler;
        /// <summary>
        /// Position given to the constructor. Init always builds the doll here, even when it runs
        /// later from Update and the placeholder has since moved.
        /// </summary>
        Vector3 m_vStartPos;
        /// <summary>
        /// True once Init has run. Guards against a second build and tells Draw the part fields are
        /// set.
        /// </summary>
        bool m_bLoaded;
        /// <summary>
        /// Unscaled distance from the lower-torso box's centre down to the avatar's root: lower leg
        /// + upper leg + half the hip. Set by Init and used by Draw.
        /// </summary>
        float m_fDistToLowerTorso;

        #region Entities
        /// <summary>
        /// Named body-part boxes, assigned only by Init; the hands stay null when the doll has no
        /// hands.
        /// </summary>
        BEPUphysics.Entities.Entity leftFoot, rightFoot, leftLegUpper, leftLegLower, rightLegUpper, rightLegLower, head, leftArmUpper,
            leftArmLower, rightArmUpper, rightArmLower, bodyLower, bodyUpper, bodyMid, leftHand, rightHand;
        #endregion

        /// <summary>
        /// Multiplier applied to every measured length, offset and box size in Init.
        /// </summary>
        float m_fScale;

        /// <summary>
        /// Joint controllers in build order: left hip, knee, ankle (0–2); right hip, knee, ankle
        /// (3–5); stomach, chest, neck (6–8); left shoulder, elbow (9–10); right shoulder, elbow
        /// (11–12); then the two wrists (13–14) only when hands are made. Null until Init.
        /// </summary>
        List<BaseJointController> m_motors;

        /// <summary>
        /// When false, Init makes no hand boxes and Draw passes identity for both wrist rotations.
        /// </summary>
        bool m_bHasHands;
        

        /// <summary>
        /// Builds the ragdoll at once if the avatar is already ready; otherwise it sets up a
        /// placeholder box and leaves the build to Update.
        /// </summary>
        public AvatarDoll(AvatarSlapFight.World sim, Vector3 pos, AvatarSlapFight.Game1 game, Avatar.AvatarHandler avatarHandler, float scale, bool hasHands)
            : base(sim)
        {
            m_bHasHands = hasHands;
            m_fScale = scale;
            m_vStartPos = pos;
            m_avatarHandler = avatarHandler;
            m_fDistToLowerTorso = 0f;
            m_objType = Screens.SceneComponents.ENT_TYPES.DOLL;

            // m_bLoaded is still false here, so in effect this tests only IsReady.
            if (m_avatarHandler.IsReady && !m_bLoaded)
            {
                m_bLoaded = true;
                Init(m_avatarHandler, m_vStartPos);
            }
            else
            {
                BEPUphysics.Entities.Prefabs.Box box = new Box(pos, 1, 1, 1, 10);
                m_entities.Add(box);
                sim.Space.Add(box);
                AddShapeToRender(box, sim);
                // Turns the placeholder to match the camera's world orientation.
                box.Orientation = Quaternion.CreateFromRotationMatrix(sim.Game.Camera.WorldMatrix);



                m_bLoaded = false;
                m_primitives = new List<Primitives3D.GeometricPrimitive>();
                // One cube primitive, matching the single placeholder box.
                m_primitives.Add(new Primitives3D.CubePrimitive(sim.Game.GraphicsDevice));
            }
            
        }


        /// <summary>
        /// Reports whether button A is held on the controller at the active menu index.
        /// </summary>
        public bool GetCurled()
        {
            return (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A));
        }

        /// <summary>
        /// Advances the avatar handler, builds the ragdoll the first time the handler is ready,
        /// then steps each joint controller.
        /// </summary>
        public override void Update(TimeTracker gameTime) 
        {
            if (m_avatarHandler != null)
                m_avatarHandler.Update();
            // make sure we do not load the Avatar in the middle of the update
            if (!m_bLoaded && m_avatarHandler.IsReady)
            {
                // Set before Init so no later frame can start a second build.
                m_bLoaded = true;
                Init(m_avatarHandler, m_vStartPos);

            }

            // m_motors exists only after Init, so no joint is driven while the placeholder is in
            // use.
            if (m_motors != null)
                for (int i = 0; i < m_motors.Count; i++)
                {
                    m_motors[i].Update(gameTime);
                }
        }

        /// <summary>
        /// Creates every body box, wires each to its parent with a BaseJointController, adds twist
        /// limits, swaps out the placeholder, and registers boxes and constraints with the drawers.
        /// Later steps index m_motors and read the part fields, so the build order matters.
        /// </summary>
        public void Init(Avatar.AvatarHandler avatarHandler, Vector3 pos)
        {

            // keep track of components for draw later
            List<BEPUphysics.Entities.Entity> components = new List<BEPUphysics.Entities.Entity>();
            m_motors = new List<BaseJointController>();

            // initialize stuff
            BEPUphysics.Entities.Prefabs.Box box;
            // girth is the unscaled thickness of limb boxes and headSide the unscaled edge of the
            // cubic head. The lengths below are absolute differences on one axis between bone
            // positions.
            float girth = 0.4f, headSide = 2f;

            // create specific sizes and dimensions for avatar components
            float fChestHeight = Math.Abs((avatarHandler.GetBonePos(AvatarBone.Neck) - avatarHandler.GetBonePos(AvatarBone.BackUpper)).Y);
            float fTorsoLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackUpper) - avatarHandler.GetBonePos(AvatarBone.BackLower)).Y);
            float fHipLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackLower) - avatarHandler.GetBonePos(AvatarBone.HipLeft)).Y);
            float fShoulderWidth = Math.Abs((avatarHandler.GetBonePos(AvatarBone.ShoulderRight) - avatarHandler.GetBonePos(AvatarBone.ShoulderLeft)).X);
            // Arm segments are measured along X, while torso and leg segments are measured along
            // Y.
            float fUpperArmLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.ShoulderLeft) - avatarHandler.GetBonePos(AvatarBone.ElbowLeft)).X);
            float fLowerArmLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.ElbowLeft) - avatarHandler.GetBonePos(AvatarBone.WristLeft)).X);
            float fUpperLegLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.HipLeft) - avatarHandler.GetBonePos(AvatarBone.KneeLeft)).Y);
            float fLowerLegLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.KneeLeft) - avatarHandler.GetBonePos(AvatarBone.AnkleLeft)).Y);
            // Sideways offset of each hip joint from the body's centre line; the legs hang at
            // ±fHipWidth.
            float fHipWidth = Math.Abs((avatarHandler.GetBonePos(AvatarBone.HipLeft) - avatarHandler.GetBonePos(AvatarBone.BackLower)).X);
            // Vertical distance from the upper-back bone to the shoulder bone; the arms are set
            // this far above the bottom of the upper-torso box.
            float fNeckLength = Math.Abs((avatarHandler.GetBonePos(AvatarBone.BackUpper) - avatarHandler.GetBonePos(AvatarBone.ShoulderLeft)).Y);
            // Example: lower leg 0.5, upper leg 0.5, hip 0.4 gives 1.2. This value is not
            // multiplied by m_fScale.
            m_fDistToLowerTorso = fLowerLegLength + fUpperLegLength + fHipLength / 2;



            #region Body
            // Lower torso, centred on pos. Each segment box is 0.2·scale shorter than its bone
            // span. For instance, with hip 0.4 and upper leg 1.0 this box reaches down to −0.1 and
            // the upper leg's top sits at −0.3, leaving a 0.2 gap between them.
            box = new Box(pos, m_fScale * (fShoulderWidth - 0.3f), m_fScale * (fHipLength - 0.2f), m_fScale * (fShoulderWidth / 2), 10);
            m_world.Space.Add(box);
            components.Add(box);
            // jointUpper and jointLower hold the parent and child of the joint being made; they
            // are reassigned as each chain is walked.
            BEPUphysics.Entities.Prefabs.Box jointUpper = box;
            bodyLower = box;

            // Left upper leg, centred half a hip plus half an upper leg below pos and shifted
            // −fHipWidth in X.
            box = new Box(pos + m_fScale * new Vector3(-fHipWidth, -(fHipLength + fUpperLegLength) / 2, 0), m_fScale * girth, m_fScale * (fUpperLegLength - 0.2f), m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            BEPUphysics.Entities.Prefabs.Box jointLower = box;
            leftLegUpper = box;

            // Both joint points lie on the hip line at y = −fHipLength/2, one 0.25·scale above it
            // and one below. For hip 0.4 they fall at +0.05 and −0.45. Every joint below uses the
            // same pattern around the boundary between its two segments.
            Vector3 connectionA = pos + m_fScale * new Vector3(-fHipWidth, -(fHipLength - 0.5f) / 2, 0);
            Vector3 connectionB = pos + m_fScale * new Vector3(-fHipWidth, -(fHipLength + 0.5f) / 2, 0);
            // One controller per joint. It is added to m_motors so Update can step it and the loop
            // after the build can retune it.
            BaseJointController Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            // Starting stiffness, which is overwritten to 100 for motors 0–12 after the build.
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);
            
            // lower legs
            box = new Box(box.Position + m_fScale * new Vector3(0, -(fUpperLegLength + fLowerLegLength) / 2, 0), m_fScale * girth, m_fScale * (fLowerLegLength - 0.2f), m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            leftLegLower = box;

            jointUpper = jointLower;
            jointLower = box;
            // Knee points straddle the bottom of the upper-leg segment, measured from the upper
            // leg's centre.
            connectionA = jointUpper.Position + m_fScale * new Vector3(0, -(fUpperLegLength - 0.5f)/2, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3(0, -(fUpperLegLength + 0.5f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // feet
            box = new Box(box.Position + m_fScale * new Vector3(0, -(fLowerLegLength + 0.2f) / 2, -0.3f), m_fScale * 0.6f, m_fScale * 0.2f, m_fScale * 1f, 10);
            // The foot box is 0.6 × 0.2 × 1 (longest in Z) and offset 0.3·scale toward −Z. Its
            // ankle joint points are only 0.2·scale apart.
            m_world.Space.Add(box);
            components.Add(box);
            leftFoot = box;

            jointUpper = jointLower;
            jointLower = box;
            connectionA = jointUpper.Position + m_fScale * new Vector3(0, -(fLowerLegLength - 0.2f)/2, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3(0, -(fLowerLegLength + 0.2f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);
            #endregion
            #region Other Leg
            // right legs upper
            box = new Box(pos + m_fScale * new Vector3(fHipWidth, -(fHipLength + fUpperLegLength) / 2, 0), m_fScale * girth, m_fScale * (fUpperLegLength - 0.2f), m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            // components[0] is the lower torso, so the right leg hangs from the same box as the
            // left.
            jointUpper = (BEPUphysics.Entities.Prefabs.Box)components[0];
            jointLower = box;
            rightLegUpper = box;

            connectionA = pos + m_fScale * new Vector3(fHipWidth, -(fHipLength - 0.5f) / 2, 0);
            connectionB = pos + m_fScale * new Vector3(fHipWidth, -(fHipLength + 0.5f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // lower legs
            box = new Box(box.Position + m_fScale * new Vector3(0, -(fUpperLegLength + fLowerLegLength) / 2, 0), m_fScale * girth, m_fScale * (fLowerLegLength - 0.2f), m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            rightLegLower = box;

            jointUpper = jointLower;
            jointLower = box;
            connectionA = jointUpper.Position + m_fScale * new Vector3(0, -(fUpperLegLength - 0.5f) / 2, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3(0, -(fUpperLegLength + 0.5f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // right feet
            box = new Box(box.Position + m_fScale * new Vector3(0, -(fLowerLegLength + 0.2f) / 2, -0.3f), m_fScale * 0.6f, m_fScale * 0.2f, m_fScale * 1f, 10);
            m_world.Space.Add(box);
            components.Add(box);
            jointUpper = jointLower;
            jointLower = box;
            connectionA = jointUpper.Position + m_fScale * new Vector3(0, -(fLowerLegLength - 0.2f) / 2, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3(0, -(fLowerLegLength + 0.2f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            rightFoot = box;
            m_motors.Add(Jointz);
            #endregion
            #region Torso
            // add stomach
            box = new Box(pos + m_fScale * new Vector3(0, (fHipLength + fTorsoLength) / 2, 0), m_fScale * (fShoulderWidth - 0.3f), m_fScale * (fTorsoLength - 0.2f), m_fScale * (fShoulderWidth / 2), 10);
            m_world.Space.Add(box);
            components.Add(box);
            bodyMid = box;

            // The stomach is also jointed to the lower torso, at the top of the hip segment.
            jointUpper = (BEPUphysics.Entities.Prefabs.Box)components[0];
            jointLower = box;

            connectionA = pos + m_fScale * new Vector3(0, (fHipLength - 0.5f) / 2, 0);
            connectionB = pos + m_fScale * new Vector3(0, (fHipLength + 0.5f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // upper torso
            box = new Box(box.Position + m_fScale * new Vector3(0, (fChestHeight + fTorsoLength) / 2, 0), m_fScale * (fShoulderWidth - 0.3f), m_fScale * (fChestHeight - 0.2f), m_fScale * fShoulderWidth / 2, 10);
            m_world.Space.Add(box);
            components.Add(box);
            // The head, shoulders and arm anchors are all measured from the upper-torso box's
            // centre.
            Vector3 vUpperTorso = box.Position;
            bodyUpper = box;

            jointUpper = jointLower;
            jointLower = box;
            // Chest joint points straddle the top of the stomach segment, measured from the
            // stomach's centre.
            connectionA = jointUpper.Position + m_fScale * new Vector3(0, (fTorsoLength - 0.5f) / 2, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3(0, (fTorsoLength + 0.5f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);


            // head goes here
            box = new Box(vUpperTorso + m_fScale * new Vector3(0, fChestHeight / 2 + headSide / 2 + 0.2f, 0), m_fScale * headSide, m_fScale * headSide, m_fScale * headSide, 10);
            m_world.Space.Add(box);
            components.Add(box);
            // The head cube sits 0.2·scale above the chest segment's top.
            head = box;

            jointUpper = jointLower;
            jointLower = box;

            connectionA = vUpperTorso + m_fScale * new Vector3(0, (fChestHeight - 0.5f) / 2, 0);
            connectionB = vUpperTorso + m_fScale * new Vector3(0, (fChestHeight + 0.5f) / 2, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // left upper arm is next to head
            BEPUphysics.Entities.Prefabs.Box pUpperSpine = jointUpper;
            // pUpperSpine is the upper-torso box, because jointUpper was moved onto it before the
            // head joint was made. Both arms attach to it at fNeckLength above the chest box's
            // bottom.
            box = new Box(vUpperTorso + m_fScale * new Vector3(-(fShoulderWidth + fUpperArmLength) / 2, -fChestHeight / 2 + fNeckLength, 0), m_fScale * (fUpperArmLength - 0.2f), m_fScale * girth, m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            leftArmUpper = box;

            jointUpper = pUpperSpine;
            jointLower = box;
            // Shoulder joint points straddle x = −fShoulderWidth/2; the right side mirrors this
            // with positive X.
            connectionA = vUpperTorso + m_fScale * new Vector3(-(fShoulderWidth - 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            connectionB = vUpperTorso + m_fScale * new Vector3(-(fShoulderWidth + 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // upper - lower arm
            box = new Box(box.Position + m_fScale * new Vector3(-(fUpperArmLength + fLowerArmLength) / 2, 0, 0), m_fScale * (fLowerArmLength - 0.2f), m_fScale * girth, m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            leftArmLower = box;
            jointUpper = jointLower;
            jointLower = box;
            // Elbow points straddle the outer end of the upper arm, measured from its centre along
            // −X.
            connectionA = jointUpper.Position + m_fScale * new Vector3(-(fUpperArmLength - 0.5f) / 2, 0, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3(-(fUpperArmLength + 0.5f) / 2, 0, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);
            // ---- Right arm ---

            box = new Box(vUpperTorso + m_fScale * new Vector3((fShoulderWidth + fUpperArmLength) / 2, -fChestHeight / 2 + fNeckLength, 0), m_fScale * (fUpperArmLength - 0.2f), m_fScale * girth, m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            rightArmUpper = box;

            jointUpper = pUpperSpine;
            jointLower = box;
            connectionA = vUpperTorso + m_fScale * new Vector3((fShoulderWidth - 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            connectionB = vUpperTorso + m_fScale * new Vector3((fShoulderWidth + 0.5f) / 2, -fChestHeight / 2 + fNeckLength, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            // This controller is given no Tension here, but as motor 11 it gets Tension 100 in the
            // loop after the build.
            m_motors.Add(Jointz);

            // upper - lower arm
            box = new Box(box.Position + m_fScale * new Vector3((fUpperArmLength + fLowerArmLength) / 2, 0, 0), m_fScale * (fLowerArmLength - 0.2f), m_fScale * girth, m_fScale * girth, 10);
            m_world.Space.Add(box);
            components.Add(box);
            rightArmLower = box;
            jointUpper = jointLower;
            jointLower = box;
            connectionA = jointUpper.Position + m_fScale * new Vector3((fUpperArmLength - 0.5f) / 2, 0, 0);
            connectionB = jointUpper.Position + m_fScale * new Vector3((fUpperArmLength + 0.5f) / 2, 0, 0);
            Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
            Jointz.Tension = 1300f;
            m_motors.Add(Jointz);

            // Hand boxes (0.8 × 0.3 × 0.6) extend outward from each lower arm. Their wrist joint
            // points are 0.8·scale apart around the end of the lower arm.
            if (m_bHasHands)
            {
                // add right hand
                box = new Box(rightArmLower.Position + m_fScale * new Vector3((fLowerArmLength + 0.8f) / 2, 0, 0), m_fScale * 0.8f, m_fScale * 0.3f, m_fScale * 0.6f, 10);
                m_world.Space.Add(box);
                components.Add(box);
                jointUpper = (BEPUphysics.Entities.Prefabs.Box)rightArmLower;
                jointLower = box;

                connectionA = jointUpper.Position + m_fScale * new Vector3((fLowerArmLength - 0.8f)/2, 0, 0);
                connectionB = jointUpper.Position + m_fScale * new Vector3((fLowerArmLength + 0.8f) / 2, 0, 0);
                Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
                Jointz.Tension = 1300f;
                rightHand = box;
                m_motors.Add(Jointz);
                // add left hand
                box = new Box(leftArmLower.Position + m_fScale * new Vector3(-(fLowerArmLength + 0.8f) / 2, 0, 0), m_fScale * 0.8f, m_fScale * 0.3f, m_fScale * 0.6f, 10);
                m_world.Space.Add(box);
                components.Add(box);
                jointUpper = (BEPUphysics.Entities.Prefabs.Box)leftArmLower;
                jointLower = box;
                connectionA = jointUpper.Position + m_fScale * new Vector3(-(fLowerArmLength - 0.8f) / 2, 0, 0);
                connectionB = jointUpper.Position + m_fScale * new Vector3(-(fLowerArmLength + 0.8f) / 2, 0, 0);
                Jointz = new BaseJointController(m_world, jointUpper, jointLower, connectionA, connectionB);
                Jointz.Tension = 1300f;
                leftHand = box;
                m_motors.Add(Jointz);
            }
            #endregion

            // The placeholder box made before the avatar was ready leaves the space and the drawer.
            foreach (BEPUphysics.Entities.Entity placeholder in m_entities)
            {
                // In the constructor's ready path no placeholder box is added before Init, so this
                // removes only what m_entities held.
                m_world.Space.Remove(placeholder);
                m_world.Game.ModelDrawer.Remove(placeholder);
            }

            // From here m_entities[0] is the lower torso, which Draw and GetDefaultPart depend on.
            m_entities = components;

            foreach (BEPUphysics.Entities.Entity entity in m_entities)
            {
                // An entity tagged "noDisplayObject" is kept out of the model drawer and has its
                // tag cleared.
                if ((string)entity.Tag != "noDisplayObject")
                    m_world.Game.ModelDrawer.Add(entity);
                else
                    entity.Tag = null;
                // Only constraints already on the entities are handed to the constraint drawer;
                // the twist limits are created after this loop. Add may return null, which is
                // skipped.
                foreach (BEPUphysics.Constraints.EntitySolverUpdateable constraint in entity.SolverUpdateables)
                {
                    BEPUphysicsDrawer.Lines.LineDisplayObjectBase displayObjectBase = m_world.Game.ConstraintDrawer.Add(constraint);
                    if (displayObjectBase != null)
                        displayObjectBase.IsDrawing = constraint.IsActive;
                }
            }

            m_primitives = new List<Primitives3D.GeometricPrimitive>();
            // Every part is a Box, so this adds one cube per entity, keeping m_primitives
            // index-aligned with m_entities.
            for (int index = 0; index < m_entities.Count; ++index)
            {
                if (m_entities[index] is BEPUphysics.Entities.Prefabs.Box)
                    m_primitives.Add(new Primitives3D.CubePrimitive(m_world.Game.GraphicsDevice));
                else if (m_entities[index] is BEPUphysics.Entities.Prefabs.Sphere)
                    m_primitives.Add(new Primitives3D.SpherePrimitive(m_world.Game.GraphicsDevice));
            }
            #region Add Angular Motors and Joints

            // limit jittery motion
            for (int i = 0; i < 13; i++)
            {
                // Indices 0–12 cover every joint except the two wrists, so this runs safely with
                // or without hands; the wrist joints keep Tension 1300.
                m_motors[i].Tension = 100;
                m_motors[i].JointsMode = JOINT_MODE.NONE;
            }

            #region Angle Limits
            // Torso upper to middle
            BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyUpper, bodyMid,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            // Each TwistLimit bounds, in radians, how far two boxes may twist relative to each
            // other about the given axes. Here ±0.5 is about ±29°.
            m_world.Space.Add(limit);
            // Torso middle to lower
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyMid, bodyLower,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // torso upper to head
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyUpper, head,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -2, 2f);
            // The neck allows ±2 radians, about ±115°, far wider than the other joints.
            m_world.Space.Add(limit);

            // left upper arm with left lower arm
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(leftArmUpper, leftArmLower,
                new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // torso upper with left arm
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyUpper, leftArmUpper,
                new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // right upper arm with right lower arm
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(rightArmUpper, rightArmLower,
                new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // torso upper with right arm
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyUpper, rightArmUpper,
                new Vector3(1, 0, 0), new Vector3(1, 0, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // legs constraints
            // left foot to left lower leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(leftFoot, leftLegLower,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // left lower leg with left upper leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(leftLegUpper, leftLegLower,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // left upper leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(leftLegUpper, leftLegLower,
                new Vector3(1, 0, 0), new Vector3(1, 0, 0), -2f, 0f);
            // The knee is bounded about X from −2 to 0 radians, so it bends to one side of
            // straight only.
            m_world.Space.Add(limit);

            // right upper leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(rightLegUpper, rightLegLower,
                new Vector3(1, 0, 0), new Vector3(1, 0, 0), -2f, 0f);
            m_world.Space.Add(limit);

            // lower torso to upper leg left
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyLower, leftLegUpper,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // right foot to lower right leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(rightFoot, rightLegLower,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);


            // right lower leg with right upper leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(rightLegUpper, rightLegLower,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // right upper leg with torso
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(bodyLower, rightLegUpper,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            
            // right foot with right lower leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(rightLegLower, rightFoot,
                new Vector3(1, 0, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            // Each foot ends up with three limits against its lower leg: this one pairing the
            // leg's X axis with the foot's Y, plus two on Y with the entities in either order.
            m_world.Space.Add(limit);

            // left foot with left lower leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(leftLegLower, leftFoot,
                new Vector3(1, 0, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);


            // right foot with right lower leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(rightLegLower, rightFoot,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);

            // left foot with left lower leg
            limit = new BEPUphysics.Constraints.TwoEntity.JointLimits.TwistLimit(leftLegLower, leftFoot,
                new Vector3(0, 1, 0), new Vector3(0, 1, 0), -0.5f, 0.5f);
            m_world.Space.Add(limit);
            #endregion
            #endregion
        }

        /// <summary>
        /// Returns m2 times the inverse of m1, after flipping the Left and Forward axes of both.
        /// When both parts share one orientation the result is identity, so a joint at rest yields
        /// no rotation.
        /// </summary>
        public Matrix AngleBetween(BEPUphysics.MathExtensions.Matrix3X3 m1, BEPUphysics.MathExtensions.Matrix3X3 m2)
        {
            // m1 and m2 are struct copies, so the callers' orientation matrices are unchanged.
            m1.Left = -m1.Left;
            m2.Left = -m2.Left;
            m1.Forward = -m1.Forward;
            m2.Forward = -m2.Forward;
            // Inverting into m1 in place is fine because m1 is not used again before the product.
            BEPUphysics.MathExtensions.Matrix3X3.Invert(ref m1, out m1);
            m1 = m2 * m1;
            return BEPUphysics.MathExtensions.Matrix3X3.ToMatrix4X4(m1);
        }


        /// <summary>
        /// Poses the avatar from the ragdoll's relative part orientations and draws it with the
        /// camera's view and projection.
        /// </summary>
        public override void Draw(TimeTracker gameTime, Renderer3D.ShapeInstanceHandler handler)
        {
            Matrix matBntoLHand = Matrix.Identity;
            Matrix matBntoRHand = Matrix.Identity;

            // The arms and hands exist only once the doll is built.
            if (m_bHasHands && m_bLoaded)
            {
                // calculate lower arm to hand
                matBntoLHand = AngleBetween(leftArmLower.OrientationMatrix, leftHand.OrientationMatrix);
                matBntoRHand = AngleBetween(rightArmLower.OrientationMatrix, rightHand.OrientationMatrix);
            }
            
            // Before the build no avatar is drawn here, since the part fields are still unset.
            if (m_bLoaded)
            {
                // update the skel. anim
                // reposition the avatar relative to its torso
                Matrix m = BEPUphysics.MathExtensions.Matrix3X3.ToMatrix4X4(m_entities[0].OrientationMatrix);


                // Passes 15 relative rotations (ankles, knees, hips, shoulders, elbows, wrists,
                // neck, stomach, chest), then a root position. That position is moved from the
                // lower torso's centre along that box's own down axis, so the avatar follows the
                // torso when it tips or inverts. For a distance of 1.2 and an upright torso, the
                // root lands 1.2 straight below the box's centre.
                m_avatarHandler.SetRotations(
                    AngleBetween(leftLegLower.OrientationMatrix, leftFoot.OrientationMatrix),
                    AngleBetween(rightLegLower.OrientationMatrix, rightFoot.OrientationMatrix),
                    AngleBetween(leftLegUpper.OrientationMatrix, leftLegLower.OrientationMatrix),
                    AngleBetween(rightLegUpper.OrientationMatrix, rightLegLower.OrientationMatrix),
                    AngleBetween(bodyLower.OrientationMatrix, leftLegUpper.OrientationMatrix),
                    AngleBetween(bodyLower.OrientationMatrix, rightLegUpper.OrientationMatrix),
                    AngleBetween(bodyUpper.OrientationMatrix, leftArmUpper.OrientationMatrix),
                    AngleBetween(bodyUpper.OrientationMatrix, rightArmUpper.OrientationMatrix),
                    AngleBetween(leftArmUpper.OrientationMatrix, leftArmLower.OrientationMatrix),
                    AngleBetween(rightArmUpper.OrientationMatrix, rightArmLower.OrientationMatrix),
                    matBntoLHand,
                    matBntoRHand,
                    AngleBetween(bodyUpper.OrientationMatrix, head.OrientationMatrix),
                    AngleBetween(bodyLower.OrientationMatrix, bodyMid.OrientationMatrix),
                    AngleBetween(bodyMid.OrientationMatrix, bodyUpper.OrientationMatrix),
                    m_entities[0].Position + (m.Down * m_fDistToLowerTorso), 0, 1,
                    m);


                // Draws with the current camera, after SetRotations has posed the avatar for this
                // frame.
                m_avatarHandler.Draw(m_world.Game.Camera.ViewMatrix, m_world.Game.Camera.ProjectionMatrix);
            }
        }


       
        /// <summary>
        /// Gives callers the avatar handler that this doll poses.
        /// </summary>
        public Avatar.AvatarHandler GetHandler()
        {
            return m_avatarHandler;
        }

        /// <summary>
        /// The placeholder box before the build, and the lower-torso box after it.
        /// </summary>
        public override BEPUphysics.Entities.Entity GetDefaultPart()
        {
            return m_entities[0];
        }
    }

}
