/*
 * Runs player commands and keeps their history. Each public Change or Add method checks the target
 * order's IsAvailable, wraps its arguments in a matching Command subclass and passes it to
 * Execute. Execute checks the command's own IsAvailable and runs it against the stored
 * PlayerController. It then stamps the command with game-world time, appends it to the history and
 * broadcasts it, so listeners receive the latest command after each successful execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using static Assets.Scripts.WorldData.Orders.Ambush;
using static Assets.Scripts.WorldData.Orders.Clean;
using static Assets.Scripts.WorldData.Orders.Cook;
using static Assets.Scripts.WorldData.Orders.Distract;
using Assets.Scripts.WorldData.Orders.Missions;
using static Assets.Scripts.WorldData.Orders.Modify;
using static Assets.Scripts.WorldData.Orders.Snipe;
using static Assets.Scripts.WorldData.Orders.Spot;
using static Assets.Scripts.WorldData.Orders.TrapOrder;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class CommandData : IWorldBroadcaster<Command>
    {
        /// <summary>
        /// Set once in the constructor and passed to every command's Execute.
        /// </summary>
        private readonly PlayerController _controller;

        public BroadcastRegister.ListenerData<Command> Listeners { get; private set; }


        /// <summary>
        /// Returns null while no command has run yet, because the history starts empty.
        /// </summary>
        public Command LastCommand
        {
            get { return _commandHistory.LastOrDefault(); }
        }

        /// <summary>
        /// Gains one entry for each successful Execute call and is never trimmed here.
        /// </summary>
        private readonly List<Command> _commandHistory = new List<Command>();


        public CommandData(PlayerController controller)
        {
            _controller = controller;
            // The listener data is built with this instance as its broadcaster, so Send, Clear and
            // Unsubscribe below act on this object's subscribers.
            Listeners = new BroadcastRegister.ListenerData<Command>(this);
        }


        /// <summary>
        /// Steps run in a fixed order: availability check, command.Execute, timestamp, history
        /// append, broadcast. If the check fails or command.Execute throws, the command is neither
        /// recorded nor broadcast. The append has to come before Broadcast, because Broadcast sends
        /// LastCommand, which reads the end of the history.
        /// </summary>
        public void Execute(Command command)
        {
            // Make sure this command is available first. 
            if (!command.IsAvailable())
            {
                throw new Exception("Can't execute command " + command.GetType() + ": not available");
            }

            command.Execute(_controller);
            // The timestamp is taken after the command has run, so it holds GameWorldTime as read
            // after the command's own effects.
            command.Timestamp = TimeManager.GameWorldTime;
            _commandHistory.Add(command);

            // Send result
            Broadcast();
        }


        /// <summary>
        /// Returns true whenever it returns at all; an exception from Execute propagates instead.
        /// </summary>
        public bool EndTurn()
        {
            Execute(new EndTurn());
            return true;
        }


        /// <summary>
        /// Returns false without building a command when the order reports itself unavailable. Even
        /// when the order is available, the AdjustOrderAgents constructor can still throw if any
        /// listed agent is away from the order's location.
        /// </summary>
        public bool AddRemoveOrderAgents(Order order, IEnumerable<AgentWorldData> toAdd, IEnumerable<AgentWorldData> toRemove)
        {
            if (order.IsAvailable())
            {
                Execute(new AdjustOrderAgents(order, toAdd, toRemove));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a command that removes every agent in order.Assigned and adds none, so all of
        /// those agents must be at the order's location or the constructor throws.
        /// </summary>
        public bool AddRemoveOrderAgents(Order order, bool clearAll)
        {
            if (order.IsAvailable())
            {
                Execute(new AdjustOrderAgents(order, null, order.Assigned));
                return true;
            }

            return false;
        }


        /// <summary>
        /// Like the other Change methods, this tests order.IsAvailable first and returns false with
        /// no command run; Execute then tests the command's own IsAvailable.
        /// </summary>
        public bool ChangeSearchPriority(Order order, Assets.Scripts.WorldData.Orders.Search.Priorities priority)
        {
            if (order.IsAvailable())
            {
                Execute(new SetSearchPriority(order, priority));
                return true;
            }

            return false;
        }


        public bool ChangeIntensity(Order order, Intensities intensity)
        {
            if (order.IsAvailable())
            {
                Execute(new SetIntensity(order, intensity));
                return true;
            }

            return false;
        }


        public bool ChangeSpotDirection(Order order, SpotOptions option)
        {
            if (order.IsAvailable())
            {
                Execute(new SetSpotFocus(order, option));
                return true;
            }

            return false;
        }


        public bool ChangeTrapOptions(Order order, Directions dir, TrapSettings setting)
        {
            if (order.IsAvailable())
            {
                Execute(new SetTrapOption(order, dir, setting));
                return true;
            }

            return false;
        }


        public bool ChangeModifyOption(Order order, ModifyOptions option)
        {
            if (order.IsAvailable())
            {
                Execute(new SetModifyOption(order, option));
                return true;
            }

            return false;
        }

        public bool ChangePatrolOptions(Order order, Mission.RiskAversions option)
        {
            if (order.IsAvailable())
            {
                Execute(new SetPatrolOption(order, option));
                return true;
            }

            return false;
        }


        public bool ChangeSnipeDirection(Order order, SnipeOptions option)
        {
            if (order.IsAvailable())
            {
                Execute(new SetSnipeDirection(order, option));
                return true;
            }

            return false;
        }


        public bool ChangeAmbushOption(Order order, Directions ambushDirection, AmbushTargets targetType)
        {
            if (order.IsAvailable())
            {
                Execute(new SetAmbushOption(order, ambushDirection, targetType));
                return true;
            }

            return false;
        }

        public bool ChangeEntrancePriorities(Order order, Assets.Scripts.WorldData.Orders.Barricade.Priorities priority)
        {
            if (order.IsAvailable())
            {
                Execute(new SetEntrancePreference(order, priority));
                return true;
            }

            return false;
        }


        public bool ChangeTreatmentPriorities(Order order, AgentWorldData agent)
        {
            if (order.IsAvailable())
            {
                Execute(new SetTreatmentPreference(order, agent));
                return true;
            }

            return false;
        }

        public bool ChangeCleanPriority(Order o, CleaningPriorities priority)
        {
            if (o.IsAvailable())
            {
                Execute(new SetCleanPriority(o, priority));
                return true;
            }

            return false;
        }

        public bool ChangeFoodPriority(Order o, Menu menu)
        {
            if (o.IsAvailable())
            {
                Execute(new SetFoodPriority(o, menu));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the Change methods, this skips the order's IsAvailable check and returns true
        /// unless Execute throws.
        /// </summary>
        public bool ForceEndOrder(Order order)
        {
            Execute(new ForceCloseOrder(order));
            return true;
        }


        #region Broadcasting

        /// <summary>
        /// Sends LastCommand to the listeners. Execute calls this after the history append; a call
        /// made before any command has run sends null.
        /// </summary>
        public void Broadcast()
        {
            Listeners.Send(LastCommand);
        }

        public void ClearListeners()
        {
            Listeners.Clear();
        }

        public void UnsubscribeListener(IWorldListener listener)
        {
            Listeners.Unsubscribe(listener);
        }

        #endregion
    }
}
