using Renderer;
using System.Diagnostics;
using System.Threading;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;

namespace AvatarSlapFight
{
    /// <summary>
    /// Physics world holding the simulation space and the ground.
    /// </summary>
    public class World
    {
        int accumulatedPhysicsFrames;
        double accumulatedPhysicsTime;
        double previousTimeMeasurement;
        Box ground;
        
        /// <summary>
        /// Constructs a new world.
        /// </summary>
        /// <param name="game">Game owning these resources.</param>
        public World(Game1 game)
        {
            Game = game;
            Init();
        }

        /// <summary>
        /// Constructs the world.
        /// </summary>
        public void Init()
        {
            // Reinit disposes the old space first so its worker threads are released before the
            // new ones start.
            if (Space != null)
            {
                Space.Dispose();
                Space = null;
            }
            //Create the space that will contain the simulation.
            Space = new Space();
            // Worker threads are pinned to hardware threads 1, 3 and 5; SetProcessorAffinity
            // exists only on Xbox 360.
            Space.ThreadManager.AddThread(a => Thread.CurrentThread.SetProcessorAffinity(1), null);
            Space.ThreadManager.AddThread(a => Thread.CurrentThread.SetProcessorAffinity(3), null);
            Space.ThreadManager.AddThread(a => Thread.CurrentThread.SetProcessorAffinity(5), null);

            Game.Camera.Yaw = 0;
            Game.Camera.Pitch = 0;
            // Gravity is 7 units/s² rather than the usual 9.81.
            Space.ForceUpdater.Gravity = Vector3.Down * 7;
            InitPhysicsObj(Game);
        }

        /// <summary>
        /// Initializes the physical objects.
        /// </summary>
        private void InitPhysicsObj(Game1 game)
        {
            // Centre -24.5 with height 50 puts the top face at y = 0.5.
            ground = new Box(new Vector3(0, -24.5f, 0), 600f, 50f, 600f);

            Space.Add(ground);
            
            Game.Camera.Position = new Vector3(0, 5, 25);

        }

        /// <summary>
        /// Gets the time per update for physics simulation.
        /// </summary>
        public double PhysicsTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the game running the world.
        /// </summary>
        public Game1 Game
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the physics space used in the world.
        /// </summary>
        public Space Space
        {
            get;
            private set;
        }

        /// <summary>
        /// Updates the physics space and times the update.
        /// </summary>
        /// <param name="gameTime">Time since the last frame.</param>
        public virtual void Update(TimeTracker gameTime)
        {
            long start = Stopwatch.GetTimestamp();
            Space.Update();
            long end = Stopwatch.GetTimestamp();
            // Measures only the time spent inside Space.Update.
            accumulatedPhysicsTime += (end - start) / (double)Stopwatch.Frequency;
            accumulatedPhysicsFrames++;
            previousTimeMeasurement += gameTime.FractionOfSecond;
            // Every 0.3 s PhysicsTime becomes the mean update cost; subtracting rather than
            // resetting keeps the leftover time.
            if (previousTimeMeasurement > .3f)
            {
                previousTimeMeasurement -= .3f;
                PhysicsTime = accumulatedPhysicsTime / accumulatedPhysicsFrames;
                accumulatedPhysicsTime = 0;
                accumulatedPhysicsFrames = 0;
            }


        }

        public virtual void DrawUI()
        {
            
        }

        /// <summary>
        /// Cleans up the world.
        /// </summary>
        public virtual void CleanUp()
        {
            Space.Dispose();
        }
        public Entity Ground
        {
            get { return ground; }
        }
        
    }
}
