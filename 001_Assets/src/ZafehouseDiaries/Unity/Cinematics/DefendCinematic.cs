/*
 * Plays a recorded zombie defence back as a timed animation on the location map. RunCinematic is a
 * coroutine that, unless ConfigureForDebug was called first, reads the defence entry from
 * CinematicSource and sets up photos, tokens, the map and a title. It then places survivors in
 * their starting rooms, breaks each breached outer door once, and steps through the recorded
 * moments in order before showing who fled. Between steps it waits on map animations, token moves
 * and sounds. Breach animations are tracked in breachedEntrances, which CancelCinematic clears
 * along with the other sets and the debug flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using UnityEngine;
using ZafehouseDiaries.Unity.Cameras;
using static ZafehouseDiaries.Unity.Directors.CinematicDirector;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Linq;
using Dalrolin.Unity;
using DG.Tweening;

namespace ZafehouseDiaries.Unity.Cinematics {
    public class DefendCinematic: CinematicBase {
        private HashSet<Action> runningActions = new HashSet<Action> ( );
        /// <summary>
        /// Entrances whose breach animation has already been scheduled, so each one plays at most
        /// once until CancelCinematic clears the set.
        /// </summary>
        private HashSet<Entrance> breachedEntrances = new HashSet<Entrance> ( );
        private HashSet<Partition> markedPartitions = new HashSet<Partition> ( );
        private HashSet<Partition> injuryMarkedPartitions = new HashSet<Partition> ( );
        /// <summary>
        /// Set by ConfigureForDebug. When it is true, RunCinematic skips all playback, and both a
        /// finished run and a cancel reset it.
        /// </summary>
        private bool doDebug;

        protected override void OnInitialisation ( ) {
            base.OnInitialisation ( );
        }

        public override void ConfigureForDebug ( ) {
            this.doDebug = true;
        }

        /// <summary>
        /// Schedules one attack animation per hit on the entrance's map portal, each gap a random
        /// 0.5–1.5 s, and returns the summed gaps. For example, with hits=2 and gaps of 0.7 and
        /// 1.2, the animations start at 0 and 0.7 and the method returns 1.9. It returns 0 when no
        /// portal matches or hits is 0.
        /// </summary>
        private float PlayPortalAttackAnimation ( Entrance entrance, int hits ) {
            var entity = MapGameEntity.WorldDataToEntity ( entrance.Entrances.Location );
            var portal = entity.Portals.FirstOrDefault ( x => x.EntranceWorldData == entrance, true );
            var delay = 0f;
            if (portal != null) {
                for (var i = 0; i < hits; i++) {
                    Events.ScheduleActionAfterSeconds ( ( ) => {
                        portal.UserInterface.PlayAttackAnimation ( 1f );
                    }, delay );
                    delay += Rng.Range ( 0.5f, 1.5f );
                }
            }
            return delay;
        }

        /// <summary>
        /// Returns false and does nothing if the entrance was already recorded. Otherwise it
        /// records the entrance and returns true even when no portal matches. The animation starts
        /// after addDelay plus a random 0.025–0.05 s.
        /// </summary>
        private bool PlayPortalBreachAnimation ( Entrance entrance, float addDelay ) {
            if (!this.breachedEntrances.Add ( entrance ))
                return false;
            var entity = MapGameEntity.WorldDataToEntity ( entrance.Entrances.Location );
            var portal = entity.Portals.FirstOrDefault ( x => x.EntranceWorldData == entrance, true );
            if (portal != null) {
                var delay = Rng.Range ( 0.025f, 0.05f ) + addDelay;
                Events.ScheduleActionAfterSeconds ( ( ) => {
                    portal.UserInterface.PlayBreachAnimation ( false );
                }, delay );
            }
            return true;
        }

        public override IEnumerator RunCinematic ( ) {
            if (!this.doDebug) {
                // Requires CinematicSource to be an EntryCinematic whose entry is a
                // ZombieDefenseEntry; any other source fails on these casts.
                var entry = (this.CinematicSource as global::ZafehouseDiaries.Unity.Directors.CinematicDirector.EntryCinematic).Entry;
                var survivors = entry.AgentsInvolved;
                var location = entry.Location;
                var defenseResult = ( entry as ZombieDefenseEntry ).Result;
                Tools.ConfigureAgentPhotos ( survivors );
                Tools.ConfigureAgentTokens ( survivors );
                // Tokens show the weapons each survivor held when the defence began.
                Tools.UpdateAgentTokenIcons ( defenseResult.StartingWeapons );
                Tools.ConfigureLocationMap ( location );
                yield return new WaitForSeconds ( 0.5f );
                var defendTitleAnimation = Tools.ShowDefendTitle ( location.Address );
                while (defendTitleAnimation.IsActive ( )) yield return null;
                var locationEntity = MapGameEntity.WorldDataToEntity ( location );
                var moments = defenseResult.Sequence;
                var currentAgentRooms = new Dictionary<AgentWorldData, Partition> ( );
                var combatRooms = defenseResult.ActionRooms.Select ( x => x.Key ).ToHashSet ( );
                foreach (var agent in survivors) {
                    var startingPartition = location.Combat.ZombieDefensePlan.GetAgentStartRoom ( agent );
                    // Collects every agent planned to start in the same room, this one included,
                    // and passes the set to the token move along with the room.
                    var pairs = location.Combat.ZombieDefensePlan.GetAgentStartRooms ( )
                        .Where ( x => x.Value == startingPartition )
                        .Select ( x => x.Key )
                        .ToHashSet ( );
                    Tools.MoveAgentTokenToPartition ( agent, startingPartition, pairs );
                    // This map of current rooms is later rewritten by snapshot moments.
                    // Dictionary.Add throws if survivors lists an agent twice.
                    currentAgentRooms.Add ( agent, startingPartition );
                    Tools.FadeInAgentToken ( agent );
                    yield return new WaitForSeconds ( Rng.Range ( 0.1f, 0.2f ) );
                }
                yield return new WaitForSeconds ( 0.5f );
                // Flattens the door and zombie-count pairs from every breach moment and shuffles
                // them, so the opening breaches play in random order. The list is recycled after
                // the loop and must not be used after that.
                var allBreachedEntrances = moments.OfType<BreachResult> ( ).SelectMany ( x => x.BreachedEntrances ).Shuffle ( );
                
                var breachedAlready = new HashSet<ExternalEntrance> ( );
                foreach (var kvp in allBreachedEntrances) {
                    var door = kvp.Key;
                    // A door breached in several moments is shown only once, with all its zombies
                    // summed. For example, counts of 3 and 2 for the same door move 5 zombies in
                    // together.
                    if (breachedAlready.Add ( door )) {
                        var zombies = allBreachedEntrances.ToQuery ( ).Where ( x => x.Key == door ).Sum ( x => x.Value );
                        Tools.PlayGlassBreakSound ( );
                        this.PlayPortalBreachAnimation ( door, 0f );
                        yield return new WaitForSeconds ( Rng.Range ( 0.1f, 0.2f ) );
                        Tools.MoveZombiesIntoPartition ( door, door.GetInnerRoom ( ), zombies, Rng.Range ( 1f, 1.15f ) );
                        Tools.PlayZombieSound ( );
                        yield return new WaitForSeconds ( Rng.Range ( 0.1f, 0.2f ) );
                    }
                }
                allBreachedEntrances.Recycle ( );
                while (locationEntity.Portals.Any ( x => x.UserInterface.IsAnimating )) yield return new WaitForSeconds ( 0.1f );
                // Moments are replayed in recorded order. Each is matched against three kinds, and
                // any other kind only gets the 0.1 s pause at the end of the loop.
                for (var i = 0; i < moments.Count; i++) {
                    var moment = moments[i];
                    var breachMoment = moment as BreachResult;
                    var zombieFightMoment = moment as ZombieRoomFight;
                    var snapshotMoment = moment as Snapshot;
                    if (breachMoment != null) {
                        foreach (var door in breachMoment.DefendedEntrances.Select ( x => x.Key ).Concat ( breachMoment.StandStrongEntrances ).Shuffle ( ).Consume ( )) {
                            // Doors already shown broken open are not shaken again.
                            if (!breachedAlready.Contains ( door )) {
                                Tools.PlayShakeWoodSound ( );
                                this.PlayPortalAttackAnimation ( door, 1 );
                                yield return new WaitForSeconds ( Rng.Range ( 0.1f, 0.2f ) );
                            }
                        }
                    } else if (zombieFightMoment != null) {
                        // Kills map each agent to weapon/kill-count pairs. Each kill removes one
                        // zombie token from the room, fading over a random 0.4–0.6 s.
                        foreach (var kill in zombieFightMoment.Kills) {
                            foreach (var weaponPair in kill.Value) {
                                Tools.PlayCombatSoundsForAgent ( kill.Key, weaponPair.Key, weaponPair.Value );
                                Tools.FlashAgentToken ( kill.Key, Color.white, 0.5f );
                                for (var k = 0; k < weaponPair.Value; k++) {
                                    Tools.KillZombiesInPartition ( zombieFightMoment.Room, 1, Rng.Range ( 0.4f, 0.6f ) );
                                    yield return new WaitForSeconds ( Rng.Range ( 0.025f, 0.075f ) );
                                }
                                yield return new WaitForSeconds ( 0.1f );
                            }
                        }
                        // Lets the kill fades and weapon sounds finish before injuries or deaths
                        // are shown.
                        while (locationEntity.Partitions.Any ( x => x.UserInterface.IsAnimating ) || Tools.AreWeaponSoundsPlaying)
                            yield return new WaitForSeconds ( 0.1f );
                        if (zombieFightMoment.Injuries.Count > 0 || zombieFightMoment.Deaths.Count > 0) {
                            // A fight with injuries only gets the lighter injury blood. Once
                            // anyone dies, the room gets full blood and injured agents who also
                            // died are shown only dying.
                            if (zombieFightMoment.Deaths.Count == 0) {
                                Tools.MarkPartitionWithInjuryBlood ( zombieFightMoment.Room );
                                foreach (var kvp in zombieFightMoment.Injuries) {
                                    Tools.SurvivorInjured ( kvp.Key );
                                    Tools.PlayZombieHitSound ( 0f );
                                    yield return new WaitForSeconds ( 0.1f );
                                }
                            } else {
                                Tools.MarkPartitionWithBlood ( zombieFightMoment.Room );
                                foreach (var kvp in zombieFightMoment.Injuries.Where ( x => !zombieFightMoment.Deaths.ContainsKey ( x.Key ) ).Consume ( )) {
                                    Tools.SurvivorInjured ( kvp.Key );
                                    Tools.PlayZombieHitSound ( 0f );
                                    yield return new WaitForSeconds ( 0.1f );
                                }
                                foreach (var kill in zombieFightMoment.Deaths) {
                                    // The death's combat sound uses no weapon and is capped at
                                    // three repeats.
                                    Tools.PlayCombatSoundsForAgent ( kill.Key, null, Mathf.Min ( 3, kill.Value ) );
                                    Tools.SurvivorDies ( kill.Key );
                                    Tools.FadeOutAgentToken ( kill.Key );
                                    yield return new WaitForSeconds ( 0.1f );
                                }
                            }
                        }
                    } else if (snapshotMoment != null) {
                        // Moves tokens and zombies to the snapshot's positions and holds until
                        // both have stopped moving.
                        SharedCombatCinematicTools.UpdateAgentRooms ( currentAgentRooms, snapshotMoment.AgentsInRooms );
                        Tools.UpdateZombieAllocations ( snapshotMoment.AntagsInRooms );
                        while (Tools.AreTokensMoving || Tools.AreZombiesMoving)
                            yield return new WaitForSeconds ( 0.1f );
                    }
                    yield return new WaitForSeconds ( 0.1f );
                }
                // Fleeing survivors are shown after the whole sequence, and the extra 2 s pause
                // happens only if anyone fled.
                if (defenseResult.FleePlan != null && defenseResult.FleePlan.Assigned.Count > 0) {
                    foreach (var agent in defenseResult.FleePlan.Assigned) {
                        Tools.SurvivorFlees ( agent );
                        Tools.FadeOutAgentToken ( agent );
                        yield return new WaitForSeconds ( 0.1f );
                    }
                    yield return new WaitForSeconds ( 2f );
                }
                // Waits for partition animations, weapon sounds and photos to settle, then holds
                // the final frame for 1.5 s.
                while (locationEntity.Partitions.Any ( x => x.UserInterface.IsAnimating ) || Tools.AreWeaponSoundsPlaying || Tools.ArePhotosAnimating)
                    yield return new WaitForSeconds ( 0.1f );
                yield return new WaitForSeconds ( 1.5f );
            }
            // Clearing the flag here makes the next run play normally after a debug run.
            this.doDebug = false;
            yield return null;
        }

        /// <summary>
        /// Cancels the actions held in runningActions and clears all tracking sets, so a later run
        /// animates breaches again. It always returns true.
        /// </summary>
        public override bool CancelCinematic ( ) {
            this.doDebug = false;
            foreach (var running in this.runningActions) {
                Events.CancelAction ( running );
            }
            this.runningActions.Clear ( );
            this.breachedEntrances.Clear ( );
            this.markedPartitions.Clear ( );
            this.injuryMarkedPartitions.Clear ( );
            return true;
        }
    }
}
