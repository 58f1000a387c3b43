/*
 * GameObject helpers for parenting, collecting descendants with an optional filter, swapping a
 * component for a fresh instance, and finding the first component castable to a class or interface
 * type. GetInterfaceComponent reuses one static list, so calls running on several threads at once
 * would share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using UnityEngine;

public static class GameObjectExtensions
{
    public static void AttachChild(this GameObject parent, GameObject child) {
        child.transform.parent = parent.transform;
    }

    public static GameObject[] GetChildren(this GameObject parent) {
        return parent.GetChildren(null);
    }

    /// <summary>
    /// The parent's own Transform is among the components found, so the parent itself can be in the
    /// result. The unfiltered path uses Unity's default, which skips inactive objects, while the
    /// filtered path passes true and includes them.
    /// </summary>
    public static GameObject[] GetChildren(this GameObject parent, Func<GameObject, bool> predicate) {
        if(predicate == null) {
            return parent.GetComponentsInChildren<Transform>().Select(x => x.gameObject).ToArray();
        }

        using(var members = PooledList<Transform>.GetFreeCollection(parent.transform.childCount)) {
            using(var processedMembers = PooledList<GameObject>.GetFreeCollection(parent.transform.childCount)) {
                parent.GetComponentsInChildren(true, members);
                for(var i = 0; i < members.Count; i++) {
                    // Entries that compare equal to null, such as destroyed objects, are skipped.
                    if(members[i] == null)
                        continue;

                    var member = members[i].gameObject;
                    if(predicate(member))
                        processedMembers.Add(member);
                }

                // The array is produced inside the using blocks, before the pooled lists are
                // disposed.
                return processedMembers.ToArray();
            }
        }
    }

    /// <summary>
    /// With no existing T nothing is added and null is returned; otherwise the old component goes
    /// through SmartDestroy before a new T is added.
    /// </summary>
    public static T ResetComponent<T>(this GameObject obj) where T : Component {
        var c = obj.GetComponent<T>();
        if(c == null)
            return default(T);
        
        MonoBehaviourBase.SmartDestroy(c, false);
        return obj.AddComponent<T>();
    }

    private readonly static List<Component> sharedComponentList = new List<Component>();

    public static T GetInterfaceComponent<T>(this GameObject obj) where T : class {
        sharedComponentList.Clear();
        obj.GetComponents(sharedComponentList);
        // The first component in the order Unity lists them that casts to T is returned.
        for(int i = 0; i < sharedComponentList.Count; i++) {
            var cur = sharedComponentList[i] as T;
            if(cur != null)
                return cur;
        }

        return null;
    }
}
