/*
 * Holds the Pronouns object whose table BaseDataLoader fills.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Managers.TextHelpers
{
    public class TextManager
    {
        public Pronouns Pronouns = new Pronouns();
    }    
}
