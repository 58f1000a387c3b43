/*
 * Concrete UserInterfaceObject subclass that adds only an empty public constructor.
 */
using Dalrolin.Unity.UserInterface;
using UnityEngine;

public class GenericUserInterfaceObject : UserInterfaceObject
{

    public GenericUserInterfaceObject()
    {
    }
}
