/*
 * World control that holds a serialized list of clickable text buttons for search priorities and a
 * list of artifact category flags; it declares no behaviour of its own.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Templates.Artifacts;
using DG.Tweening;
using DG.Tweening.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Unity.UserInterface.TMPro;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderSearchPriorityWorldControl : WorldControl
    {
        [SerializeField]
        List<ClickableTextUIControl> searchPriorityButtons;

        List<ArtifactCategory.Flags> searchPriorities;
    }
}
