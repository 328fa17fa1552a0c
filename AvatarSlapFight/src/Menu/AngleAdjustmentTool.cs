/*
 * Menu entry that edits a joint controller's GoalRev with three sliders and also records one extra
 * setting. When built for a controller, that setting is a chosen button from A, B, X or Y; when
 * built for a timer, it is a time value. Slider callbacks assign each new axis straight to the
 * controller and mirror the result in m_vGoal, which GetGoal returns. The button choice or time is
 * kept in m_iSeparateNum and read through GetControlItem, while IsController tells callers which
 * of the two meanings that number has.
 */
using System.Collections.Generic;
using Menu.Tools;
using Microsoft.Xna.Framework;
using Controllers;
using Renderer;

namespace Menu
{
    public class AngleAdjustmentTool : SelItemContainer
    {
        private Vector3 m_vGoal;
        private int m_iSeparateNum;        
        private BaseJointController m_jointControl;
        private bool m_bIsController;
        public AngleAdjustmentTool(bool isController, BaseJointController c)
        {
            m_bIsController = isController;
            m_jointControl = c;
            m_vGoal = c.GoalRev;

            if (isController)
            {
                List<string> temp = new List<string>();
                temp.Add("A");
                temp.Add("B");
                temp.Add("X");
                temp.Add("Y");
                AddItem(new MultiSelection(temp, new MultiSelection.ChangeAction(ChangeButton)));
                m_iSeparateNum = 0;
            }
            else
            {
                // The time slider spans 100 to 30000 and starts at 400, which is also the stored
                // value until the slider is moved.
                AddItem(new SliderItem("time", new SliderItem.ChangeAction(ChangeTime), 100.0f, 30000.0f, 300, 400.0f));
                m_iSeparateNum = 400;
            }
            AddItem(new SliderItem("X", new SliderItem.ChangeAction(ChangeXAxis), -1.5f, 1.5f, 1.0f, m_vGoal.X));
            AddItem(new SliderItem("Y", new SliderItem.ChangeAction(ChangeYAxis), -1.5f, 1.5f, 1.0f, m_vGoal.Y));
            AddItem(new SliderItem("Z", new SliderItem.ChangeAction(ChangeZAxis), -1.5f, 1.5f, 1.0f, m_vGoal.Z));
        }

        public void ChangeButton(int i)
        {
            m_iSeparateNum = i;
        }
        public void ChangeTime(float f)
        {
            // The slider value is truncated, so 412.7 is stored as 412.
            m_iSeparateNum = (int)f;
        }
        public void ChangeXAxis(float f)
        {
            // The other two components are read back from the controller rather than from m_vGoal,
            // so changes made to GoalRev elsewhere are kept.
            m_jointControl.GoalRev = new Vector3(f, m_jointControl.GoalRev.Y, m_jointControl.GoalRev.Z);
            m_vGoal = m_jointControl.GoalRev;
        }
        public void ChangeYAxis(float f)
        {
            m_jointControl.GoalRev = new Vector3(m_jointControl.GoalRev.X, f, m_jointControl.GoalRev.Z);
            m_vGoal = m_jointControl.GoalRev;
        }
        public void ChangeZAxis(float f)
        {
            m_jointControl.GoalRev = new Vector3(m_jointControl.GoalRev.X, m_jointControl.GoalRev.Y, f);
            m_vGoal = m_jointControl.GoalRev;
        }
        public bool IsController
        {
            get { return m_bIsController; }
        }
        public int GetControlItem()
        {
            return m_iSeparateNum;
        }
        public Vector3 GetGoal()
        {
            return m_vGoal;
        }
    }
}
