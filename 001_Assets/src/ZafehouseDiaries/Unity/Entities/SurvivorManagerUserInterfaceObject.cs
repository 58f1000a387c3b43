using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using Vectrosity;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The survivors on the table: a fixed set of slots, each a photo with the survivor's token
	/// for the town map. The survivor manager fills a slot for each survivor; this view draws
	/// their state on the photos, opens a survivor's dossier and, in the dossier, joins the
	/// photos with lines coloured by how the survivors get on. It also keeps the textures and
	/// sprites the other screens draw survivors, injuries and weapons with.
	/// </summary>
	public class SurvivorManagerUserInterfaceObject : UserInterfaceObject
	{
		/// <summary>
		/// One survivor slot: its photo and its map token.
		/// </summary>
		[Serializable]
		public class PlayerAgentUI
		{
			[SerializeField]
			private PhotoWorldControl photo;

			[SerializeField]
			private AgentTokenWorldControl mapToken;

			public PhotoWorldControl Photo
			{
				get { return photo; }
			}

			public AgentTokenWorldControl MapToken
			{
				get { return mapToken; }
			}

			public bool IsEnabled { get; private set; }

			/// <summary>
			/// Gives the slot to a survivor and shows it.
			/// </summary>
			public void Set(AgentWorldData agent)
			{
				photo.Entity.WorldData = agent;
				photo.OnAgentChanged();
				mapToken.Entity.WorldData = agent;
				Enable();
			}

			/// <summary>
			/// Frees the slot: no survivor, and the token leaves its building.
			/// </summary>
			public void Clear()
			{
				mapToken.RemoveFromCurrentTokenHolder();
				mapToken.Entity.WorldData = null;
				photo.Entity.WorldData = null;
				photo.OnAgentChanged();
			}

			public void Enable()
			{
				IsEnabled = true;
				photo.gameObject.Activate();
				mapToken.gameObject.Activate();
			}

			public void Disable()
			{
				IsEnabled = false;
				photo.gameObject.Deactivate();
				mapToken.gameObject.Deactivate();
			}
		}

		/// <summary>
		/// Sprites of injuries (effect icons and map icons) and of weapons on the map, found by
		/// sprite name; an injury's sprite is named after its injury template, a weapon's after
		/// its template's primary category.
		/// </summary>
		public static class SpriteHelper
		{
			public static Sprite GetSpriteForInjury(string spriteName)
			{
				return FindByName(Instance.injurySprites, spriteName) ?? FindByName(Instance.mapInjurySprites, spriteName);
			}

			public static Sprite GetSpriteForInjury(Injury injury, bool forMap)
			{
				var sprites = forMap ? Instance.mapInjurySprites : Instance.injurySprites;
				return FindByName(sprites, injury.Template.Flag.ToString()) ?? (forMap ? Instance.defaultMapInjurySprite : Instance.defaultInjurySprite);
			}

			public static Sprite GetMapWeaponSprite(string spriteName)
			{
				return FindByName(Instance.mapWeaponSprites, spriteName);
			}

			public static Sprite GetMapWeaponSprite(ArtifactWorldData artifact)
			{
				return FindByName(Instance.mapWeaponSprites, artifact.Template.PrimaryCategory.ToString()) ?? Instance.defaultMapWeaponSprite;
			}
		}

		[SerializeField]
		private List<PlayerAgentUI> playerAgentUIElements = new List<PlayerAgentUI>();

		[SerializeField]
		private Texture2D deadOverlay;

		/// <summary>
		/// From lightly to badly hurt.
		/// </summary>
		[SerializeField]
		private List<Texture2D> injuryOverlays = new List<Texture2D>();

		[SerializeField]
		private Texture2D infectionOverlay;

		[SerializeField]
		private Color infectionOverlayColour = new Color(0.4f, 0.8f, 0.2f, 1f);

		[SerializeField]
		private List<Sprite> injurySprites = new List<Sprite>();

		[SerializeField]
		private List<Sprite> mapInjurySprites = new List<Sprite>();

		[SerializeField]
		private List<Sprite> mapWeaponSprites = new List<Sprite>();

		[SerializeField]
		private Sprite defaultInjurySprite;

		[SerializeField]
		private Sprite defaultMapInjurySprite;

		[SerializeField]
		private Sprite defaultMapWeaponSprite;

		[SerializeField]
		private Material relationshipLineMaterial;

		[SerializeField]
		private float relationshipLineWidth = 2f;

		private readonly Stack<VectorLine> availableRelationshipLines = new Stack<VectorLine>();
		private readonly List<VectorLine> activeRelationshipLines = new List<VectorLine>();

		private static SurvivorManagerUserInterfaceObject Instance
		{
			get { return UserInterfaceManager.Controller<SurvivorManagerUserInterfaceObject>.Instance; }
		}

		public static List<PlayerAgentUI> AllPlayerAgentUIElements
		{
			get { return Instance.playerAgentUIElements; }
		}

		/// <summary>
		/// The slots that show a survivor.
		/// </summary>
		public static List<PlayerAgentUI> CurrentSurvivorUIElements
		{
			get { return Instance.playerAgentUIElements.FindAll(x => x.IsEnabled && x.Photo.Entity.WorldData != null); }
		}

		public static bool TryGetFreeSurvivorUIElement(out PlayerAgentUI element)
		{
			element = Instance.playerAgentUIElements.Find(x => x.Photo.Entity.WorldData == null);
			return element != null;
		}

		#region Drawing

		/// <summary>
		/// Brings every survivor's photo overlays, token and (in the dossier) the relationship
		/// lines up to date with the model.
		/// </summary>
		public void UpdateSurvivorUI()
		{
			foreach (var element in CurrentSurvivorUIElements)
			{
				var agent = element.Photo.Entity.WorldData;

				element.Photo.OverlayImage = GetOverlayTextureForAgent(agent, false);
				element.Photo.OverlayImage2 = GetOverlayTextureForAgent(agent, true);
				element.Photo.OverlayImage2Colour = GetInfectionOverlayColourForAgent(agent, agent.Status.IsDead);

				element.MapToken.Entity.UpdateMovingState();
			}

			RefreshRelationshipLines();
		}

		/// <summary>
		/// Redraws the lines between the survivors' photos while the dossier is open, and hides
		/// them otherwise.
		/// </summary>
		public static void RefreshRelationshipLines()
		{
			var instance = Instance;
			instance.HideRelationshipLines();

			if (!DomainGameEntity.IsDomainLoaded || !GameStateManager.IsGameStateActive<DossierWorldGameState>())
			{
				return;
			}

			var social = DomainGameEntity.CurrentModel.Player.Social;
			var elements = CurrentSurvivorUIElements;
			for (int a = 0; a < elements.Count; a++)
			{
				for (int b = a + 1; b < elements.Count; b++)
				{
					var state = social.GetRelationshipState(elements[a].Photo.Entity.WorldData, elements[b].Photo.Entity.WorldData);
					instance.DrawRelationshipLine(elements[a].Photo.transform.position, elements[b].Photo.transform.position, GetRelationshipWeight(state));
				}
			}
		}

		private void DrawRelationshipLine(Vector3 from, Vector3 to, float weight)
		{
			VectorLine line;
			if (availableRelationshipLines.Count == 0)
			{
				line = new VectorLine("Relationship Line", new Vector3[2], relationshipLineMaterial, relationshipLineWidth, LineType.Discrete, Joins.None);
				line.renderCamera = WorldCamera.Instance.GetComponent<Camera>();
			}
			else
			{
				line = availableRelationshipLines.Pop();
			}

			line.points3[0] = from;
			line.points3[1] = to;
			line.SetColor(InterpolationUtilities.Lerp3(Color.red, Color.yellow, Color.green, weight));
			line.active = true;
			line.Draw3D();

			activeRelationshipLines.Add(line);
		}

		private void HideRelationshipLines()
		{
			foreach (var line in activeRelationshipLines)
			{
				line.active = false;
				availableRelationshipLines.Push(line);
			}

			activeRelationshipLines.Clear();
		}

		/// <summary>
		/// Where a relationship sits on the red-to-green ramp: enemies 0, neutral 0.5, friends 1.
		/// </summary>
		private static float GetRelationshipWeight(SocialData.RelationshipStates state)
		{
			return (float)state / (float)SocialData.RelationshipStates.FRIENDS;
		}

		#endregion

		#region Dossier

		/// <summary>
		/// From the map, opens the dossier of a survivor at the selected location, or of the first
		/// survivor when none is there.
		/// </summary>
		public static bool TryShowDossier()
		{
			if (TransitionManager.AreTransitionsRunning || UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				return false;
			}

			if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				return false;
			}

			var elements = CurrentSurvivorUIElements;
			if (elements.Count == 0)
			{
				return false;
			}

			var element = MapWorldControl.IsLocationSelected
				? elements.Find(x => MapWorldControl.SelectedLocation.Entity.IsSurvivorHere(x.Photo.Entity.WorldData))
				: null;

			return ShowDossier((element ?? elements[0]).Photo.Entity.WorldData);
		}

		private static bool ShowDossier(AgentWorldData agent)
		{
			if (agent == null)
			{
				return false;
			}

			var dossier = UserInterfaceManager.Controller<AgentDossierWorldControl>.Instance;
			dossier.gameObject.SetActive(true);
			dossier.Show(agent);

			GameStateManager.SetGameState<DossierWorldGameState>();
			return true;
		}

		private void OnPhotoMouseDown(PhotoWorldControl photo, MouseInputState inputState)
		{
			if (!inputState.LeftMouseButton)
			{
				return;
			}

			if (GameStateManager.IsGameStateActive<DossierWorldGameState>())
			{
				// Another survivor's photo switches the open dossier over to them.
				UserInterfaceManager.Controller<AgentDossierWorldControl>.Instance.Show(photo.Entity.WorldData);
				return;
			}

			if (GameStateManager.IsGameStateActive<MapWorldGameState>() && !TransitionManager.AreTransitionsRunning)
			{
				ShowDossier(photo.Entity.WorldData);
			}
		}

		private void GameStateManager_OnGameStateActivation(GameState gameState)
		{
			if (gameState is DossierWorldGameState)
			{
				RefreshRelationshipLines();
			}
		}

		private void GameStateManager_OnGameStateDeactivation(GameState gameState)
		{
			if (gameState is DossierWorldGameState)
			{
				HideRelationshipLines();
				UserInterfaceManager.Controller<AgentDossierWorldControl>.Instance.Hide();
			}
		}

		protected override void OnUserInterfaceObjectStart()
		{
			base.OnUserInterfaceObjectStart();

			var dossier = UserInterfaceManager.Controller<AgentDossierWorldControl>.Instance;
			if (dossier != null)
			{
				dossier.Initialise();
			}

			foreach (var element in playerAgentUIElements)
			{
				element.Photo.OnMouseDown.AddListener(OnPhotoMouseDown);
				element.Disable();
			}

			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
			DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);
		}

		private void OnDomainUnload()
		{
			HideRelationshipLines();

			foreach (var element in playerAgentUIElements)
			{
				element.Clear();
				element.Disable();
			}
		}

		#endregion

		#region Photo overlays

		/// <summary>
		/// The first overlay shows how hurt the survivor is (the dead overlay once dead, nothing
		/// when unhurt); the second shows an infection, if any.
		/// </summary>
		public static Texture2D GetOverlayTextureForAgent(AgentWorldData agent, bool infectionOverlay)
		{
			var instance = Instance;

			if (infectionOverlay)
			{
				return agent.Status.InfectionProgress > 0f ? instance.infectionOverlay : null;
			}

			if (agent.Status.IsDead)
			{
				return instance.deadOverlay;
			}

			if (instance.injuryOverlays.Count == 0 || agent.Status.GetInjuries().Count == 0)
			{
				return null;
			}

			// The worse the health, the further along the overlays; e.g. with three overlays,
			// 90% health picks the first and 20% the last.
			float hurt = 1f - Mathf.Clamp01(agent.Status.GetHealthAsPercent());
			int index = Mathf.Min(instance.injuryOverlays.Count - 1, (int)(hurt * instance.injuryOverlays.Count));
			return instance.injuryOverlays[index];
		}

		/// <summary>
		/// Tint of the infection overlay: stronger as the infection progresses, greyed once the
		/// survivor is dead.
		/// </summary>
		public static Color GetInfectionOverlayColourForAgent(AgentWorldData agent, bool isDead)
		{
			var colour = Instance.infectionOverlayColour;
			colour.a = Mathf.Clamp01(agent.Status.InfectionProgress);

			if (isDead)
			{
				colour = Color.Lerp(colour, Color.grey.WithAlpha(colour.a), 0.5f);
			}

			return colour;
		}

		/// <summary>
		/// An overlay texture by the name stored in a diary photo's reconstruction data; null for
		/// an empty name.
		/// </summary>
		public static Texture2D GetOverlayTextureByName(string textureName)
		{
			if (string.IsNullOrEmpty(textureName))
			{
				return null;
			}

			var instance = Instance;
			if (instance.deadOverlay != null && instance.deadOverlay.name == textureName)
			{
				return instance.deadOverlay;
			}

			if (instance.infectionOverlay != null && instance.infectionOverlay.name == textureName)
			{
				return instance.infectionOverlay;
			}

			return instance.injuryOverlays.Find(x => x != null && x.name == textureName);
		}

		#endregion

		#region Text and layout helpers

		/// <summary>
		/// A rating as up to five stars. Skill scores are fractions (0-1), item stats percentages
		/// (0-100); anything above zero shows at least one star.
		/// </summary>
		public static string GenerateStarRatingText(float value)
		{
			float fraction = value > 1f ? value / 100f : value;
			int stars = Mathf.Clamp(Mathf.RoundToInt(fraction * 5f), fraction > 0f ? 1 : 0, 5);
			return new string('\u2605', stars);
		}

		/// <summary>
		/// The five points of a pentagram of the given radius around a centre on the XY plane,
		/// the first at the given angle (0 is straight up) and the rest clockwise 72 degrees
		/// apart; with the inner points the five corners between them follow.
		/// </summary>
		public static List<Vector3> GeneratePentagramPoints(Vector3 centre, float radius, float rotation, bool includeInnerPoints)
		{
			var points = new List<Vector3>(includeInnerPoints ? 10 : 5);

			for (int i = 0; i < 5; i++)
			{
				points.Add(centre + PointOnCircle(radius, rotation + i * 72f));
			}

			if (includeInnerPoints)
			{
				// The inner corners of a regular pentagram lie at 0.382 of the outer radius, half
				// way between two outer points.
				for (int i = 0; i < 5; i++)
				{
					points.Add(centre + PointOnCircle(radius * 0.382f, rotation + 36f + i * 72f));
				}
			}

			return points;
		}

		private static Vector3 PointOnCircle(float radius, float degrees)
		{
			float radians = degrees * Mathf.Deg2Rad;
			return new Vector3((float)Math.Sin(radians), (float)Math.Cos(radians), 0f) * radius;
		}

		/// <summary>
		/// A tooltip naming how each pair of the given survivors gets on, e.g.
		/// "Anna and Ben: friends".
		/// </summary>
		public static void GenerateTooltipForOrderRelationships(IEnumerable<AgentWorldData> agents, out string title, out string text)
		{
			title = "Relationships";

			var social = DomainGameEntity.CurrentModel.Player.Social;
			using (var living = agents.Where(x => x.Status.IsAlive).ToPooledList())
			{
				using (var ssb = SharedStringBuilder.GetSharedStringBuilder())
				{
					for (int a = 0; a < living.Count; a++)
					{
						for (int b = a + 1; b < living.Count; b++)
						{
							var state = social.GetRelationshipState(living[a], living[b]);
							ssb.StringBuilder.AppendFormat("{0} and {1}: {2}\n",
								living[a].Identity.FirstName,
								living[b].Identity.FirstName,
								state.ToString().ToLower(CultureInfo.InvariantCulture));
						}
					}

					text = ssb.TrimEnd().ToString();
				}
			}
		}

		#endregion

		private static Sprite FindByName(List<Sprite> sprites, string spriteName)
		{
			if (string.IsNullOrEmpty(spriteName))
			{
				return null;
			}

			return sprites.Find(x => x != null && x.name == spriteName);
		}
	}
}
