/*
 * Pools zombies that walk in a straight line between two template positions. All state is static,
 * so every CinematicZombie shares one pool. The first instance to run Start hands its left and
 * right children over as templates and hides them. Spawning reuses a pooled zombie or clones the
 * left template, tweens it to the other template's position over 10 to 12 s, and returns it to the
 * pool when the tween completes or when all zombies are cleaned up.
 */
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Cinematics
{
  public class CinematicZombie : MonoBehaviourBase
  {
    [SerializeField]
    private CinematicZombie leftZombie;

    [SerializeField]
    private CinematicZombie rightZombie;

    [CacheComponent]
    private Animation zombieAnimator;

    private static Stack<CinematicZombie> availableZombies = new Stack<CinematicZombie>();
    private static HashSet<CinematicZombie> activeZombies = new HashSet<CinematicZombie>();

    private static CinematicZombie leftZombieInstance;
    private static CinematicZombie rightZombieInstance;
    
    /// <summary>
    /// Cloned zombies run Start too, and this flag keeps them from replacing the templates.
    /// </summary>
    private static bool initialised;

    private Tween movementTween;

    private void Start()
    {
      Initialise(this);
    }

    private static void Initialise(CinematicZombie baseZombie)
    {
      if (initialised)
      {
        return;
      }
      
      leftZombieInstance = baseZombie.leftZombie;
      rightZombieInstance = baseZombie.rightZombie;
      
      // The templates only mark start and end points, so they are hidden and never walk.
      leftZombieInstance.gameObject.Deactivate();
      rightZombieInstance.gameObject.Deactivate();
      
      initialised = true;
    }

    /// <summary>
    /// Pops a pooled zombie if one is free, or clones the left template under the same parent.
    /// Initialise must have run first.
    /// </summary>
    private static CinematicZombie GetFreeZombie()
    {
      if (availableZombies.Count > 0)
      {
        return availableZombies.Pop();
      }
      var zombie = Instantiate(leftZombieInstance);
      zombie.transform.parent = leftZombieInstance.transform.parent;
      return zombie;
    }
    
    public static void SpawnLeftZombie()
    {
      var zombie = GetFreeZombie();
      zombie.transform.position = leftZombieInstance.transform.position;
      zombie.transform.rotation = leftZombieInstance.transform.rotation;
      zombie.gameObject.Activate();
      zombie.movementTween = zombie.transform
                                   .DOMove(rightZombieInstance.transform.position, Rng.Range(10.0f, 12.0f))
                                   .SetEase(Ease.Linear)
                                   .OnComplete(() =>
                                   {
                                     zombie.CleanUp();
                                   });

      // Starting each zombie's animation at a random time keeps the zombies out of step with one
      // another.
      const string anim = "Take 001";
      var state = zombie.zombieAnimator[anim];
      state.speed = 0.66f;
      state.time = Rng.Range(0.0f, state.length);
      activeZombies.Add(zombie);
    }
    
    /// <summary>
    /// Mirror of SpawnLeftZombie: starts at the right template and walks to the left one.
    /// </summary>
    public static void SpawnRightZombie()
    {
      var zombie = GetFreeZombie();
      zombie.transform.position = rightZombieInstance.transform.position;
      zombie.transform.rotation = rightZombieInstance.transform.rotation;
      zombie.gameObject.Activate();
      zombie.movementTween = zombie.transform
                                   .DOMove(leftZombieInstance.transform.position, Rng.Range(10.0f, 12.0f))
                                   .SetEase(Ease.Linear)
                                   .OnComplete(() =>
                                   {
                                     zombie.CleanUp();
                                   });

      const string anim = "Take 001";
      var state = zombie.zombieAnimator[anim];
      state.speed = 0.66f;
      state.time = Rng.Range(0.0f, state.length);
      activeZombies.Add(zombie);
    }

    public static void CleanUpAllZombies()
    {
      // CleanUp removes each zombie from activeZombies, so the loop runs over a pooled copy.
      // Changing the set while enumerating it would throw.
      using (var zombies = activeZombies.ToPooledList())
      {
        foreach (var zombie in zombies)
        {
          zombie.CleanUp();
        }
      }
    }

    /// <summary>
    /// Stops the movement tween, hides the zombie and moves it from the active set back onto the
    /// free stack for reuse.
    /// </summary>
    private void CleanUp()
    {
      TweenUtilities.NullTween(ref movementTween);
      gameObject.Deactivate();
      activeZombies.Remove(this);
      availableZombies.Push(this);
    }
  }
}
