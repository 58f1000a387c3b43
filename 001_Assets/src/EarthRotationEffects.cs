/*
 * Turns this object to a random heading about its vertical axis on start, then, once a second,
 * turns it further by 32 degrees times the last frame's delta time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalrolin.Unity;

public class EarthRotationEffects : MonoBehaviourBase
{
    [SerializeField]
    GameObject globe;

    [SerializeField]
    GameObject clouds;

    void Start()
    {
        transform.Rotate(0f, Random.Range(0f, 360f), 0f);

        StartSelfEnablingCoroutine( RotateEarth() );
    }

    IEnumerator RotateEarth()
    {
        var wfs = new WaitForSeconds(1f);

        while (true)
        {
            transform.Rotate(0f, 32f * Time.deltaTime, 0f);

            yield return wfs;
        }
    }
}
