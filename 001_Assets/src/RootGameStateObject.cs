/*
 * Memberless marker attribute that can be applied only to fields.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class RootGameStateObject : Attribute {
}
