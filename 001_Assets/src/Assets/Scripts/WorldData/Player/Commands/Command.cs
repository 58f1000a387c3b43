/*
 * Base class for player commands. IsAvailable defaults to false, so a subclass must override it
 * before CommandData.Execute will accept it.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public abstract class Command
    {
        public DateTime Timestamp { get; set; }

        public virtual bool IsAvailable()
        {
            return false;
        }

        public virtual void Execute(PlayerController controller)
        {
        }
    }
}
