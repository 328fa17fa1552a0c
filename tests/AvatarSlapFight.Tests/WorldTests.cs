/*
 * Checks that the physics world's ground top sits at height 0.5 and that a unit box dropped onto
 * it settles there, with its centre at 1.0.
 */
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Renderer;
using Xunit;

namespace AvatarSlapFight.Tests
{
    [Collection("game")]
    public class WorldTests
    {
        readonly Game1 m_game;

        public WorldTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        [Fact]
        public void BoxFallsAndRestsOnTheGroundTop()
        {
            World world = new World(m_game);
            Box ground = (Box)world.Ground;
            Assert.Equal(0.5f, ground.Position.Y + ground.HalfHeight, 3);

            // A 1x1x1 box with mass 1, dropped from height 6.
            Box box = new Box(new Vector3(0, 6, 0), 1, 1, 1, 1);
            world.Space.Add(box);
            // A fixed 1/60 s step, so 300 updates simulate 5 seconds.
            TimeTracker time = new TimeTracker(new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1 / 60.0)));
            for (int i = 0; i < 300; i++)
                world.Update(time);
            // Ground top 0.5 plus half the cube's height 0.5 gives a resting centre of 1.0,
            // checked to one decimal place.
            Assert.Equal(1.0f, box.Position.Y, 1);
            Assert.True(box.LinearVelocity.Length() < 0.05f);
        }
    }
}
