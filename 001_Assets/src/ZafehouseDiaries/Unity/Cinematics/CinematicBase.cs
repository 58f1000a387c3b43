/*
 * Base component for cinematic scenes. Subclasses override the initialise, run, cancel and debug
 * hooks, and all of them share one cached CinematicDirector.
 */
using System.Collections;
using Dalrolin;
using Dalrolin.Unity;
using UnityEngine;
using ZafehouseDiaries.Unity.Directors;

namespace ZafehouseDiaries.Unity.Cinematics
{
  public class CinematicBase : MonoBehaviourBase
  {
    public enum CinematicTypes
    {
      Undefined = 0, 
      Breach = 1,
      Defend = 2,
      Dilemma = 3,
      ShelfItem = 4,
    }

    /// <summary>
    /// Static, so one director lookup serves every cinematic and is repeated only while the cache
    /// is null.
    /// </summary>
    private static CinematicDirector cinematicDirectorInstance;
    
    [SerializeField]
    private CinematicTypes cinematicType;

    private bool initialised;

    protected static CinematicDirector Director
    {
      get
      {
        if (cinematicDirectorInstance == null)
        {
          cinematicDirectorInstance = Singleton<CinematicDirector>.Instance;
        }
        return cinematicDirectorInstance;
      }
    }
    
    public CinematicTypes CinematicType => cinematicType;

    /// <summary>
    /// Runs OnInitialisation at most once per instance, and later calls return straight away.
    /// </summary>
    public void InitialiseCinematic()
    {
      if (initialised)
      {
        return;
      }
      OnInitialisation();
      initialised = true;
    }

    /// <summary>
    /// Set by the caller before RunCinematic; BreachCinematic reads it as an EntryCinematic.
    /// </summary>
    public CinematicDirector.ICinematicSource CinematicSource { get; set; }

    protected virtual void OnInitialisation()
    {
      
    }

    /// <summary>
    /// The default plays nothing and ends on its first step.
    /// </summary>
    public virtual IEnumerator RunCinematic()
    {
      yield break;
    }

    public virtual bool CancelCinematic()
    {
      return true;
    }

    public virtual void ConfigureForDebug()
    {
    }
  }
}
