using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Avatar
{
    /// <summary>
    /// The avatar of the gamer on one controller. It loads the gamer's avatar description and
    /// renderer (IsReady tells when both are there), gives the bind-pose bone positions the
    /// ragdoll is sized from, and poses the avatar from the ragdoll's joint rotations for drawing.
    /// Positions are in ragdoll units, AvatarScale times the avatar's own units, so the avatar is
    /// about 5 units tall.
    /// </summary>
    public class AvatarHandler
    {
        /// <summary>
        /// Ragdoll units per avatar unit (the same factor the editor's player draws its avatar with).
        /// </summary>
        const float AvatarScale = 3.0f;

        static Random s_random = new Random();

        AvatarDescription m_description;
        AvatarRenderer m_renderer;
        List<Matrix> m_boneTransforms;
        Vector3[] m_bindPositions;
        Matrix m_world;
        AvatarExpression m_expression;

        /// <summary>
        /// Starts loading the avatar of the gamer signed in on the given controller (the first
        /// signed-in gamer when that controller has none).
        /// </summary>
        public AvatarHandler(int controllerIndex)
        {
            GamerCollection<SignedInGamer> gamers = Gamer.SignedInGamers;
            Gamer gamer = null;
            if (gamers.Count > 0)
                gamer = gamers[controllerIndex >= 0 && controllerIndex < gamers.Count ? controllerIndex : 0];
            m_description = AvatarDescription.FromGamer(gamer);
            m_world = Matrix.CreateScale(AvatarScale);
            Update();
        }

        /// <summary>
        /// True once the description and renderer have loaded; until then GetBonePos gives zero.
        /// </summary>
        public bool IsReady
        {
            get { return m_renderer != null && m_renderer.IsLoaded; }
        }

        public bool IsMale()
        {
            return m_description != null && m_description.BodyType == AvatarBodyType.Male;
        }

        /// <summary>
        /// Per-frame update: creates the renderer as soon as the description is available and
        /// takes the skeleton from it.
        /// </summary>
        public void Update()
        {
            if (m_renderer != null || m_description == null || !m_description.IsValid)
                return;

            m_renderer = new AvatarRenderer(m_description);
            m_boneTransforms = new List<Matrix>(m_renderer.BindPose);

            // Bind-pose world transforms: each bone's transform relative to its parent, times the
            // parent's world transform.
            Matrix[] world = new Matrix[AvatarRenderer.BoneCount];
            m_bindPositions = new Vector3[AvatarRenderer.BoneCount];
            for (int i = 0; i < world.Length; i++)
            {
                int parent = m_renderer.ParentBones[i];
                world[i] = parent < 0 ? m_renderer.BindPose[i] : m_renderer.BindPose[i] * world[parent];
                m_bindPositions[i] = world[i].Translation * AvatarScale;
            }
        }

        /// <summary>
        /// Bind-pose position of a bone with the avatar standing at the origin, in ragdoll units.
        /// </summary>
        public Vector3 GetBonePos(AvatarBone bone)
        {
            if (!IsReady)
                return Vector3.Zero;
            return m_bindPositions[(int)bone];
        }

        /// <summary>
        /// Poses the avatar from the ragdoll: each rotation is a joint's rotation relative to its
        /// parent, applied on top of that bone's bind pose; every other bone keeps its bind pose.
        /// The avatar's root is put at rootPosition with rootOrientation, turned a further yaw
        /// radians about its up axis and scaled by scale (the ragdoll passes 0 and 1).
        /// </summary>
        public void SetRotations(Matrix leftAnkle, Matrix rightAnkle, Matrix leftKnee, Matrix rightKnee,
            Matrix leftHip, Matrix rightHip, Matrix leftShoulder, Matrix rightShoulder,
            Matrix leftElbow, Matrix rightElbow, Matrix leftWrist, Matrix rightWrist,
            Matrix neck, Matrix backLower, Matrix backUpper,
            Vector3 rootPosition, float yaw, float scale, Matrix rootOrientation)
        {
            if (!IsReady)
                return;

            for (int i = 0; i < m_boneTransforms.Count; i++)
                m_boneTransforms[i] = m_renderer.BindPose[i];

            PoseBone(AvatarBone.AnkleLeft, leftAnkle);
            PoseBone(AvatarBone.AnkleRight, rightAnkle);
            PoseBone(AvatarBone.KneeLeft, leftKnee);
            PoseBone(AvatarBone.KneeRight, rightKnee);
            PoseBone(AvatarBone.HipLeft, leftHip);
            PoseBone(AvatarBone.HipRight, rightHip);
            PoseBone(AvatarBone.ShoulderLeft, leftShoulder);
            PoseBone(AvatarBone.ShoulderRight, rightShoulder);
            PoseBone(AvatarBone.ElbowLeft, leftElbow);
            PoseBone(AvatarBone.ElbowRight, rightElbow);
            PoseBone(AvatarBone.WristLeft, leftWrist);
            PoseBone(AvatarBone.WristRight, rightWrist);
            PoseBone(AvatarBone.Neck, neck);
            PoseBone(AvatarBone.BackLower, backLower);
            PoseBone(AvatarBone.BackUpper, backUpper);

            // The avatar faces +Z while the ragdoll faces -Z (the joint rotations come in the same
            // half-turned frame), hence the half turn about Y.
            m_world = Matrix.CreateScale(AvatarScale * scale) * Matrix.CreateRotationY(MathHelper.Pi + yaw)
                * rootOrientation * Matrix.CreateTranslation(rootPosition);
        }

        void PoseBone(AvatarBone bone, Matrix rotation)
        {
            int i = (int)bone;
            m_boneTransforms[i] = rotation * m_renderer.BindPose[i];
        }

        /// <summary>
        /// Picks a random eye and mouth expression, shown from the next Draw on.
        /// </summary>
        public void RandomizeExpression()
        {
            AvatarEye[] eyes = (AvatarEye[])Enum.GetValues(typeof(AvatarEye));
            AvatarMouth[] mouths = (AvatarMouth[])Enum.GetValues(typeof(AvatarMouth));
            AvatarEye eye = eyes[s_random.Next(eyes.Length)];
            m_expression.LeftEye = eye;
            m_expression.RightEye = eye;
            m_expression.Mouth = mouths[s_random.Next(mouths.Length)];
        }

        /// <summary>
        /// Draws the posed avatar with the given view and projection.
        /// </summary>
        public void Draw(Matrix view, Matrix projection)
        {
            if (!IsReady)
                return;
            m_renderer.World = m_world;
            m_renderer.View = view;
            m_renderer.Projection = projection;
            m_renderer.Draw(m_boneTransforms, m_expression);
        }
    }
}
