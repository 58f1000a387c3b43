/*
 * World control holding a serialized item text field; its start step only runs the base class
 * start.
 */
using Dalrolin;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderItemInformationWorldControl : WorldControl
    {
        [SerializeField]
        TextMeshProUGUI itemText;

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();
        }
    }
}
