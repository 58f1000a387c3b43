/*
 * Exposes the VirtualScreenWorldControl on this object, falling back to GetComponent when the
 * cached field is null.
 */
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Cinematics
{
  public class CinematicLocationMapWorldControl : WorldControl
  {
    [CacheComponent]
    private VirtualScreenWorldControl virtualScreen;

    public VirtualScreenWorldControl VirtualScreen
    {
      get
      {
        if (virtualScreen == null)
        {
          virtualScreen = GetComponent<VirtualScreenWorldControl>();
        }
        return virtualScreen;
      }
    }
  }
}
