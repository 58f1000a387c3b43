// The manual from the main menu: its button opens it on the first section, the contents' second
// entry turns to that section, Close shuts it and the menu comes back.
using System;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;

/// <summary>
/// Opens the manual from the main menu, turns to the second contents entry, then clicks the last
/// visible contents entry and reports whether the manual's canvas has left the hierarchy before
/// quitting. Update takes one step per frame, and only once transitions have finished and any wait
/// has run out.
/// </summary>
public class ManualJob : MonoBehaviour
{
    private int step;
    private float wait;

    private static object Field(string name)
    {
        // Reads a private instance field of ManualManager by name, so a renamed field breaks every
        // step.
        return typeof(ManualManager).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ManualManager.Instance);
    }

    private static void Click(TextMeshProUGUI element)
    {
        // The press goes straight to the button's OnMouseButtonDown handler, with the element as
        // pointerEnter.
        element.GetComponent<UIButton>().OnMouseButtonDown.Invoke(new PointerEventData(null) { pointerEnter = element.gameObject, button = PointerEventData.InputButton.Left });
    }

    private void Update()
    {
        // wait starts at zero, so step 0 runs at once; a step that sets it to 1 holds the next
        // step back about a second.
        if (TransitionManager.AreTransitionsRunning || (wait -= Time.deltaTime) > 0f)
            return;
        var toc = (System.Collections.Generic.List<TextMeshProUGUI>)Field("tocElements");
        var title = (TextMeshProUGUI)Field("sectionTitle");
        // step is raised as it is read, so each case runs once.
        switch (step++)
        {
            case 0:
                MainMenuManager.Instance.OnManualClick();
                break;
            case 1:
                Console.WriteLine("Manual open: " + ((CanvasGroup)Field("mainCanvasGroup")).gameObject.activeInHierarchy + ", section '" + title.text + "', contents: " + string.Join(" | ", toc.FindAll(t => t.gameObject.activeSelf).ConvertAll(t => t.text)));
                // Needs at least two contents entries.
                Click(toc[1]);
                wait = 1f;
                break;
            case 2:
                Console.WriteLine("Manual section: '" + title.text + "': " + ((TextMeshProUGUI)Field("sectionText")).text);
                Click(toc.FindLast(t => t.gameObject.activeSelf));
                wait = 1f;
                break;
            default:
                Console.WriteLine("Manual closed: " + !((CanvasGroup)Field("mainCanvasGroup")).gameObject.activeInHierarchy + "; state " + GameStateManager.GetActiveGameState());
                Application.Quit();
                enabled = false;
                break;
        }
    }
}
