/*
 * Lets a player pick a colour with three red, green and blue sliders and a surface from a four by
 * four grid of squares, exposed as Material and Surface. HandleInput moves one selection through a
 * single list made of the slider rows followed by the grid rows. It passes input to the slider
 * under the selection, and on Activate in the grid it records the chosen cell. Each slider
 * callback rewrites one channel of the active colour swatch. Draw renders the sliders, selector,
 * swatch, chosen-cell marker and grid, and B sets IsDone so the owner can close the editor.
 */
using Renderer;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Menu.Tools;

namespace Menu
{
    public class MaterialEditor
    {
        public bool IsDone { get; set; }

        /// <summary>
        /// Outer index is the grid column and inner index the row, matching the x offset i * 80 and
        /// y offset j * 80 set in the constructor.
        /// </summary>
        private List<List<Renderer.SpriteInstance>> m_selectionTypes;
        private List<SliderItem> m_sliders;
        /// <summary>
        /// m_iXSel is the grid column; m_iYSel counts the slider rows first and then the grid rows,
        /// from 0 to m_sliders.Count + 3.
        /// </summary>
        private int m_iXSel;
        private int m_iYSel;
        private Renderer.SpriteInstance m_selector;
        private Renderer.SpriteInstance m_selectedMaterial;
        private Renderer.SpriteInstance m_activeColor;
        public Color Material { get { return m_activeColor.Color; } }
        /// <summary>
        /// Surface index is the column plus four times the grid row, set in HandleInput; it starts
        /// at 1.
        /// </summary>
        private int m_iSelectedIcon;
        public int Surface { get { return m_iSelectedIcon; } }
        public MaterialEditor()
        {
            m_iXSel = 0;
            m_iYSel = 0;
            m_selector = Renderer.TextureContainer.GetSprite("images/whitesquare",new Vector2(), 20001f);
            m_activeColor=Renderer.TextureContainer.GetSprite("images/whitesquare", new Vector2(0,-200), 20000f);
            m_activeColor.SurfaceScale = new Vector2(100, 100);
            m_selectedMaterial = Renderer.TextureContainer.GetSprite("images/whitesquare", new Vector2(), 16000f);
            m_selectedMaterial.SurfaceScale = new Vector2(100, 100);
            m_selector.SurfaceScale = new Vector2(30);
            m_selectedMaterial.FlatColor = true;
            m_selector.FlatColor = true;
           m_activeColor.FlatColor = true;

            m_sliders = new List<SliderItem>();
            // Each slider hands its new value to the matching Change method, which replaces one
            // channel of the swatch colour.
            m_sliders.Add(new SliderItem("Red", ChangeRed, 0, 255, 50, 255));
            m_sliders.Add(new SliderItem("Green", ChangeGreen, 0, 255, 50, 255));
            m_sliders.Add(new SliderItem("Blue", ChangeBlue, 0, 255, 50, 255));

            m_selectionTypes = new List<List<Renderer.SpriteInstance>>();
            // Cells are 60 wide on an 80 step, so with topLeft at -100 the cells sit at -100, -20,
            // 60 and 140 on each axis.
            Vector2 topLeft = new Vector2(-100,-100);
            for (int i = 0; i < 4; i++)
            {
                m_selectionTypes.Add(new List<Renderer.SpriteInstance>());
                for (int j = 0; j < 4; j++)
                {
                    m_selectionTypes[i].Add(Renderer.TextureContainer.GetSprite("images/whitesquare", new Vector2(), 20000f));
                    m_selectionTypes[i][j].SurfaceScale = new Vector2(60, 60);

                    m_selectionTypes[i][j].Position = topLeft + new Vector2(i * 80, j * 80);
                }
            
            }
            m_iSelectedIcon = 1;
        }

        public void ChangeRed(float newVal)
        {
            // The byte cast drops the fraction, so 127.9 gives 127; the other two channels are
            // kept from the current colour.
            m_activeColor.Color = new Color((byte)newVal, m_activeColor.Color.G, m_activeColor.Color.B);
        }
        public void ChangeGreen(float newVal)
        {
            m_activeColor.Color = new Color(m_activeColor.Color.R, (byte)newVal, m_activeColor.Color.B);
        }
        public void ChangeBlue(float newVal)
        {
            m_activeColor.Color = new Color(m_activeColor.Color.R, m_activeColor.Color.G, (byte)newVal);
        }

        public void Draw(TimeTracker gameTime)
        {
            for (int i = 0; i < m_sliders.Count; i++)
            {
                // Slider rows sit 40 apart from (-200, -200), the same spots the selector is moved
                // to in HandleInput.
                m_sliders[i].Draw(gameTime,new Vector2(-200, -200 + 40*i));
            }

            m_selector.Draw(gameTime);
            m_activeColor.Draw(gameTime);
            m_selectedMaterial.Draw(gameTime);
            for (int i = 0; i < m_selectionTypes.Count; i++)
            {
                for (int  j = 0; j < m_selectionTypes[i].Count; j++)
                {
                    m_selectionTypes[i][j].Draw(gameTime);
                }
            }
        }
        public void Update(TimeTracker gameTime)
        {
        }
        /// <summary>
        /// Rows 0 to 2 are the sliders and rows 3 to 6 are the grid, so m_iYSel - m_sliders.Count
        /// picks the grid row; Activate moves the material marker and sets the surface only when a
        /// grid cell is selected.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex) && m_iYSel >= m_sliders.Count)
            {
                m_selectedMaterial.Position = m_selectionTypes[m_iXSel][m_iYSel - m_sliders.Count].Position;
                // With four columns, column 2 on grid row 1 (m_iYSel 4) gives surface 2 + 4 * 1 =
                // 6.
                m_iSelectedIcon = m_iXSel + m_selectionTypes.Count * (m_iYSel - m_sliders.Count);
            }
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                IsDone = true;
            }
            // The selector is placed from the selection as it stands before this call's moves, so
            // a move shows on the next call.
            if (m_iYSel < m_sliders.Count)
            {
                m_selector.Position = new Vector2(-200, -200 + m_iYSel * 40);
            }
            else
            {
                m_selector.Position = m_selectionTypes[m_iXSel][m_iYSel - m_sliders.Count].Position;
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_iYSel++;
                // Going down past the last grid row wraps to the first slider, and entering the
                // grid from the last slider starts at column 0.
                if(m_iYSel >= m_sliders.Count + m_selectionTypes[0].Count)
                {
                    m_iYSel = 0;
                    m_iXSel = 0;
                }
                if(m_iYSel == m_sliders.Count)
                {
                    m_iXSel = 0;
                }
            }
            if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iYSel--;
                if (m_iYSel < 0)
                {
                    // Going up from the first slider wraps to the last grid row at column 0.
                    m_iYSel = m_sliders.Count + m_selectionTypes[0].Count - 1;
                    m_iXSel = 0;
                }
            }
            if (m_iYSel >= m_sliders.Count)
            {
                
                // Left and right act only in the grid and wrap around its columns;
                // m_selectionTypes[0].Count is the row count, which equals the column count here.
                if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex))
                {
                    m_iXSel--;
                    if (m_iXSel < 0)
                    {
                        m_iXSel = m_selectionTypes[0].Count - 1;
                    }
                }
                if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex))
                {
                    m_iXSel++;
                    if (m_iXSel >= m_selectionTypes[0].Count)
                    {
                        m_iXSel = 0;
                    }
                }
                
            }
            if (m_iYSel < m_sliders.Count)
            {
                // On a slider row the input goes to that slider, whose callback then changes the
                // swatch colour.
                m_sliders[m_iYSel].HandleInput(gameTime);
            }
        }
    }

    
}
