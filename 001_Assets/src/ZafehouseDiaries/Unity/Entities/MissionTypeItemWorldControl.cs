using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// One selectable button per mission type; the selected state swaps this object for its
    /// separate selected object.
    /// </summary>
    public class MissionTypeItemWorldControl : WorldControl, IChildWorldControlParent
    {
        public enum MissionTypes
        {
            Breach = 0,
            Investigate,
        }

        /// <summary>
        /// Static registry keyed by type; each type may be registered only once.
        /// </summary>
        private static EnumDictionary<MissionTypes, MissionTypeItemWorldControl> allMissionItems = new EnumDictionary<MissionTypes, MissionTypeItemWorldControl>();

        [SerializeField]
        MissionTypes missionItemType;

        [SerializeField]
        MissionPlanningWorldControl missionPlanning;

        [SerializeField]
        GameObject selectedObject;


        #region Static Methods

        /// <summary>
        /// Exactly one item ends up selected; all the others revert to their unselected object.
        /// </summary>
        public static void SetSelectedItem(MissionTypes selectedType)
        {
            foreach (var item in allMissionItems.Values)
            {
                if (item.missionItemType == selectedType)
                {
                    item.MarkAsSelected();
                }
                else
                {
                    item.MarkAsUnselected();
                }
            }
        }

        /// <summary>
        /// Clears the registry first so that calling this again does not try to add duplicate keys.
        /// </summary>
        public static void Initialise()
        {
            allMissionItems.Clear();

            using (var missionTypeItemElements = PooledList<MissionTypeItemWorldControl>.GetFreeCollection())
            {
                FindComponentsInRootOfType(missionTypeItemElements);
                foreach (var missionTypeItemElement in missionTypeItemElements)
                {
                    allMissionItems.Add(missionTypeItemElement.missionItemType, missionTypeItemElement);

                    // The selected object gets a child control that forwards input to this item,
                    // so the tutorial can target it as well as the normal button.
                    var childControl = missionTypeItemElement.selectedObject.AddComponent<ChildWorldControl>();
                    childControl.SetParentWorldControl(missionTypeItemElement, true);
                    if (missionTypeItemElement.missionItemType == MissionTypes.Breach)
                    {
                        TutorialDirector.RegisterCrowbarControl(missionTypeItemElement);
                        TutorialDirector.RegisterCrowbarControl(childControl);
                    }
                    else if (missionTypeItemElement.missionItemType == MissionTypes.Investigate)
                    {
                        TutorialDirector.RegisterBioControl(missionTypeItemElement);
                        TutorialDirector.RegisterBioControl(childControl);
                    }
                }
            }
        }

        #endregion // Static Methods

        #region IUserInterfaceObject Implementation

        protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            if (inputState.LeftMouseButton == false)
            {
                return;
            }

            if (missionItemType == MissionTypes.Breach)
            {
                // A refused change to a breach mission leaves the selection and sound unchanged.
                if (!missionPlanning.ChangeToBreachMission())
                {
                    return;
                }

                //Play missoin crowbar sound
                WorldCamera.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("MissionCrowbar", 0, 0.33f, WorldCamera.Instance.transform, false, 0f, 0f);
            }
            else if (missionItemType == MissionTypes.Investigate)
            {
                missionPlanning.ChangeToInvestigateMission();

                //Play missoin binoculars sound
                WorldCamera.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("MissionBinos", 0, 0.33f, WorldCamera.Instance.transform, false, 0f, 0f);
            }

            SetSelectedItem(missionItemType);
        }
        #endregion

        public void MarkAsSelected()
        {
            selectedObject.Activate();
            // The unselected button hides itself, so clicks reach it only while it is unselected.
            gameObject.Deactivate();
        }
        public void MarkAsUnselected()
        {
            selectedObject.Deactivate();
            gameObject.Activate();
        }


        #region IChildWorldControlParent Implementation

        void IChildWorldControlParent.OnChildWorldControlMouseDown(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child)
        {
            // Child world controls use this class as their parents, so we need to stub the events so we don't see errors in the
            // Unity Logo when we click on them.
        }

        void IChildWorldControlParent.OnChildWorldControlMouseUp(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child)
        {
            // Child world controls use this class as their parents, so we need to stub the events so we don't see errors in the
            // Unity Logo when we click on them.            
        }

        void IChildWorldControlParent.OnChildWorldControlMouseOver(UnityEngine.Vector3 mousePosition, UnityEngine.Vector3 localPosition, ChildWorldControl child)
        {
            // Child world controls use this class as their parents, so we need to stub the events so we don't see errors in the
            // Unity Logo when we click on them.
        }

        void IChildWorldControlParent.OnChildWorldControlMouseEnter(ChildWorldControl child)
        {
            // Child world controls use this class as their parents, so we need to stub the events so we don't see errors in the
            // Unity Logo when we click on them.
        }

        void IChildWorldControlParent.OnChildWorldControlMouseExit(ChildWorldControl child)
        {
            // Child world controls use this class as their parents, so we need to stub the events so we don't see errors in the
            // Unity Logo when we click on them.
        }

        #endregion // IChildWorldControlParent Implementation
    }
}
