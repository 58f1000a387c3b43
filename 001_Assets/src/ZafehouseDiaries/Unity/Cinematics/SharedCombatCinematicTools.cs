/*
 * Moves agent tokens to the rooms given in a new room snapshot and writes each move back into the
 * caller's agent-to-room map, so only agents whose room changed are animated on a later call.
 */
using System.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Core;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using static ZafehouseDiaries.Unity.Directors.CinematicDirector;

namespace ZafehouseDiaries.Unity.Cinematics
{
    public static class SharedCombatCinematicTools
    {
        public static void UpdateAgentRooms(
            Dictionary<AgentWorldData, Partition> currentAgentRooms,
            Dictionary<Partition, HashSet<AgentWorldData>> newRoomData,
            HashSet<Partition> fightRooms = null)
        {
            foreach (var kvp in newRoomData)
            {
                var newRoom = kvp.Key;

                // Partitions that are not rooms are skipped, so their agents keep their recorded
                // room.
                if (!newRoom.IsRoom) 
                {
                    continue;
                }
                    
                foreach (var agent in kvp.Value)
                {
                    // Agents missing from the map are ignored and are not added to it.
                    if (!currentAgentRooms.TryGetValue(agent, out var oldRoom))
                    {
                        continue;
                    }

                    if (newRoom == oldRoom)
                    {
                        continue;
                    }

                    // Passes the other agents in the destination room and a random value between 1
                    // and 1.25.
                    Tools.MoveAgentTokenToPartition(
                        agent,
                        newRoom,
                        kvp.Value.Where(x => x != agent).ToHashSet(),
                        Rng.Range(1f, 1.25f));

                    // Recording the move here stops the next call from moving the same agent
                    // again.
                    currentAgentRooms[agent] = newRoom;
                }
            }
        }
    }
}
