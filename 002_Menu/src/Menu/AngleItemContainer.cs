/*
 * Menu containers that edit a joint controller's goal vector. AngleItemContainer starts with one
 * "Add New" button, and the AngleItemType decides whether its action appends an
 * AngleAdjustmentTool in controller form or in timer form. Each tool shows a trigger selector
 * first: a button choice or a time slider. X, Y and Z sliders follow it. Moving an axis slider
 * writes that component straight into the controller's GoalRev and mirrors it into the tool. The
 * selector's value is kept separately for GetControlItem.
 */
using System;
using System.Collections.Generic;
using Menu.Tools;
using Microsoft.Xna.Framework;

namespace Menu
{
    public enum AngleItemType { CONTROLLER, TIMER };
    public class AngleItemContainer : SelItemContainer
    {
         Controllers.BaseJointController m_jointController;
        public AngleItemContainer(Controllers.BaseJointController c, AngleItemType t):base(){
            m_jointController = c;
            // A type other than the two named ones adds no button, which leaves the container
            // empty.
            if (t == AngleItemType.CONTROLLER)
                AddItem(new ButtonItem("Add New", new ButtonItem.ButtonAction(AddNewControllerItem)));
            else if (t == AngleItemType.TIMER)
                AddItem(new ButtonItem("Add New", new ButtonItem.ButtonAction(AddNewTimerItem)));
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            base.HandleInput(gameTime);
        }
        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            base.Draw(gameTime, pos);
        }


        public void AddNewControllerItem()
        {
            // Every tool shares the same joint controller, so a new tool starts from whatever goal
            // earlier tools left behind.
            AddItem(new AngleAdjustmentTool(true, m_jointController));
        }
        public void AddNewTimerItem()
        {
            AddItem(new AngleAdjustmentTool(false, m_jointController));
        }

    }
    public class AngleAdjustmentTool : SelItemContainer
    {
        Vector3 m_vGoal;
        int m_iSeparateNum;
        Controllers.BaseJointController m_jointControl;
        bool m_bIsController;
        public AngleAdjustmentTool(bool isController, Controllers.BaseJointController c) : base() {
            m_bIsController = isController;
            m_jointControl = c;
            // Snapshot of the goal at creation, used as the starting values of the axis sliders
            // below.
            m_vGoal = c.GoalRev;

            if (isController)
            {
                List<String> temp = new List<string>();
                temp.Add("A");
                temp.Add("B");
                temp.Add("X");
                temp.Add("Y");
                AddItem(new MultiSelection(temp, new MultiSelection.ChangeAction(ChangeButton)));
                // Stays 0 until the selector reports a choice through ChangeButton.
                m_iSeparateNum = 0;
            }
            else {
                // As with the axis sliders below, the last argument is the starting value, so
                // m_iSeparateNum is given the same 400.
                AddItem(new SliderItem("time", new SliderItem.ChangeAction(ChangeTime), 100f, 30000f, 300f, 400f));
                m_iSeparateNum = 400;
            }

            AddItem(new SliderItem("X", new SliderItem.ChangeAction(ChangeXAxis), -1.5f, 1.5f, 1f, m_vGoal.X));
            AddItem(new SliderItem("Y", new SliderItem.ChangeAction(ChangeYAxis), -1.5f, 1.5f, 1f, m_vGoal.Y));
            AddItem(new SliderItem("Z", new SliderItem.ChangeAction(ChangeZAxis), -1.5f, 1.5f, 1f, m_vGoal.Z));
            
        }


        public void ChangeButton(int i) {
            m_iSeparateNum = i;
        }
        public void ChangeTime(float f) {
            // The cast truncates toward zero, so 450.7 becomes 450.
            m_iSeparateNum = (int)f;
        }
        public void ChangeXAxis(float f) {
            // The other two components come from the controller's current goal rather than
            // m_vGoal, so changes made to GoalRev elsewhere are kept.
            m_jointControl.GoalRev = new Vector3(f, m_jointControl.GoalRev.Y, m_jointControl.GoalRev.Z);
            m_vGoal = m_jointControl.GoalRev;
        }
        public void ChangeYAxis(float f) {
            m_jointControl.GoalRev = new Vector3(m_jointControl.GoalRev.X, f, m_jointControl.GoalRev.Z);
            m_vGoal = m_jointControl.GoalRev;
        }
        public void ChangeZAxis(float f) {
            m_jointControl.GoalRev = new Vector3(m_jointControl.GoalRev.X, m_jointControl.GoalRev.Y, f);
            m_vGoal = m_jointControl.GoalRev;
        }
        public bool IsController{
            get{
                return m_bIsController;
            }
        }
        /// <summary>
        /// Returns the selector value in controller mode and the slider time in timer mode;
        /// IsController tells which one it is.
        /// </summary>
        public int GetControlItem(){
            return m_iSeparateNum;
            }
        public Vector3 GetGoal() {
            return m_vGoal;
        }
    }
}
