using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The local gamer's avatar playing keyframed animations. The pose holds one matrix per bone:
    /// the bone's rotation on top of its bind pose (identity leaves the bone in the bind pose).
    /// Update sets the pose from the playing animation; SetPose can then override it for the
    /// frame, and UpdateJointPositions turns it into world positions through the skeleton and
    /// World. No animation data ships with the game, so Idle and Walk both hold the bind pose.
    /// </summary>
    public class AnimatedAvatarHandler
    {
        AvatarRenderer m_renderer;
        Dictionary<AnimationType, Matrix[]> m_animations;
        List<Matrix> m_pose;
        ReadOnlyCollection<Matrix> m_readOnlyPose;
        List<Matrix> m_boneTransforms;
        Vector3[] m_jointPositions;

        public AnimatedAvatarHandler()
        {
            m_pose = new List<Matrix>(AvatarRenderer.BoneCount);
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                m_pose.Add(Matrix.Identity);
            m_readOnlyPose = new ReadOnlyCollection<Matrix>(m_pose);
            m_boneTransforms = new List<Matrix>(m_pose);
            m_jointPositions = new Vector3[AvatarRenderer.BoneCount];
            m_animations = new Dictionary<AnimationType, Matrix[]>();

            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            AnimType = AnimationType.Idle;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        /// <summary>
        /// The animation playing.
        /// </summary>
        public AnimationType AnimType { get; private set; }

        /// <summary>
        /// The current pose, one matrix per bone.
        /// </summary>
        public ReadOnlyCollection<Matrix> Pose
        {
            get { return m_readOnlyPose; }
        }

        /// <summary>
        /// Sets up the animations. No animation assets ship with the game, so nothing is read from
        /// the content manager and every animation is a single bind-pose frame.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            foreach (AnimationType type in Enum.GetValues(typeof(AnimationType)))
            {
                Matrix[] frame = new Matrix[AvatarRenderer.BoneCount];
                for (int i = 0; i < frame.Length; i++)
                    frame[i] = Matrix.Identity;
                m_animations[type] = frame;
            }
        }

        /// <summary>
        /// Loads the avatar of the first signed-in gamer (the default avatar when nobody is).
        /// </summary>
        public void LoadAvatar()
        {
            GamerCollection<SignedInGamer> gamers = Gamer.SignedInGamers;
            AvatarDescription description = AvatarDescription.FromGamer(gamers.Count > 0 ? gamers[0] : null);
            m_renderer = new AvatarRenderer(description);
        }

        /// <summary>
        /// Starts the given animation from its beginning.
        /// </summary>
        public void PlayAnimation(AnimationType type)
        {
            AnimType = type;
        }

        /// <summary>
        /// Sets the pose from the playing animation. Each animation is one frame, so the elapsed
        /// time does not change which frame is shown.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            Matrix[] frame;
            if (!m_animations.TryGetValue(AnimType, out frame))
                return;
            for (int i = 0; i < frame.Length; i++)
                m_pose[i] = frame[i];
        }

        /// <summary>
        /// Replaces the pose for this frame (bones beyond the list keep their matrices).
        /// </summary>
        public void SetPose(List<Matrix> pose)
        {
            for (int i = 0; i < pose.Count && i < m_pose.Count; i++)
                m_pose[i] = pose[i];
        }

        /// <summary>
        /// Computes every bone's world position from the pose, the skeleton and World.
        /// </summary>
        public void UpdateJointPositions()
        {
            if (m_renderer == null)
                return;
            UpdateBoneTransforms();
            Matrix[] world = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < world.Length; i++)
            {
                int parent = m_renderer.ParentBones[i];
                world[i] = m_boneTransforms[i] * (parent < 0 ? World : world[parent]);
                m_jointPositions[i] = world[i].Translation;
            }
        }

        /// <summary>
        /// World position of a joint as of the last UpdateJointPositions.
        /// </summary>
        public Vector3 GetJointPosition(AvatarBone bone)
        {
            return m_jointPositions[(int)bone];
        }

        /// <summary>
        /// Draws the avatar in its current pose with World, View and Projection.
        /// </summary>
        public void Draw()
        {
            if (m_renderer == null)
                return;
            UpdateBoneTransforms();
            m_renderer.World = World;
            m_renderer.View = View;
            m_renderer.Projection = Projection;
            m_renderer.Draw(m_boneTransforms, new AvatarExpression());
        }

        /// <summary>
        /// Each bone's transform relative to its parent: its pose rotation, then its bind pose.
        /// </summary>
        void UpdateBoneTransforms()
        {
            for (int i = 0; i < m_pose.Count; i++)
                m_boneTransforms[i] = m_pose[i] * m_renderer.BindPose[i];
        }
    }
}
