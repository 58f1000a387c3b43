/*
 * Exposes static calls that pass a map of option labels to actions, or a hide request, to the
 * shared Instance from the ContextMenu base.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
    using System;
    using System.Collections.Generic;

    public class GenericContextMenu : ContextMenu<GenericContextMenu>
    {
        public static void Show(Dictionary<String, Action> options)
        {
            Instance.ShowContextMenu(options);
        }

        public static void Hide()
        {
            Instance.HideContextMenu();
        }
    }
}
