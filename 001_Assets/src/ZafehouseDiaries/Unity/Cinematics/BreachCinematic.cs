/*
 * Plays the breach scene of a diary entry as a coroutine, driven by the entry's MissionBreachEntry
 * and its recorded result. It shows the title, then places and fades in the survivors' tokens,
 * with window-breaking effects for each breach room. Next it replays the result's Sequence moment
 * by moment, with kills and wounds for room fights and token moves and zombie reveals for
 * snapshots, and then fades out the survivors who flee. Timing comes from WaitForSeconds pauses
 * and from polling loops that wait for partition animations, weapon sounds, token moves and photos
 * to finish. ConfigureForDebug skips the whole sequence for one run.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using DG.Tweening;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using UnityEngine;
using ZafehouseDiaries.Unity.Directors;
using static ZafehouseDiaries.Unity.Directors.CinematicDirector;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.Cinematics
{
  public class BreachCinematic : CinematicBase
  {
    /// <summary>
    /// When true, the next RunCinematic skips all playback, and then the flag is cleared. It is set
    /// by ConfigureForDebug and cleared by a finished run or by CancelCinematic.
    /// </summary>
    private bool doDebug;

    protected override void OnInitialisation()
    {
      base.OnInitialisation();
    }

    public override void ConfigureForDebug()
    {
      doDebug = true;
    }

    /// <summary>
    /// Finds the portal entity on the entrance's location map that wraps this entrance, then
    /// schedules one attack animation per hit through the event scheduler at the current delay.
    /// Nothing is scheduled when no portal matches. Returns the delay passed to the scheduler, and
    /// the caller here does not use it.
    /// </summary>
    private float PlayPortalAttackAnimation(Entrance entrance, int hits)
    {
      var locationEntity = MapGameEntity.WorldDataToEntity(entrance.Entrances.Location);
      var portal = locationEntity.Portals.FirstOrDefault(x => x.EntranceWorldData == entrance);
        
      var delay = 0.0f;
      if (portal != null)
      {
        for (var i = 0; i < hits; i++)
        {
          Dalrolin.Unity.Events.ScheduleActionAfterSeconds(() =>
          {
            portal.UserInterface.PlayAttackAnimation(vibration: 4.0f);
          }, delay);
        }
      }
      return delay;
    }
    
    public override IEnumerator RunCinematic()
    {
      if (!doDebug)
      {
        // CinematicSource must be an EntryCinematic whose entry is a MissionBreachEntry, because
        // every later step reads fields of the breach entry.
        var category = (CinematicSource as CinematicDirector.EntryCinematic)?.Entry;
        var survivors = category.AgentsInvolved;
        var location = category.Location;
        var locationEntity = MapGameEntity.WorldDataToEntity(location);
        var breachEntry = category as MissionBreachEntry;
        var breachCinematicData = breachEntry.Cinematic;
        var breachResult = breachEntry.Result;
        var moments = breachResult.Sequence;
        // Tracks which partition each survivor is in right now. It is seeded with the start rooms
        // and then changed by each Snapshot through SharedCombatCinematicTools.
        var currentAgentRooms = new Dictionary<AgentWorldData, Partition>();
        // Only the rooms listed in ActionRooms; they are handed to the room update on each
        // snapshot.
        var fightRooms = breachResult.ActionRooms.Select(x => x.Key).ToHashSet();
        
        Tools.ConfigureAgentPhotos(survivors);
        Tools.ConfigureAgentTokens(survivors);
        Tools.UpdateAgentTokenIcons(breachResult.StartingWeapons);
        Tools.ConfigureLocationMap(location);
        yield return new WaitForSeconds(0.5f);
        
        var breachTitleAnimation = Tools.ShowBreachTitle(location.Address);
        // Waits one frame at a time until the title tween is no longer active, so placement starts
        // only after the title has finished.
        while (breachTitleAnimation.IsActive())
        {
          yield return null;
        }

        // Put the agents in their starting rooms while they are still hidden
        foreach (var agent in survivors)
        {
          // A zero-length fade hides the token at once, so the move to the start room below is
          // never seen.
          Tools.FadeOutAgentToken(agent, time: 0.0f);
          
          var startingPartition = breachResult.Plan.GetAgentStartRoom(agent);
          // Collects every agent that the location's ZombieDefensePlan starts in the same
          // partition, and passes that set along with the move.
          var coveredAgents = location.Combat.ZombieDefensePlan.GetAgentStartRooms()
                                      .Where(x => x.Value == startingPartition)
                                      .Select(x => x.Key)
                                      .ToHashSet();
          Tools.MoveAgentTokenToPartition(agent, startingPartition, coveredAgents, time: 0.0f);
          // Dictionary.Add throws on a repeated key, so each survivor may appear only once in
          // AgentsInvolved.
          currentAgentRooms.Add(agent, startingPartition);
        }

        // The player needs to know where the survivors came into the house from.
        foreach (var room in breachCinematicData.BreachOrStartRooms)
        {
          // Picks the window portals on the edge of each breach or start room, and for each one
          // plays a glass sound and a single attack hit, 0.1 to 0.2 s apart.
          var entrances = GameEntityManager
                          .GetEntitiesOfType<PortalGameEntity>()
                          .Where(x =>
                                 x.EntranceWorldData is Window && x.EntranceWorldData.IsBetweenRoom(room));

          foreach (var entrance in entrances.Consume())
          {
            Tools.PlayGlassBreakSound();
            PlayPortalAttackAnimation(entrance.EntranceWorldData, 1);
            yield return new WaitForSeconds(Rng.Range(0.1f, 0.2f));
          }
        }
        yield return new WaitForSeconds(0.25f);

        // Staggers the fade-ins by 0.05 to 0.1 s per survivor, with each fade lasting 0.75 to 1 s,
        // so the tokens appear one after another.
        foreach (var agent in survivors)
        {
          Tools.FadeInAgentToken(agent, duration: Rng.Range(0.75f, 1.0f));
          yield return new WaitForSeconds(Rng.Range(0.05f, 0.1f));
        }
        
        // Fight in the rooms
        yield return new WaitForSeconds(0.25f);
        // Moments are replayed in order. Types other than ZombieRoomFight and Snapshot do nothing
        // apart from the 0.1 s pause at the end of the loop.
        for (var index = 0; index < moments.Count; index++)
        {
          var moment = moments[index];
          var zombieFightMoment = moment as ZombieRoomFight;
          var snapshotMoment = moment as Snapshot;

          if (zombieFightMoment != null)
          {
            // Kills maps each agent to weapon types and kill counts. For each pair the sounds play
            // once with the count, the token flashes white, and the zombies in the room are
            // removed one at a time.
            foreach (var item in zombieFightMoment.Kills)
            {
              foreach (var type in item.Value)
              {
                // Slash kills
                Tools.PlayCombatSoundsForAgent(item.Key, type.Key, type.Value);
                Tools.FlashAgentToken(item.Key, Color.white, 0.5f);
                // For a count of 3 this gives three single kills, each 0.025 to 0.075 s apart,
                // followed by a 0.1 s pause.
                for (var i = 0; i < type.Value; i++)
                {
                  Tools.KillZombiesInPartition(zombieFightMoment.Room, 1, Rng.Range(0.4f, 0.6f));
                  yield return new WaitForSeconds(Rng.Range(0.025f, 0.075f));
                }
                yield return new WaitForSeconds(0.1f);
              }
            }

            // Wait for all things to stop happening before continuing
            while (locationEntity.Partitions.Any(x => x.UserInterface.IsAnimating) || Tools.AreWeaponSoundsPlaying)
            {
              // Polls every 0.1 s instead of every frame until the room animations and weapon
              // sounds have stopped.
              yield return new WaitForSeconds(0.1f);
            }

            // A fight with no deaths gets the lighter injury marking. Any death gets the blood
            // marking, and survivors who died are not also shown as injured.
            if (zombieFightMoment.Injuries.Count > 0 || zombieFightMoment.Deaths.Count > 0)
            {
              if (zombieFightMoment.Deaths.Count == 0)
              {
                // Darken the room entrance to indicate an injury.
                Tools.MarkPartitionWithInjuryBlood(zombieFightMoment.Room, false, false);
                foreach (var item in zombieFightMoment.Injuries)
                {
                  Tools.SurvivorInjured(item.Key);
                  Tools.PlayZombieHitSound(delay: 0.0f);
                  yield return new WaitForSeconds(0.05f);
                }
              }
              else
              {
                // Cover the room entrance with blood to indicate a death.
                Tools.MarkPartitionWithBlood(zombieFightMoment.Room, false, false);
                foreach (var item in zombieFightMoment.Injuries
                                                      .Where(x => !zombieFightMoment.Deaths.ContainsKey(x.Key))
                                                      .Consume())
                {
                  Tools.SurvivorInjured(item.Key);
                  Tools.PlayZombieHitSound(delay: 0.0f);
                  yield return new WaitForSeconds(0.05f);
                }
                
                foreach (var item in zombieFightMoment.Deaths)
                {
                  // The number of combat sounds is capped at three, so a value of 5 plays 3.
                  Tools.PlayCombatSoundsForAgent(item.Key, type: null, Mathf.Min(3, item.Value));
                  Tools.SurvivorDies(item.Key);
                  Tools.FadeOutAgentToken(item.Key, 1.0f);
                  yield return new WaitForSeconds(0.05f);
                }
              }
            }
          }
          else if (snapshotMoment != null)
          {
            // Moves the tracked agent rooms to match this snapshot before the zombies are
            // revealed.
            SharedCombatCinematicTools.UpdateAgentRooms(currentAgentRooms, 
                                    snapshotMoment.AgentsInRooms,
                                    fightRooms);
            
            // The pooled set goes back to its pool when the using block ends.
            using (var processedPartitions = PooledHashSet<Partition>.GetFreeCollection())
            {
              foreach (var item in snapshotMoment.AgentsInRooms)
              {
                // Skips empty rooms and any partition already handled, so each occupied room
                // reveals its zombies once.
                if (item.Value.Count <= 0 || !processedPartitions.Add(item.Key))
                {
                  continue;
                }
                
                // A partition with no AntagsInRooms entry leaves antags at its default value
                // before the cast.
                snapshotMoment.AntagsInRooms.TryGetValue(item.Key, out var antags);
                Tools.RevealZombiesInPartition(item.Key, (int)antags);
              }
            }
            
            // Holds the sequence until the token moves started by the room update have finished.
            while (Tools.AreTokensMoving)
            {
              // Wait until agents have finished moving before going on.
              yield return new WaitForSeconds(0.1f);
            }
          }

          // This pause runs after every moment, whatever its type.
          yield return new WaitForSeconds(0.1f);
        }
        
        // Kick off survivors who want to flee
        if (breachResult.FleePlan != null && breachResult.FleePlan.Assigned.Count > 0)
        {
          // Each fleeing survivor is marked and fades out over 1 s, 0.1 s apart. The 2 s wait
          // afterwards lets the last fade finish.
          foreach(var item in breachResult.FleePlan.Assigned)
          {
            Tools.SurvivorFlees(item);
            Tools.FadeOutAgentToken(item, 1.0f);
            yield return new WaitForSeconds(0.1f);
          }
          yield return new WaitForSeconds(2.0f);
        }

        // Wait for all things to stop happening before continuing on
        while (locationEntity.Partitions.Any(x => x.UserInterface.IsAnimating)
               || Tools.AreWeaponSoundsPlaying
               || Tools.ArePhotosAnimating)
        {
          yield return new WaitForSeconds(0.1f);
        }
        
        yield return new WaitForSeconds(1.0f); // For good measure.
      }
      // Clears the debug flag on both paths, so a debug skip applies to one run only.
      doDebug = false;
      yield return null;
    }

    /// <summary>
    /// Clears any pending debug skip and always reports the cancel as accepted.
    /// </summary>
    public override bool CancelCinematic()
    {
      doDebug = false;
      return true;
    }
  }
}
