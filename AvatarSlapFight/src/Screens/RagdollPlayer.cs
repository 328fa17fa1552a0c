/*
 * Runs one ragdoll launch round. The doll is held by a kinematic part until the player stops a
 * power meter; it is then flung along the camera's forward direction. The round ends once the doll
 * has stayed nearly still for four seconds, and the score is saved for the level. HandleInput
 * steps through three stages: waiting, meter running, and launched. Update advances the meter, the
 * standstill timer and impact sounds, and Draw shows the arrows, the countdown and the final
 * score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer;
using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Avatar;

namespace Screens
{
    public class RagdollPlayer
    {
        Shapes.AvatarDoll m_obj;
        GameScreen m_screen;
        AvatarSlapFight.World m_sim;
        private bool m_bIsStarting, m_bSuperStart;

        private ConePrimitive m_cone;

        private SpriteInstance m_arrow0;
        private SpriteInstance m_arrow1;
        float m_fPower;
        float dir;
        bool m_bStartZero;

        int m_timeoutTime;
        string m_timeLeft;
        public string ScoreString;

        public RagdollPlayer(GameScreen screen, AvatarHandler playerAva, int level)
        {
            m_level = level;
            m_screen = screen;
            m_sim = screen.World;
            m_obj = new Shapes.AvatarDoll(m_sim, m_sim.Game.Camera.Position, m_sim.Game, playerAva, 1.0f, true);

            var ents = m_obj.GetEntities();
            for (int i = 0; i < ents.Count; i++)
            {
                ents[i].Material.KineticFriction = 0.3f;
                ents[i].Material.StaticFriction = 0.3f;
            }
            // Part 7 is made kinematic so gravity and contacts cannot move the doll before launch.
            // HandleInput turns it dynamic again and applies the launch impulse to it.
            m_obj.GetEntities()[7].BecomeKinematic();

            m_bIsStarting = true;
            m_bSuperStart = false;
            m_arrow0 = TextureContainer.GetSprite("images/arrow1", minLayer: 10);
            // Each arrow is shifted by half its height so one end sits at the origin. Draw keeps
            // that anchor when it resizes the second arrow.
            m_arrow0.Position += new Vector2(0, m_arrow0.SurfaceScale.Y / 2.0f);
            m_arrow0.FlatColor = true;
            m_arrow1 = TextureContainer.GetSprite("images/arrow2", minLayer: 100);
            m_arrow1.Position += new Vector2(0, m_arrow1.SurfaceScale.Y / 2.0f);
            m_arrow1.FlatColor = true;
            m_fPower = 0.0f;
            dir = 1.0f;

            // The standstill timer is 4000 ms, but the countdown is only drawn below 3000. The
            // first visible digit is therefore "3".
            m_timeoutTime = 4000;
            m_timeLeft = "3";

            m_hit = SoundManager.GetSoundEffect("sounds/hit");
            m_oof = new List<SoundEffect>();
            // The first loop loads oof1..oof7 into indices 0-6, since Count + 1 runs 1..7. The
            // second loop loads ooff1..ooff7 into indices 7-13, since Count - 6 runs 1..7. Update
            // picks from the second set by adding 7 when the avatar is not male.
            for (int i = 0; i < 7; i++)
                m_oof.Add(SoundManager.GetSoundEffect("sounds/oof" + (m_oof.Count + 1)));
            int firstMaleIndex = m_oof.Count - 1;
            for (int i = 0; i < 7; i++)
                m_oof.Add(SoundManager.GetSoundEffect("sounds/ooff" + (m_oof.Count - firstMaleIndex)));
        }

        public void Draw(TimeTracker gameTime, bool isPaused)
        {
            var cam = m_sim.Game.Camera;
            m_obj.Draw(gameTime, null);

            if (m_bIsStarting)
            {
                m_arrow0.Draw(gameTime);
                if (m_bStartZero)
                {
                    // The bar height scales with power as (power + 0.3) / 1.3 of the texture
                    // height. At power 0 it is about 23%, and at power 1 it is full height. Scale,
                    // position and texture coordinates are then recomputed from that height so the
                    // anchored end stays put.
                    m_arrow1.GetSpriteImage().Height = m_arrow1.GetSpriteImage().GetSpritePage().DiffuseTex.Height * ((m_fPower + .3f) / (1.3f));
                    m_arrow1.SurfaceScale = new Vector2(m_arrow1.SurfaceScale.X, m_arrow1.GetSpriteImage().Height);
                    m_arrow1.Position = new Vector2(0, m_arrow1.SurfaceScale.Y / 2.0f);
                    m_arrow1.RecalcTexCoordinates();

                    m_arrow1.Draw(gameTime);
                }
            }

            // The countdown is hidden while paused. Once the timer reaches zero, the score text is
            // drawn instead.
            if (m_timeoutTime < 3000 && m_timeoutTime > 0)
            {
                if (!isPaused)
                {
                    SceneRenderer.DrawStringCentered(fonts.Nevis72, m_timeLeft, new Vector2(10, 10), Color.Black, 900.0f);
                    SceneRenderer.DrawStringCentered(fonts.Nevis72, m_timeLeft, Vector2.Zero, Color.White, 1000.0f);
                }
            }
            else if (m_timeoutTime <= 0)
            {
                SceneRenderer.DrawStringCentered(fonts.Nevis36, ScoreString, new Vector2(0, -150), Color.Black, 1000.0f);
            }
        }

        int m_iSoundCountdown, m_iSoundWaitTime;
        float m_fSavedAvgVel;
        float m_fLastAverageVel;
        SoundEffect m_hit;
        List<SoundEffect> m_oof;
        public int m_level;
        public bool Done;
        public int Score;
        public void Update(TimeTracker gameTime, bool isPaused)
        {
            m_obj.Update(gameTime);

            if (m_bStartZero)
            {
                // The power moves 5 units per second and bounces between 0 and 1, so one sweep
                // across the meter takes 0.2 s.
                m_fPower += dir * gameTime.FractionOfSecond * 5;
                if (m_fPower > 1.0f)
                {
                    m_fPower = 1.0f;
                    dir = -1.0f;
                }
                else if (m_fPower < 0)
                {
                    m_fPower = 0.0f;
                    dir = 1.0f;
                }
            }

            //check for standstill
            Vector3 vel = m_obj.GetEntities()[7].LinearVelocity;
            // A part-7 speed below 0.15 counts as standing still. Any faster movement resets the
            // timer to 4000, so the round ends only after one unbroken still period. The timer
            // does not run before launch or while paused.
            if (vel.Length() < 0.15f)
            {
                if (!m_bIsStarting && !m_bSuperStart)
                {
                    var prev = m_timeoutTime;
                    if (m_timeoutTime > 0 && !isPaused)
                    {
                        m_timeoutTime -= gameTime.ElapsedMilli;
                        // The digit changes only when the timer crosses a whole-second boundary.
                        // For example, 2050 to 1990 gives 2 and 1 from integer division, so the
                        // text becomes "2".
                        if (m_timeoutTime / 1000 != prev / 1000)
                        {
                            m_timeLeft = (m_timeoutTime / 1000 + 1) + "";
                        }
                        if (m_timeoutTime <= 0)
                        {
                            ScoreString = "Bubbles Captured: " + Score;
                            // The previous best is shown only when it is positive and differs from
                            // this round's score. The lookup happens before UpdateScore stores the
                            // new score.
                            if (AvatarSlapFight.SaveManager.Scores[m_level] != Score && AvatarSlapFight.SaveManager.Scores[m_level] > 0)
                            {
                                ScoreString += "\nPrevious Max:" + AvatarSlapFight.SaveManager.Scores[m_level];
                            }
                            AvatarSlapFight.SaveManager.UpdateScore(m_level, Score);
                            Done = true;
                        }
                    }
                }
            }
            else
            {
                m_timeoutTime = 4000;
            }

            //Sound stuff
            if (!m_bIsStarting && !m_bSuperStart)
            {
                float vel0 = 1.0f;
                vel0 = m_obj.GetEntities()[9].LinearVelocity.Length();

                // A drop of more than 2 in part 9's speed since the last update counts as an
                // impact. The sound is delayed by 5 updates and the pre-impact speed is saved; new
                // impacts are ignored while the delay runs.
                if (vel0 + 2 < m_fLastAverageVel && m_iSoundCountdown == 0)
                {
                    m_iSoundCountdown = 5;
                    m_fSavedAvgVel = m_fLastAverageVel;
                }
                if (m_iSoundCountdown > 0)
                {
                    m_iSoundCountdown--;
                    if (m_iSoundCountdown == 0)
                    {
                        SoundManager.AddSoundToPlay(m_hit, 0.6f);
                        float volume = 0.1f;
                        int randomSound = RandomGen.GetRandInt(0, 7);
                        if (m_obj.GetHandler() != null)
                        {
                            m_obj.GetHandler().RandomizeExpression();
                            if (!m_obj.GetHandler().IsMale())
                                randomSound += 7;
                        }
                        // Voice clips have a 2000 ms cooldown, while the hit sound plays on every
                        // detected impact.
                        if (m_iSoundWaitTime <= 0)
                        {
                            m_iSoundWaitTime = 2000;
                            SoundManager.AddSoundToPlay(m_oof[randomSound], 2, volume);
                        }
                        // Vibration strength is the speed change divided by 25. A saved speed of
                        // 12 and a current speed of 2 give 0.4. The current speed is read five
                        // updates after the drop was detected.
                        ControlManager.SetVibration(ControlManager.ActiveMenuIndex, Math.Abs(m_fSavedAvgVel - vel0) / 50.0f * 2.0f);
                    }
                }
                m_iSoundWaitTime -= gameTime.ElapsedMilli;
                m_fLastAverageVel = vel0;
                vel0 = Math.Max(50, vel0);
            }
        }

        /// <summary>
        /// Poses this doll on another doll. Each part's offset from this doll's default part is
        /// rotated by the other doll's default-part orientation. Every part is then placed relative
        /// to that part's position and given the same orientation.
        /// </summary>
        public void StandInPosition(Shapes.AvatarDoll doll)
        {
            var ents = m_obj.GetEntities();

            List<Vector3> positionData = new List<Vector3>();
            for (int i = 0; i < ents.Count; i++)
            {
                positionData.Add(m_obj.GetEntities()[i].Position - m_obj.GetDefaultPart().Position);
                //rotate
                Matrix m = Matrix.CreateFromQuaternion(doll.GetDefaultPart().Orientation);
                positionData[positionData.Count - 1] = Vector3.Transform(positionData.Last(), m);
            }

            for (int i = 0; i < positionData.Count; i++)
            {
                m_obj.GetEntities()[i].Position = doll.GetDefaultPart().Position + positionData[i];
                m_obj.GetEntities()[i].Orientation = doll.GetDefaultPart().Orientation;
            }
        }

        public bool Running
        {
            get { return !m_bIsStarting; }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // The first activate press starts the meter from 0. The next press, in a later frame,
            // launches.
            if (!m_bStartZero)
            {
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    m_bStartZero = true;
                    m_fPower = 0;
                }
            }
            else
            {
                if (m_bIsStarting)
                {
                    if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                    {
                        var ents = m_obj.GetEntities();
                        // Part 7 becomes dynamic with mass 10, and the impulse below is applied in
                        // the same call. m_bSuperStart is then cleared, so the impulse is applied
                        // only once.
                        m_obj.GetEntities()[7].BecomeDynamic(10.0f);
                        m_bIsStarting = false;
                        m_bSuperStart = true;
                    }
                }
                if (m_bSuperStart)
                {
                    // The impulse is 4000 × (power + 0.1) / 1.1 along the camera's forward
                    // direction: about 364 at power 0 and 4000 at power 1.
                    m_obj.GetEntities()[7].ApplyImpulse(m_obj.GetEntities()[7].Position, m_sim.Game.Camera.Forward * 4000 * ((m_fPower + .1f) / (1.1f)));
                    m_bSuperStart = false;
                }
            }
        }

        /// <summary>
        /// Linear search that returns true if the collidable belongs to any part of this doll.
        /// </summary>
        public bool HasCollidable(BEPUphysics.Collidables.Collidable c)
        {
            var ents = m_obj.GetEntities();
            for (int i = 0; i < ents.Count; i++)
            {
                if (c == ents[i].CollisionInformation)
                    return true;
            }
            return false;
        }

        public Vector3 Position
        {
            get
            {
                return m_obj.GetDefaultPart().Position;
            }
            set
            {
                // All parts shift by the same offset, so the doll's pose is kept while its default
                // part moves to the given position.
                Vector3 offset = value - m_obj.GetDefaultPart().Position;
                var ents = m_obj.GetEntities();
                for (int i = 0; i < ents.Count; i++)
                {
                    ents[i].Position = ents[i].Position + offset;
                }
            }
        }
    }
}
