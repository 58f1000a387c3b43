/*
 * Makes an agent token in the world draggable onto holders that accept it. A press or a selection
 * starts a drag. Each UI update then moves the token along a plane under the cursor and tells
 * holders when it enters or leaves them. When the drag ends, the token is offered to the holders
 * under it in turn. If one accepts, the token moves from its old holder to the new one and settles
 * into place; otherwise it tweens back to where the drag began. While a drag runs, every token
 * collider is disabled and Escape or Tab cancels the drag, and the colliders come back when the
 * settling tween finishes. Static state shared by all tokens holds two pentagram slot tables, one
 * for the town map and one for mission planning, plus flags that fire the start and end events
 * once per frame however many tokens move together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.Events;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
   public class AgentTokenBase : WorldControl<AgentTokenGameEntity>
   {
      public enum TokenTypes
      {
         Die,
         Nut,
         Coin,
         Button,
         BottleCap
      }

      /// <summary>
      /// A fixed set of slots where each token holds at most one slot. Slots are handed out lowest
      /// free index first and go back into the pool on release.
      /// </summary>
      public class TokenPlacementData
      {
         /// <summary>
         /// Maps each token to the index of its slot, so its count is the number of used slots.
         /// </summary>
         private Dictionary<AgentTokenBase, int> activeTokens;
         private Vertex[] positions;
         /// <summary>
         /// Parallel to positions; true means that slot is free.
         /// </summary>
         private bool[] freePositions;

         public bool IsFull
         {
            get
            {
               return activeTokens.Count == positions.Length;
            }
         }

         public int UsedPositions
         {
            get
            {
               return activeTokens.Count;
            }
         }

         public int MaximumPositions
         {
            get
            {
               return positions.Length;
            }
         }

         public bool IsLocal { get; private set; }

         public bool IsAssigned(AgentTokenBase token)
         {
            return activeTokens.ContainsKey(token);
         }

         private TokenPlacementData()
         {
         }

         public TokenPlacementData(ICollection<Vertex> allPositions, bool isLocal = false)
         {
            activeTokens = new Dictionary<AgentTokenBase, int>(5);
            positions = allPositions.ToArray();
            freePositions = new bool[positions.Length];

            freePositions.Populate(true);
            IsLocal = isLocal;
         }

         /// <summary>
         /// Pairs positions with normals by index, so tokenNormals needs at least as many entries
         /// as tokenPositions.
         /// </summary>
         public TokenPlacementData(IList<Vector3> tokenPositions, IList<Vector3> tokenNormals, bool isLocal = false)
         {
            activeTokens = new Dictionary<AgentTokenBase, int>(5);
            positions = new Vertex[tokenPositions.Count];

            for (int a = 0; a < tokenPositions.Count; a++)
            {
               positions[a] = new Vertex(tokenPositions[a], tokenNormals[a]);
            }

            freePositions = new bool[positions.Length];
            freePositions.Populate(true);
            IsLocal = isLocal;
         }

         /// <summary>
         /// Returns the lowest free index, or -1 when none is free. With markAsUsed it also claims
         /// that slot.
         /// </summary>
         private int GetNextFreePositionIndex(bool markAsUsed)
         {
            for (int a = 0; a < freePositions.Length; a++)
            {
               if (freePositions[a])
               {
                  if (markAsUsed)
                  {
                     freePositions[a] = false;
                  }
                  return a;
               }
            }

            return -1;
         }

         /// <summary>
         /// Fails without changing any state when the token already has a slot or the table is
         /// full, and positionData is then left as Vertex.Empty. Otherwise the token is recorded
         /// against the lowest free slot.
         /// </summary>
         public bool AssignTokenToFreePosition(AgentTokenBase token, out Vertex positionData)
         {
            positionData = Vertex.Empty;

            if (IsAssigned(token))
            {
               Debugging.Log("[TOKEN] Token already assigned to this placement data.");
               return false;
            }

            if (IsFull)
            {
               Debugging.Log("[TOKEN] Token placement data is full (max tokens assigned).");
               return false;
            }

            int positionIndex = GetNextFreePositionIndex(true);
            activeTokens.Add(token, positionIndex);
            positionData = positions[positionIndex];
            return true;
         }

         /// <summary>
         /// Frees the slot, so the next assignment can reuse it if it is the lowest free index.
         /// </summary>
         public bool ReleaseFreePosition(AgentTokenBase token)
         {
            int freePositionIndex;

            if (!activeTokens.TryGetValue(token, out freePositionIndex))
            {
               Debugging.Log("[TOKEN] Could not remove token from placement data, isn't here.");
               return false;
            }

            activeTokens.Remove(token);
            freePositions[freePositionIndex] = true;
            return true;
         }
      }

      public enum DragStartPositions
      {
         Default,
         SnapToCursor,
         SnapToCursorWithPentagramOffset
      }

      [Dalrolin.Unity.MonoBehaviourBase.CacheComponent]
      private SoundEmitter sfxEmitter;

      /// <summary>
      /// Holders under the cursor this frame, rebuilt on every update.
      /// </summary>
      private List<IAcceptsAgentToken> overTokenHolders = new List<IAcceptsAgentToken>();
      /// <summary>
      /// Holders that have had OnTokenEnter and no matching OnTokenLeave yet.
      /// </summary>
      private HashSet<IAcceptsAgentToken> holdersOver = new HashSet<IAcceptsAgentToken>();
      /// <summary>
      /// Per-frame scratch set that ends up holding the entered holders the token is no longer
      /// over.
      /// </summary>
      private HashSet<IAcceptsAgentToken> holdersExited = new HashSet<IAcceptsAgentToken>();
      /// <summary>
      /// Built lazily and cleared on a resolution change, because the slot offsets are measured in
      /// screen pixels.
      /// </summary>
      private static TokenPlacementData townMapPlacementData;
      private static TokenPlacementData missionMapPlacementData;

      private static bool eventsInitialised;
      /// <summary>
      /// Unscaled time before which presses and selections do not start a drag.
      /// </summary>
      private static float suppressTime;

      [SerializeField]
      private TokenTypes tokenType;

      private Collider tokenCollider;

      [SerializeField]
      private Transform transparentTokenAnchor;

      [SerializeField]
      private float popDistance;

      [SerializeField]
      private List<Material> transparentMaterials;
      /// <summary>
      /// World position where the drag began; a failed drop tweens the token back here.
      /// </summary>
      private Vector3 dragStartPosition;
      /// <summary>
      /// Screen-space offset subtracted from the mouse position before casting the drag ray.
      /// </summary>
      private Vector3 startOffset;
      private bool mouseDown;
      private Tween tokenTween;

      public bool DisableInputs;

      /// <summary>
      /// Polled on each update while dragging; returning true ends the drag.
      /// </summary>
      private Func<bool> endTokenDrag;
      private Vector3 lastPosition;

      [SerializeField]
      public UnityEvent OnTokenStartDragOperation = new UnityEvent();

      [SerializeField]
      public UnityEvent OnTokenEndDragOperation = new UnityEvent();

      /// <summary>
      /// Static, so when several tokens start or end together only the first fires the event, and
      /// the flag resets on the next frame.
      /// </summary>
      private static bool dragStartEventFired;
      private static bool dragEndEventFired;
      private bool placementCancelled;
      /// <summary>
      /// Shared count of drop sounds still allowed. A single drag sets it to 1 and a group drag to
      /// 2, and each dropping token uses one, so a group drop plays at most two sounds.
      /// </summary>
      private static int soundsToPlay;

      public IAcceptsAgentToken CurrentTokenHolder { get; private set; }

      private SoundEmitter SFXEmitter
      {
         get
         {
            if (sfxEmitter == null)
            {
               sfxEmitter = GetComponent<SoundEmitter>();
            }

            return sfxEmitter;
         }
      }

      /// <summary>
      /// Subscribes once to resolution changes, then builds any missing table. A pentagram's radius
      /// is the screen distance between a point one unit in front of the camera and the same point
      /// raised along camera up by 0.047 (town) or 0.0315 (mission), so slot offsets are in pixels
      /// and scale with the screen. All normals are zero vectors.
      /// </summary>
      private static void InitialiseGlobalPlacementData()
      {
         if (!eventsInitialised)
         {
            Events.OnResolutionChangedEvent += Events_OnResolutionChangedEvent;
            eventsInitialised = true;
         }

         if (townMapPlacementData == null)
         {
            Camera gameCamera = WorldCamera.Instance.GetComponent<Camera>();
            Vector3 outerPosition = gameCamera.WorldToScreenPoint(gameCamera.transform.position + gameCamera.transform.forward);
            Vector3 innerPosition = gameCamera.WorldToScreenPoint(gameCamera.transform.position + gameCamera.transform.forward + (gameCamera.transform.up * 0.047f));
            float screenspaceOffset = Vector2.Distance(outerPosition, innerPosition);
            List<Vector3> tokenPositions = SurvivorManagerUserInterfaceObject.GeneratePentagramPoints(Vector3.zero, screenspaceOffset, 180f, false);
            FixPentagramPoints(tokenPositions);
            townMapPlacementData = new TokenPlacementData(tokenPositions, new Vector3[tokenPositions.Count]);
         }

         if (missionMapPlacementData == null)
         {
            Camera gameCamera = WorldCamera.Instance.GetComponent<Camera>();
            Vector3 outerPosition = gameCamera.WorldToScreenPoint(gameCamera.transform.position + gameCamera.transform.forward);
            Vector3 innerPosition = gameCamera.WorldToScreenPoint(gameCamera.transform.position + gameCamera.transform.forward + (gameCamera.transform.up * 0.0315f));
            float screenspaceOffset = Vector2.Distance(outerPosition, innerPosition);
            List<Vector3> tokenPositions = SurvivorManagerUserInterfaceObject.GeneratePentagramPoints(Vector3.zero, screenspaceOffset, 180f, false);
            FixPentagramPoints(tokenPositions);
            missionMapPlacementData = new TokenPlacementData(tokenPositions, new Vector3[tokenPositions.Count]);
         }
      }

      /// <summary>
      /// The next table access rebuilds both tables at the new size. Slots held in the old tables
      /// are forgotten.
      /// </summary>
      private static void Events_OnResolutionChangedEvent()
      {
         townMapPlacementData = null;
         missionMapPlacementData = null;
      }

      /// <summary>
      /// Builds the tables first if needed. Right after a resolution change the new tables hold no
      /// tokens, so nothing is released.
      /// </summary>
      private static void ReleaseFromPlacementData(AgentTokenBase token)
      {
         InitialiseGlobalPlacementData();

         if (townMapPlacementData != null &&
             townMapPlacementData.IsAssigned(token))
         {
            townMapPlacementData.ReleaseFreePosition(token);
         }

         if (missionMapPlacementData != null &&
             missionMapPlacementData.IsAssigned(token))
         {
            missionMapPlacementData.ReleaseFreePosition(token);
         }
      }

      private static TokenPlacementData GetPlacementDataForCurrentGameState()
      {
         InitialiseGlobalPlacementData();

         // Mission planning uses the smaller pentagram; every other state uses the town table.
         if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
         {
            return missionMapPlacementData;
         }

         return townMapPlacementData;
      }

      /// <summary>
      /// Reorders the first five points to 3, 0, 1, 2, 4, which sets the order in which slots are
      /// assigned. For example [p0, p1, p2, p3, p4] becomes [p3, p0, p1, p2, p4]. The list needs at
      /// least five points, and any extra points are dropped.
      /// </summary>
      public static void FixPentagramPoints(List<Vector3> points)
      {
         Vector3[] originalPoints = points.ToArray();
         points.Clear();
         points.Add(originalPoints[3]);
         points.Add(originalPoints[0]);
         points.Add(originalPoints[1]);
         points.Add(originalPoints[2]);
         points.Add(originalPoints[4]);
      }

      public static void SuppressTokenGrabbing()
      {
         // Opens a 0.2 second window that blocks both mouse-down grabs and selection grabs.
         suppressTime = Time.unscaledTime + 0.2f;
      }

      public TokenTypes TokenType
      {
         get
         {
            return tokenType;
         }
      }

      protected Collider TokenCollider
      {
         get
         {
            if (tokenCollider == null)
            {
               tokenCollider = GetComponent<Collider>();
            }

            return tokenCollider;
         }
      }

      protected void SetTokenAnchor(Transform anchor)
      {
         transparentTokenAnchor = anchor;
      }

      public List<GameObject> TransparentTokens { get; private set; }

      /// <summary>
      /// Creates an uncoloured transparent copy on first access if none exists yet.
      /// </summary>
      public GameObject TransparentToken
      {
         get
         {
            if ((TransparentTokens == null) ||
                 TransparentTokens.Count == 0)
            {
               CreateTransparentToken();
            }

            return TransparentTokens[0];
         }
      }

      protected List<MeshRenderer> AllTokenRenderers { get; private set; }

      /// <summary>
      /// Creates and activates a transparent copy if none exists, sets mouse release as the default
      /// drag end, hooks game state and selection rectangle events, and saves the starting
      /// transform.
      /// </summary>
      protected override void OnWorldControlAwake()
      {
         base.OnWorldControlAwake();

         AllTokenRenderers = GetComponentsInChildren<MeshRenderer>().ToList();

         if (TransparentTokens == null)
         {
            CreateTransparentToken().Activate();
         }

         endTokenDrag = DefaultEndTokenDragFunction;

         GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
         SelectionRectangle.OnSelection.AddListener(OnSelection);
         SelectionRectangle.OnSelectionGroup.AddListener(OnSelectionGroup);
         SelectionRectangle.OnTryDrawSelection.AddListener(OnTryDrawSelection);

         SaveTransform("Default Position");
      }

      /// <summary>
      /// Leaving the town or mission planning state mid-drag marks the drag cancelled, and the next
      /// update returns the token.
      /// </summary>
      private void GameStateManager_OnGameStateDeactivation(GameState gameState)
      {
         if (!DomainGameEntity.IsDomainLoaded)
         {
            return;
         }

         bool currentGameStateIsTown = gameState is MapWorldGameState;
         bool currentGameStateIsMissionPlanning = gameState is MissionPlanningWorldGameState;

         if (currentGameStateIsTown || currentGameStateIsMissionPlanning)
         {
            if (IsTokenBeingDragged)
            {
               CancelTokenPlacementInternal();
            }
         }
      }

      /// <summary>
      /// While a drag that ends on mouse release is running, this vetoes drawing the selection
      /// rectangle. Drags started from a selection use another end function and do not veto it.
      /// </summary>
      private void OnTryDrawSelection(Dalrolin.Core.TryBool tryBool)
      {
         if (IsTokenBeingDragged &&
             endTokenDrag == DefaultEndTokenDragFunction)
         {
            tryBool += false;
         }
      }

      /// <summary>
      /// Copies every token mesh under a new object on the anchor. When the anchor is the token
      /// itself, the copy keeps an identity local transform; otherwise it takes the token's local
      /// transform. Color.clear leaves the copied materials unchanged.
      /// </summary>
      protected GameObject CreateTransparentToken(Color tokenColour, float saturation)
      {
         if (TransparentTokens == null)
         {
            TransparentTokens = new List<GameObject>();
         }

         if (AllTokenRenderers == null)
         {
            // Includes inactive children here, unlike the Awake lookup.
            AllTokenRenderers = GetComponentsInChildren<MeshRenderer>(true).ToList();
         }

         Transform parentTransform = transparentTokenAnchor.transform;
         GameObject newTransparentToken = new GameObject("Transparent Token");
         newTransparentToken.transform.SetParent(parentTransform, false);

         if (parentTransform == transform)
         {
            newTransparentToken.transform.localPosition = Vector3.zero;
            newTransparentToken.transform.localRotation = Quaternion.identity;
            newTransparentToken.transform.localScale = Vector3.one;
         }
         else
         {
            newTransparentToken.transform.localPosition = transform.localPosition;
            newTransparentToken.transform.localRotation = transform.localRotation;
            newTransparentToken.transform.localScale = transform.localScale;
         }

         foreach (MeshRenderer nextRenderer in AllTokenRenderers)
         {
            GameObject tokenCopy = nextRenderer.gameObject.Instantiate();
            MeshRenderer copyMeshRenderer = tokenCopy.GetComponent<MeshRenderer>();
            tokenCopy.transform.SetParent(newTransparentToken.transform, false);
            tokenCopy.transform.localPosition = nextRenderer.transform.localPosition;
            tokenCopy.transform.localRotation = nextRenderer.transform.localRotation;

            if (tokenColour != Color.clear)
            {
               copyMeshRenderer
                  .StartSettingMaterialProperties()
                  .Colour(tokenColour)
                  .Set("_Saturation", saturation)
                  .Apply();
            }
         }

         TransparentTokens.Add(newTransparentToken);
         return newTransparentToken;
      }

      protected GameObject CreateTransparentToken()
      {
         return CreateTransparentToken(Color.clear, 1f);
      }

      /// <summary>
      /// True from the drag start until the frame after the drag ends, because mouseDown is cleared
      /// by a scheduled action.
      /// </summary>
      public bool IsTokenBeingDragged
      {
         get
         {
            return mouseDown;
         }
      }

      public bool IsTokenAnimating
      {
         get
         {
            return tokenTween != null;
         }
      }

      private bool DefaultEndTokenDragFunction()
      {
         return Input.GetMouseButtonUp(0);
      }

      /// <summary>
      /// Collects the acting holder of each UI object under the cursor that is valid for the active
      /// game state, and returns whether any were found.
      /// </summary>
      private bool GetHoldersUnderToken(List<IAcceptsAgentToken> holders)
      {
         holders.Clear();
         GameState currentGameState = GameStateManager.GetActiveGameState();

         foreach (IUnityMouseEventHandler nextUiObject in UserInterfaceManager.CurrentOverUIObjects)
         {
            IAcceptsAgentToken nextHolder = nextUiObject as IAcceptsAgentToken;

            if (nextHolder != null &&
                nextHolder.IsValidForGameState(currentGameState))
            {
               IAcceptsAgentToken acceptsToken = nextHolder.ActingAgentTokenHolder;

               if (acceptsToken != null)
               {
                  holders.Add(acceptsToken);
               }
            }
         }

         return holders.Count > 0;
      }

      public void SetCurrentTokenHolder(IAcceptsAgentToken tokenHolder)
      {
         CurrentTokenHolder = tokenHolder;
      }

      public override void OnUserInterfaceObjectUpdate()
      {
         base.OnUserInterfaceObjectUpdate();

         // Nothing runs while a settling tween plays; the tween's completion clears tokenTween.
         if (tokenTween != null)
         {
            return;
         }

         if (mouseDown)
         {
            GetHoldersUnderToken(overTokenHolders);
            // Starts with every entered holder; each one still under the token is removed below,
            // and those left receive OnTokenLeave.
            holdersExited.Clear();
            holdersExited.UnionWith(holdersOver);

            if (!placementCancelled &&
                !endTokenDrag())
            {
               Vector3 targetPosition;
                  
               // Casts from the offset mouse position onto the plane through the anchor facing
               // -forward. If there is no hit, the token stays put and every entered holder counts
               // as exited.
               if (PhysicsUtilities.GetPlaneIntersection(RenderCamera.ScreenPointToRay(Input.mousePosition - startOffset),
                                                         transparentTokenAnchor.position,
                                                         -transparentTokenAnchor.forward,
                                                         out targetPosition))
               {
                  // Lifts the token popDistance along its own up axis so it sits above the plane.
                  lastPosition = targetPosition + (transform.up * popDistance);
                  transform.position = lastPosition;

                  for (int a = 0; a < overTokenHolders.Count; a++)
                  {
                     IAcceptsAgentToken nextHolder = overTokenHolders[a];

                     if (holdersOver.Add(nextHolder))
                     {
                        nextHolder.OnTokenEnter(this);
                     }

                     holdersExited.Remove(nextHolder);
                  }
               }

               foreach (IAcceptsAgentToken nextHolder in holdersExited)
               {
                  holdersOver.Remove(nextHolder);
                  nextHolder.OnTokenLeave(this);
               }
            }
            else
            {
               // IsTokenBeingDragged stays true for the rest of this frame.
               Events.ScheduleActionForNextUpdateFrame(() => mouseDown = false);

               if (placementCancelled)
               {
                  // Emptying the candidates means no holder is offered the token, so a cancelled
                  // drag always returns the token to its start.
                  overTokenHolders.Clear();

                  foreach (IAcceptsAgentToken nextHolder in holdersOver)
                  {
                     nextHolder.OnTokenLeave(this);
                  }

                  holdersOver.Clear();
                  holdersExited.Clear();
               }

               placementCancelled = false;

               UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CancelTokenPlacementInternal);
               UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CancelTokenPlacementInternal);

               bool fail = true;
               GameState currentGameState = GameStateManager.GetActiveGameState();

               // Offers the token to each holder under it, other than its current holder, in list
               // order. The current holder must first release it through TryPickUpToken; if the
               // new holder then refuses, the pick-up failure action runs. The first acceptance
               // wins.
               foreach (IAcceptsAgentToken nextHolder in overTokenHolders)
               {
                  if (CurrentTokenHolder != nextHolder)
                  {
                     Action<AgentTokenBase> pickUpFailureAction = null;

                     if (CurrentTokenHolder == null ||
                         CurrentTokenHolder.TryPickUpToken(this, out pickUpFailureAction))
                     {
                        bool holderAcceptedToken = nextHolder.TryPlaceToken(this);

                        if (!holderAcceptedToken)
                        {
                           if (pickUpFailureAction != null)
                           {
                              pickUpFailureAction(this);
                           }
                        }
                        else
                        {
                           if (CurrentTokenHolder != null)
                           {
                              CurrentTokenHolder.RemoveToken(this);
                           }

                           SetCurrentTokenHolder(nextHolder);
                           fail = false;
                           pickUpFailureAction = null;

                           break;
                        }
                     }
                  }
               }

               if (fail)
               {
                  if (soundsToPlay > 0 && SFXEmitter != null)
                  {
                     SFXEmitter.PlaySound("TokenDrop",
                                          0.2f + Rng.Range(-0.05f, 0.05f),
                                          0.1f);
                     soundsToPlay--;
                  }

                  // Tweens back to the drag start over 0.25 s. On completion it re-enables all
                  // token colliders and clears tokenTween, which lets updates and presses resume.
                  tokenTween = transform.DOMove(dragStartPosition, 0.25f).SetEase(Ease.InOutSine).OnComplete(
                     () =>
                     {
                        foreach (AgentTokenGameEntity nextToken in GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>())
                        {
                           nextToken.UserInterface.TokenCollider.enabled = true;
                        }
                        tokenTween = null;
                     });
               }
               else
               {
                  // Records where the token ended up after TryPlaceToken, snaps it back to the
                  // last dragged spot, and tweens it to the recorded spot over 0.15 s.
                  Vector3 finalDragStartPosition = transform.position;
                  transform.position = lastPosition;

                  if (soundsToPlay > 0 && SFXEmitter != null)
                  {
                     SFXEmitter.PlaySound("TokenDrop",
                                          0.1f + Rng.Range(-0.05f, 0.05f),
                                          0.1f);
                     soundsToPlay--;
                  }

                  tokenTween = transform.DOMove(finalDragStartPosition, 0.15f).SetEase(Ease.InOutSine)
                     .OnComplete(() =>
                                 {
                                    foreach (AgentTokenGameEntity nextToken in GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>())
                                    {
                                       nextToken.UserInterface.TokenCollider.enabled = true;
                                    }
                                    tokenTween = null;
                                 });
               }

               // Frees any pentagram slot taken at drag start, whether or not the drop succeeded.
               ReleaseFromPlacementData(this);

               // On a cancelled drag this set is already empty, so no holder is told twice.
               foreach (IAcceptsAgentToken nextHolder in holdersOver)
               {
                  nextHolder.OnTokenLeave(this);
               }

               holdersOver.Clear();
               holdersExited.Clear();

               if (!dragEndEventFired)
               {
                  OnTokenEndDragOperation.Invoke();
                  dragEndEventFired = true;
                  Events.ScheduleActionForNextUpdateFrame(() => dragEndEventFired = false);
               }
            }
         }
      }

      /// <summary>
      /// Ignores presses while a tween runs, while inputs are disabled, while the entity is moving,
      /// or inside the suppression window.
      /// </summary>
      protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
      {
         if (tokenTween != null)
         {
            return;
         }

         if (DisableInputs)
         {
            return;
         }

         if (Entity.IsMoving)
         {
            return;
         }

         if (Time.unscaledTime < suppressTime)
         {
            return;
         }

         if (inputState.LeftMouseButton)
         {
            soundsToPlay = 1;
            StartTokenDragOperation(DefaultEndTokenDragFunction, DragStartPositions.Default, false);
         }
      }

      /// <summary>
      /// Records the start position, chooses the cursor offset, resets the holder sets, disables
      /// every token collider, registers Escape and Tab to cancel, and fires the start event once
      /// per frame.
      /// </summary>
      public void StartTokenDragOperation(Func<bool> endDrag, DragStartPositions snapTokenToCursor, bool escapeFallThrough)
      {
         endTokenDrag = endDrag;
         dragStartPosition = transform.position;

         switch (snapTokenToCursor)
         {
            case DragStartPositions.Default:
               // Keeps the grab point: the offset between the mouse and the token's screen
               // position stops the token from jumping to the cursor.
               startOffset = Input.mousePosition - RenderCamera.WorldToScreenPoint(dragStartPosition);
               break;

            case DragStartPositions.SnapToCursor:
               startOffset = Vector3.zero;
               break;

            case DragStartPositions.SnapToCursorWithPentagramOffset:
               Vertex pentagramPosition = Vertex.Empty;
               // The return value is ignored. If the table is full or the token already has a
               // slot, the offset comes from Vertex.Empty.
               GetPlacementDataForCurrentGameState().AssignTokenToFreePosition(this, out pentagramPosition);
               startOffset = pentagramPosition.Position;
               break;

            default:
               break;
         }

         overTokenHolders.Clear();
         holdersOver.Clear();
         holdersExited.Clear();

         mouseDown = true;
         placementCancelled = false;

         foreach (AgentTokenGameEntity nextToken in GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>())
         {
            // The colliders stay off until a settling tween completes at the end of some drag.
            nextToken.UserInterface.TokenCollider.enabled = false;
         }

         UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CancelTokenPlacementInternal, escapeFallThrough);
         UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CancelTokenPlacementInternal, escapeFallThrough);

         if (!dragStartEventFired)
         {
            OnTokenStartDragOperation.Invoke();
            dragStartEventFired = true;
            Events.ScheduleActionForNextUpdateFrame(() => dragStartEventFired = false);
         }
      }

      private bool CancelTokenPlacementInternal()
      {
         // The flag is only acted on by the next update of an active drag.
         placementCancelled = true;
         return true;
      }

      public void CancelTokenDragOperation()
      {
         // Only takes effect during a drag. StartTokenDragOperation resets the flag in any case.
         if (mouseDown)
         {
            placementCancelled = true;
         }
      }

      /// <summary>
      /// Tells the holder to drop the token, then forgets the holder; without a holder it does
      /// nothing.
      /// </summary>
      public void RemoveFromCurrentTokenHolder()
      {
         if (CurrentTokenHolder == null)
         {
            return;
         }

         CurrentTokenHolder.RemoveToken(this);
         CurrentTokenHolder = null;
      }

      /// <summary>
      /// Joins the selection only when its position is inside the bounds, its entity is still,
      /// grabbing is not suppressed and it is active in the hierarchy.
      /// </summary>
      private void OnSelection(Bounds selectionBounds, List<object> selectionObjects)
      {
         if (!selectionBounds.Contains(transform.position))
         {
            return;
         }

         if (Entity.IsMoving)
         {
            return;
         }

         if (Time.unscaledTime < suppressTime)
         {
            return;
         }

         if (!gameObject.activeInHierarchy)
         {
            return;
         }

         selectionObjects.Add(this);
      }

      /// <summary>
      /// A selected token starts a drag that ends on the next left press rather than on release. A
      /// lone token snaps to the cursor, while each token in a group takes a pentagram slot around
      /// it.
      /// </summary>
      private void OnSelectionGroup(List<object> selectionObjects)
      {
         if (!selectionObjects.Contains(this))
         {
            return;
         }

         if (selectionObjects.Count == 1)
         {
            StartTokenDragOperation(() => Input.GetMouseButtonDown(0), DragStartPositions.SnapToCursor, true);
            soundsToPlay = 1;
         }
         else
         {
            StartTokenDragOperation(() => Input.GetMouseButtonDown(0), DragStartPositions.SnapToCursorWithPentagramOffset, true);
            soundsToPlay = 2;
         }
      }
   }
}
