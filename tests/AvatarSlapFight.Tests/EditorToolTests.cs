using System;
using System.Collections;
using System.Reflection;
using AvatarSlapFight;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using K = Microsoft.Xna.Framework.Input.Keys;
using Screens;
using Xunit;

namespace AvatarSlapFight.Tests
{
    /// <summary>
    /// The editor's weld and joint tools as a player uses them, with fed keys: the block picked is the one in view.
    /// </summary>
    [Collection("game")]
    public class EditorToolTests
    {
        readonly Game1 m_game;
        readonly World m_world;

        public EditorToolTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            m_world = (World)typeof(Game1).GetField("m_world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_game);
            Play.Reset(m_game);
        }

        void Keys(params K[] keys)
        {
            foreach (K k in keys)
                Play.Press(m_game, k);
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>New Scene, two blocks created and dropped (the second onto the first), then Change Tool pressed.</summary>
        GameScreen TwoBlocksThenTool(params K[] toolKeys)
        {
            // A fresh space, as leaving a scene gives, so no other test's blocks stand in view.
            m_world.Init();
            new StartMenu(m_world);
            Keys(K.Down, K.Space, K.Space);
            GameScreen game = (GameScreen)Play.Top;
            Keys(K.Space, K.Back);
            Play.Frames(m_game, 60);
            Keys(K.Space, K.Back);
            Play.Frames(m_game, 60);
            Keys(toolKeys);
            return game;
        }

        /// <summary>Pitches the camera straight at the point (it lies ahead along -Z), then presses the key.</summary>
        void PressAt(Vector3 p, K key)
        {
            Vector3 d = p - m_game.Camera.Position;
            m_game.Camera.Pitch = (float)Math.Atan2(d.Y, -d.Z);
            Keys(key);
        }

        [Fact]
        public void WeldToolWeldsTheTwoBlocksInView()
        {
            GameScreen game = TwoBlocksThenTool(K.Right);
            PressAt(game.Scene.GetEntity(1).Position, K.Space);
            Assert.Same(game.Scene.GetEntity(1), Field(game.PlayerTools, "m_savedEntity1"));
            PressAt(game.Scene.GetEntity(2).Position, K.Space);
            Assert.Single((IList)Field(game.Scene, "m_welds"));
        }

        [Fact]
        public void JointToolJoinsTwoBlocksInViewAndDeletesTheJointInView()
        {
            GameScreen game = TwoBlocksThenTool(K.Left);
            PressAt(game.Scene.GetEntity(1).Position, K.Space);
            PressAt(game.Scene.GetEntity(2).Position, K.Space);
            IList joints = (IList)Field(game.Scene, "m_joints");
            Controllers.BaseJointController joint = Assert.IsType<Controllers.BaseJointController>(Assert.Single(joints));
            Assert.True(joint.ConnectionA == game.Scene.GetEntity(1) && joint.ConnectionB == game.Scene.GetEntity(2));
            PressAt(joint.ConnectionA.Position + ((BEPUphysics.Constraints.TwoEntity.Joints.BallSocketJoint)Field(joint, "m_joint")).OffsetA, K.X);
            Assert.Empty(joints);
        }

        [Fact]
        public void MaterialToolAppliesTheSurfaceActivatedInTheEditor()
        {
            GameScreen game = TwoBlocksThenTool(K.Right, K.Right);
            // Change Material; down past the three sliders to the grid, activate its third cell,
            // then move the highlight on and leave with B without activating it.
            Keys(K.Back, K.Down, K.Down, K.Down, K.Right, K.Right, K.Space, K.Right, K.Back, K.None);
            PressAt(game.Scene.GetEntity(1).Position, K.Space);
            Shapes.ShapeController shape = game.Scene.GetShape(game.Scene.GetEntity(1));
            Assert.Equal(2, typeof(Shapes.ShapeController).GetField("m_RenderType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shape));
        }
    }
}
