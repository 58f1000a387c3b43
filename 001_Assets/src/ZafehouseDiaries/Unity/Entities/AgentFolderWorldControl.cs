/*
 * Places the two agent folders, Orders and Missions, in the world according to the active game
 * state, and tracks which one sits on top. Each instance registers itself in a static dictionary
 * keyed by folder type when it starts, and captures a shared depth from its start position. Game
 * state activation and reactivation map the state to one of three positions. SetFolderPosition
 * moves the transform, raises OnFolderPositionChanged and then adjusts the title, overlay and
 * visibility for each type. SetAsActiveFolder pushes every other registered folder to the inactive
 * depth, lifts this one to the active depth and re-parents its contents.
 */
using System;
using Assets.Scripts.WorldData.Agents;
using DG.Tweening;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    public class AgentFolderWorldControl : WorldControl<AgentFolderGameEntity>
    {
        /// <summary>
        /// Also serves as the key of allFolders, so the static lookups below find a folder by its
        /// type.
        /// </summary>
        public enum FolderTypes
        {
            Orders,
            Missions
        }
        
        public enum FolderPositions
        {
            Undefined,
            TownMap,
            LocationMap,
            Relationship
        }
        
        [Serializable]
        public class FolderEvent : UnityEvent<FolderTypes, FolderPositions> {}
        /// <summary>
        /// These are static events shared by both folders; listeners receive the type of the folder
        /// that raised the event and that folder's position.
        /// </summary>
        public static FolderEvent         OnFolderPositionChanged = new FolderEvent();
        public static FolderEvent         OnActiveFolderChanged   = new FolderEvent();
        
        /// <summary>
        /// Capacity 2 matches the two folder types; entries are added in OnWorldControlStart, so a
        /// lookup fails until that folder has started.
        /// </summary>
        private static EnumDictionary<FolderTypes, AgentFolderWorldControl> allFolders = new EnumDictionary<FolderTypes, AgentFolderWorldControl>(2);
        
        [SerializeField]
        private TextMeshProUGUI  folderTitleText;
        [SerializeField]
        private FolderTypes      folderType;
        public FolderTypes       FolderType     { get { return folderType; }     }
        [SerializeField]
        private Renderer         folderRenderer;
        [SerializeField]
        private GameObject       folderBlackOverlay;
        [SerializeField]
        private Transform        folderObjects;
        [SerializeField]
        private Transform        folderObjectParentTransform;
        /// <summary>
        /// Defaults to Undefined, the enum's zero value. SetFolderPosition returns early when the
        /// target equals this value, so an inspector value that already equals the first requested
        /// position means that request moves nothing.
        /// </summary>
        public FolderPositions   folderPosition;
        public FolderPositions   FolderPosition { get { return folderPosition; } }
        public static AgentFolderWorldControl ActiveFolder { get; private set; }

        /// <summary>
        /// These are y values shared by both folders: the Orders start position gives the active
        /// depth and the Missions start position gives the inactive depth. Each stays 0 until its
        /// folder has started.
        /// </summary>
        private static float         activeFolderDepth;
        private static float         inactiveFolderDepth;

        /// <summary>
        /// These are assigned whole to localPosition, so their y overrides the active or inactive
        /// depth until SetAsActiveFolder runs again.
        /// </summary>
        [SerializeField]
        private Vector3              townMapPosition;
        [SerializeField]
        private Vector3              locationMapPosition;
        [SerializeField]
        private Vector3              relationshipPosition;
        
        /// <summary>
        /// Registers the folder and records the depth that its type stands for, then reacts to
        /// every later state change.
        /// </summary>
        protected override void OnWorldControlStart()
        {
            allFolders.Add(folderType, this);
            if (folderType == FolderTypes.Missions)
                inactiveFolderDepth = transform.localPosition.y;
            else if (folderType == FolderTypes.Orders)
                activeFolderDepth = transform.localPosition.y;

            GameStateManager.OnGameStateActivation     += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateReactivation   += GameStateManager_OnGameStateReactivation;
        }

        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            // States not listed here leave the folder where it is.
            if (gameState is MapWorldGameState || gameState is DiaryWorldGameState || gameState is WorldGameState)
                SetFolderPosition(FolderPositions.TownMap);
            else if (gameState is LocationMapWorldGameState || gameState is OrderDetailWorldGameState || gameState is DefensePlanWorldGameState)
                SetFolderPosition(FolderPositions.LocationMap);
            else if (gameState is DossierWorldGameState)
                SetFolderPosition(FolderPositions.Relationship);
        }
        
        /// <summary>
        /// Reactivation uses the same mapping, so returning to a state re-applies its folder
        /// position.
        /// </summary>
        private void GameStateManager_OnGameStateReactivation(GameState gameState)
        {
            GameStateManager_OnGameStateActivation(gameState);
        }

        public void SetFolderPosition(FolderPositions position)
        {
            if (position == FolderPositions.Undefined)
                throw new InvalidOperationException("Folder position cannot be set to Undefined.");
            
            // An unchanged position raises no event and skips the title, overlay and visibility
            // handling below.
            if (folderPosition == position)
                return;
            
            GameObjects.Deactivate(gameObject);
            switch (position)
            {
                case FolderPositions.TownMap:
                    transform.localPosition = townMapPosition;
                    break;
                case FolderPositions.LocationMap:
                    transform.localPosition = locationMapPosition;
                    break;
                case FolderPositions.Relationship:
                    transform.localPosition = relationshipPosition;
                    break;
            }
            GameObjects.Activate(gameObject);
            
            folderPosition = position;
            // The event fires before the type-specific handling, so listeners see the new position
            // while the Missions folder's visibility and the active folder are still the old ones.
            OnFolderPositionChanged.Invoke(folderType, folderPosition);

            // The Orders entry of allFolders is this instance here. In the relationship view it is
            // retitled, the overlay is shown and its own renderer is hidden. Any other position
            // reverses all three.
            if (folderType == FolderTypes.Orders)
            {
                if (folderPosition == FolderPositions.Relationship)
                {
                    folderTitleText.text = "Relationships";
                    GameObjects.Activate(folderBlackOverlay);
                    allFolders[FolderTypes.Orders].folderRenderer.enabled = false;
                }
                else
                {
                    folderTitleText.text = "Survivors";
                    GameObjects.Deactivate(folderBlackOverlay);
                    allFolders[FolderTypes.Orders].folderRenderer.enabled = true;
                }
            }

            // Away from the location map, Orders becomes the active folder and Missions is hidden.
            // On the location map, Missions is shown only when its entity reports a mission at the
            // selected location.
            if (folderType == FolderTypes.Missions)
            {
                if (folderPosition != FolderPositions.LocationMap)
                {
                    allFolders[FolderTypes.Orders].SetAsActiveFolder();
                    GameObjects.Deactivate(gameObject);
                }
                else if (Entity.IsMissionAtSelectedLocation)
                {
                    GameObjects.Activate(gameObject);
                }
                else
                    GameObjects.Deactivate(gameObject);
            }
        }
        
        public override void OnUserInterfaceObjectUpdate()
        {
            ProcessKeyboardInputs();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Uses a pooled list with capacity 8 that is returned when the using block ends. Each
            // child component's UnRegister call is deferred to the next update frame rather than
            // run during enable.
            using (var meshList = PooledList<AmplifyMotionObjectBase>.GetFreeCollection(8))
            {
                GetComponentsInChildren<AmplifyMotionObjectBase>(meshList);
                foreach (var component in meshList)
                {
                    Events.ScheduleActionForNextUpdateFrame(() => component.UnRegister());
                }
            }
        }
        
        /// <summary>
        /// Static form of the Space-key path, with the same transition and state checks. It only
        /// moves the Orders folder into Relationship and never back, and it does nothing while the
        /// text input tooltip is visible.
        /// </summary>
        public static void TrySetRelationshipFolderPosition()
        {
            if (TransitionManager.AreTransitionsRunning)
                return;
            
            AgentFolderWorldControl folder;
            if (!allFolders.TryGetValue(FolderTypes.Orders, out folder))
                return;
            
            if (folder.folderType != FolderTypes.Orders)
                return;
            
            if (!GameStateManager.IsGameStateActive<LocationMapWorldGameState, MapWorldGameState>())
                return;
            
            if (!TextInputTooltip.Instance.IsVisible && folder.folderPosition != FolderPositions.Relationship)
            {
                folder.SetFolderPosition(FolderPositions.Relationship);
            }
        }

        /// <summary>
        /// Only the Orders folder reacts, and only with no transition running, a map state active,
        /// no delayed key override and no tutorial message showing.
        /// </summary>
        private void ProcessKeyboardInputs()
        {
            if (TransitionManager.AreTransitionsRunning)
                return;
            
            if (folderType != FolderTypes.Orders)
                return;
            
            if (!GameStateManager.IsGameStateActive<LocationMapWorldGameState, MapWorldGameState>())
                return;
            
            if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
                return;
            
            if (TutorialDirector.IsTutorialMessageVisible)
                return;
            
            if (!TextInputTooltip.Instance.IsVisible && Input.GetKeyDown(KeyCode.Space))
            {
                // Space toggles the view. For example, from LocationMap it goes to Relationship;
                // pressed again, it returns to LocationMap if the location map state is active,
                // otherwise to TownMap if the map state is active.
                if (folderPosition != FolderPositions.Relationship)
                {
                    SetFolderPosition(FolderPositions.Relationship);
                }
                else if (GameStateManager.IsGameStateActive<LocationMapWorldGameState>())
                {
                    SetFolderPosition(FolderPositions.LocationMap);
                }
                else if (GameStateManager.IsGameStateActive<MapWorldGameState>())
                {
                    SetFolderPosition(FolderPositions.TownMap);
                }
            }
        }

        public void OnFolderTabClicked(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Only left clicks switch the active folder.
            if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                return;
            
            SetAsActiveFolder();
        }

        public void SetAsActiveFolder()
        {
            if (ActiveFolder == this)
                return;
            
            // Every other registered folder drops to the inactive depth first, so only this one
            // ends up at the active depth.
            foreach (var folderControl in allFolders.Values)
            {
                if (folderControl == this)
                    continue;
                
                folderControl.SetAsInactiveFolder();
            }

            // Only y changes; the x and z of the current position are kept.
            var destinationPosition = transform.localPosition;
            destinationPosition.y = activeFolderDepth;
            
            GameObjects.Deactivate(gameObject);
            transform.localPosition = destinationPosition;
            GameObjects.Activate(gameObject);
            
            GameObjects.Deactivate(folderObjects.gameObject);
            // With worldPositionStays false, the local values are kept through the re-parent, and
            // then the local position is zeroed so the contents sit at the new parent's origin.
            folderObjects.transform.SetParent(folderObjectParentTransform, false);
            folderObjects.transform.localPosition = Vector3.zero;
            GameObjects.Activate(folderObjects.gameObject);
            
            // Set after all moves, so OnActiveFolderChanged listeners see the finished layout.
            ActiveFolder = this;
            OnActiveFolderChanged.Invoke(ActiveFolder.FolderType, ActiveFolder.FolderPosition);
        }
        
        private void SetAsInactiveFolder()
        {
            // Keeps x and z and changes only the depth.
            var destinationPosition = transform.localPosition;
            destinationPosition.y = inactiveFolderDepth;
            
            GameObjects.Deactivate(gameObject);
            transform.localPosition = destinationPosition;
            GameObjects.Activate(gameObject);
        }
    }
}
