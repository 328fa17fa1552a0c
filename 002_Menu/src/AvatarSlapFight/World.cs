using System.Diagnostics;
using AvatarSlapFight;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Primitives3D;
using System.Threading;

namespace AvatarSlapFight
{
    /// <summary>
    /// Representation of an individual physics demo.
    /// Sets up the entities in the space which is running the simulation.
    /// </summary>
    public class World
    {
        private int accumulatedPhysicsFrames;
        private double accumulatedPhysicsTime;
        private double previousTimeMeasurement;
        /// <summary>
        /// Physics time in seconds.
        /// </summary>
        public double PhysicsTime { get; private set; }
        /// <summary>
        /// Gets the game associated with the demo.
        /// </summary>
        public Game1 Game { get; private set; }
        /// <summary>
        /// Gets the space associated with the demo.
        /// </summary>
        public Space Space { get; private set; }

        private Box ground;

        /// <summary>
        /// Constructs a new demo.
        /// </summary>
        /// <param name="game">Associated game.</param>
        public World(Game1 game)
        {
            // Three extra solver threads are added, and each pins itself to one hardware thread
            // when it starts. On the Xbox 360's three two-thread cores, indices 1, 3 and 5 put one
            // worker on each core.
            Game = game;
            Space = new Space();


            Space.ThreadManager.AddThread(b =>
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });
            }, null);
            Space.ThreadManager.AddThread(b =>
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
            }, null);
            Space.ThreadManager.AddThread(b =>
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
            }, null);
            // Initialize the camera.
            game.Camera.Yaw = 0;
            game.Camera.Pitch = 0;

            // Gravity is 12 units per second squared, straight down.
            Space.ForceUpdater.Gravity = Vector3.Down * 12;

            InitPhysicsObj(game);
        }

        private void InitPhysicsObj(Game1 game)
        {
            // The box has no mass, so the physics engine treats it as kinematic and it does not
            // fall. Its centre is at y = -3.5 and it is 1 thick, so the standing surface is at y =
            // -3. It spans -40 to 40 on X and Z.
            ground = new Box(new Vector3(0, -3.5f, 0), 80, 1, 80);
            Space.Add(ground);
            

            game.Camera.Position = new Vector3(0, 5, 25);
        }
        /// <summary>
        /// Updates the demo.
        /// </summary>
        public virtual void Update(TimeTracker gameTime)
        {


            // This is the wall-clock cost of one step, converted to seconds with the stopwatch
            // frequency.
            long start = Stopwatch.GetTimestamp();
            Space.Update();
            long timeTaken = Stopwatch.GetTimestamp() - start;
            accumulatedPhysicsTime += (double)timeTaken / Stopwatch.Frequency;
            accumulatedPhysicsFrames++;

            previousTimeMeasurement += gameTime.FractionOfSecond;
            //Take an average of physics performance over the last three tenths of a second.
            //It's just an average, but it is sufficient for visualization.
            if (previousTimeMeasurement > .30f)
            {
                // Subtracting instead of zeroing carries the overshoot into the next window, so
                // windows average about 0.3 s. For example, 18 steps totalling 0.036 s give a
                // PhysicsTime of 0.002 s per step.
                previousTimeMeasurement -= .30f;
                PhysicsTime = accumulatedPhysicsTime / accumulatedPhysicsFrames;
                accumulatedPhysicsTime = 0;
                accumulatedPhysicsFrames = 0;
            }
        }

        /// <summary>
        /// Draws an additional user interface on top of the demo if necessary.
        /// Override to use.
        /// </summary>
        public virtual void DrawUI()
        {

        }

        /// <summary>
        /// Called on demo changes to clean up resources that might be holding onto 
        /// old objects.
        /// </summary>
        public virtual void CleanUp()
        {



            //Put everything back in the shared space.
            ConfigurationHelper.ApplyDefaultSettings(Space);
            // The space is disposed after its settings are restored, so this World must not be
            // updated after CleanUp.
            Space.Dispose();
        }

        /// <summary>
        /// Gets the ground 
        /// </summary>
        public BEPUphysics.Entities.Entity Ground
        {
            get { return ground; }
        }
    }
}
