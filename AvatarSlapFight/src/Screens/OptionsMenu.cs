/*
 * An options page that edits view settings on the GameScreen it was given. Items toggle
 * InvertAxis, DrawSelf, DrawOthers and DrawControls on that screen and relabel themselves. The
 * first item, Sensitivity, is changed by holding left or right and shown as a marker on a bar.
 * Network sessions add Kick Player and Hide Other Players items and enlarge the backdrop. While a
 * KickSelector is open, Draw, HandleInput and Update forward to it instead, and Return saves
 * settings and asks the screen's pause menu to leave this submenu.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Renderer;

#endregion

namespace Screens
{
    /// <summary>
    /// This menu will hold options to change game settings
    /// </summary>
    public class OptionsMenu
    {
        private List<BasicTextMenuItem> m_menuItems;
        private int m_iSelected;
        private GameScreen m_screen;
        /// <summary>
        /// Null while no kick selector is open; while set, it takes over drawing, input and
        /// updates.
        /// </summary>
        private KickSelector m_kickSel;

        private SpriteInstance m_bg;
        private SpriteInstance m_bar, m_barMarker;

        public OptionsMenu(GameScreen screen)
        {
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(600, 200);
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0, -130);

            m_bar = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 2000);
            m_bar.SurfaceScale = new Vector2(150, 10);
            m_bar.Origin = new Vector2(-75, 0);

            m_barMarker = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 2000);
            m_barMarker.SurfaceScale = new Vector2(10, 30);

            m_bar.FlatColor = true;
            m_barMarker.FlatColor = true;

            m_barMarker.Color = Color.Black;
            m_bar.Color = Color.Black;

            this.m_screen = screen;

            m_menuItems = new List<BasicTextMenuItem>();
            m_menuItems.Add(new BasicTextMenuItem("Sensitivity", UpSensitity));
            m_menuItems.Add(new BasicTextMenuItem("Invert Y Axis", InvertAxis));
            
                // Each network-only item adds 40 to the backdrop height and moves its center by
                // 20, so one edge of the box stays put.
                if (m_screen.CurNetworkSession != null)
                {
                    m_bg.SurfaceScale += new Vector2(0, 40);
                    m_bg.Position += new Vector2(0, 20);
                    m_menuItems.Add(new BasicTextMenuItem("Kick Player", OpenKickSelector));
                }
                // SetHideText replaces this label at once with "Hide My Avatar" or "Show My
                // Avatar".
                m_menuItems.Add(new BasicTextMenuItem("Hide Avatar", HideSelf));
                if (m_screen.CurNetworkSession != null)
                {
                    m_menuItems.Add(new BasicTextMenuItem("Hide Other Players", HideOthers));
                    m_bg.SurfaceScale += new Vector2(0, 40);
                    m_bg.Position += new Vector2(0, 20);
                }

                m_menuItems.Add(new BasicTextMenuItem("Hide Controls", SwitchDrawControls));
            

            m_menuItems.Add(new BasicTextMenuItem("Back", Return));
            // Labels are set from the screen's current flags so the menu opens showing the real
            // state.
            SetHideText();
            SetInvertText();

            m_iSelected = 0;
            // The selection starts on Sensitivity, the first item, which is the only item that
            // reacts to left and right.
            m_menuItems[0].IsActivated = true;
            m_kickSel = null;
        }

        public void SetInvertText()
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                // Items are found by delegate rather than by index, because each item's index
                // shifts when the network-only items are added.
                if (m_menuItems[i].ActivationAction == InvertAxis)
                {
                    if (m_screen.InvertAxis)
                    {
                        m_menuItems[i].Text = "Invert Y Axis   [X]";
                    }
                    else
                    {
                        m_menuItems[i].Text = "Invert Y Axis   [  ]";
                    }
                }
            }
        }

        public void SetHideText()
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (m_menuItems[i].ActivationAction == HideOthers)
                {
                    if (m_screen.DrawOthers)
                    {
                        m_menuItems[i].Text = "Hide Other Players";
                    }
                    else
                    {
                        m_menuItems[i].Text = "Show Other Players";
                    }
                }
                if (m_menuItems[i].ActivationAction == HideSelf)
                {
                    if (m_screen.DrawSelf)
                    {
                        m_menuItems[i].Text = "Hide My Avatar";
                    }
                    else
                    {
                        m_menuItems[i].Text = "Show My Avatar";
                    }
                }
                if (m_menuItems[i].ActivationAction == SwitchDrawControls)
                {
                    if (m_screen.DrawControls)
                    {
                        m_menuItems[i].Text = "Hide Controls";
                    }
                    else
                    {
                        m_menuItems[i].Text = "Show Controls";
                    }
                }
            }
        }


        public void UpSensitity()
        {
            
        }

        /// <summary>
        /// Invert the camera's Y axis
        /// </summary>
        public void InvertAxis()
        {
            m_screen.InvertAxis = !m_screen.InvertAxis;
            SetInvertText();
        }

        public void OpenKickSelector()
        {
            m_kickSel = new KickSelector(this, m_screen);
        }

        public void HideSelf()
        {
            m_screen.DrawSelf = !m_screen.DrawSelf;
            SetHideText();
        }

        public void HideOthers()
        {
            m_screen.DrawOthers = !m_screen.DrawOthers;
            SetHideText();
        }
        
        /// <summary>
        /// Save the settings and leave the menu
        /// </summary>
        public void Return()
        {
            // The invert flag and sensitivity are copied into SaveManager before saving, and then
            // the pause menu closes this submenu.
            AvatarSlapFight.SaveManager.InvertYAxis = m_screen.InvertAxis;
            AvatarSlapFight.SaveManager.CamSensitivity = m_screen.Sensitivity;
            AvatarSlapFight.SaveManager.SaveSettings();
            m_screen.ActivePauseMenu.ExitSubMenu();
        }

        public void SwitchDrawControls()
        {
            m_screen.DrawControls = !m_screen.DrawControls;
            SetHideText();
        }

        public void Draw(TimeTracker gameTime)
        {
            if (m_kickSel != null)
            {
                m_kickSel.Draw(gameTime);
                return;
            }

            m_bg.Draw(gameTime);
            Vector2 pos = SceneRenderer.GetCameraPosition()-new Vector2(0,200);
            // The bar sits 50 pixels plus half the Sensitivity item's width to the right of the
            // first row.
            m_bar.Position = pos + new Vector2(50 + m_menuItems[0].Size.X / 2, 0);
            m_bar.Draw(gameTime);
            // The marker moves along the 150 pixel bar in proportion to Sensitivity, so 0.4, for
            // example, puts it 60 pixels from the bar position.
            m_barMarker.Position = m_bar.Position + new Vector2(m_bar.SurfaceScale.X * m_screen.Sensitivity, 0);
            m_barMarker.Draw(gameTime);

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Draw(gameTime, pos);

                pos += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }


        /// <summary>
        /// Update the menu selection stuff
        /// </summary>
        /// <param name="gameTime"></param>
        public void HandleInput(TimeTracker gameTime)
        {
            if (m_kickSel != null)
            {
                m_kickSel.HandleInput(gameTime);
                return;
            }

            // Start, B and Back all save and close; because the checks are chained with else, a
            // close press in a frame skips activation and movement.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex)) //Start, B or Back button pressed, save and close the menu
            {
                Return();
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex)) //but item pressed, activate it
            {
                m_menuItems[m_iSelected].ActivationAction();
            }
            else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex)) //set selection to lower item
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                // The selection wraps at both ends, and the old item is cleared before the new one
                // is highlighted, so only one item stays active.
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex)) //set selection to upper item
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }

            // On the first item, holding left or right past 0.3 changes sensitivity by half the
            // frame fraction, clamped to 0..1. A fraction of 0.1, for example, changes it by 0.05,
            // and both directions can apply in the same frame.
            if (m_iSelected == 0 && ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex) > .3f)
            {
                m_screen.Sensitivity -= gameTime.FractionOfSecond / 2;
                if (m_screen.Sensitivity < 0)
                {
                    m_screen.Sensitivity = 0;
                }
            }
            if (m_iSelected == 0 && ControlManager.HoldingRight(ControlManager.ActiveMenuIndex) > .3f)
            {
                m_screen.Sensitivity += gameTime.FractionOfSecond / 2;
                if (m_screen.Sensitivity > 1)
                {
                    m_screen.Sensitivity = 1;
                }
            }
        }

        public void Update(TimeTracker gameTime)
        {
            if (m_kickSel != null)
            {
                m_kickSel.Update(gameTime);
                return;
            }

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Dropping the selector returns drawing, input and updates to this menu.
        /// </summary>
        public void ClearSubMenus()
        {
            m_kickSel = null;
        }
    }
}
