using System;
using Dalrolin.Unity.GameStates;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// A place on a map that survivor tokens can be dragged onto and picked up from: a location,
	/// a room, or the overflow tray of a mission.
	/// </summary>
	public interface IAcceptsAgentToken
	{
		/// <summary>
		/// The holder that handles tokens dropped on this one (itself, or the holder it stands
		/// for); null when it takes none.
		/// </summary>
		IAcceptsAgentToken ActingAgentTokenHolder { get; }

		/// <summary>
		/// Whether tokens can be placed here while the given game state is active.
		/// </summary>
		bool IsValidForGameState<TGameState>(TGameState gameState) where TGameState : GameState;

		/// <summary>
		/// Asks to let the token go; onPlacementFailure is run if it then can't be placed
		/// elsewhere.
		/// </summary>
		bool TryPickUpToken(AgentTokenBase agentToken, out Action<AgentTokenBase> onPlacementFailure);

		bool TryPlaceToken(AgentTokenBase agentToken);

		void RemoveToken(AgentTokenBase agentToken);

		void OnTokenEnter(AgentTokenBase agentToken);

		void OnTokenLeave(AgentTokenBase agentToken);
	}
}
