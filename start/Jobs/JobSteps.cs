// Steps the start's jobs share: a left click's pointer data for the handlers buttons are wired
// to, the text of a named label, and clicking the tutorial's messages away.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using ZafehouseDiaries.Unity.Directors;

public static class JobSteps
{
    public static PointerEventData LeftClick()
    {
        return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
    }

    /// <summary>The text of the label of that name under the owner.</summary>
    public static string Text(Component owner, string name)
    {
        return owner.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == name).text;
    }

    /// <summary>
    /// Clicks a tutorial message away (a right click, which draws no lasso on the map); true once
    /// none has been up for a second, as the next of a chain may follow a moment after the last.
    /// </summary>
    public static bool TutorialMessagesDismissed(ref int quietFrames)
    {
        if (TutorialDirector.IsTutorialMessageVisible)
        {
            EngineHost.Press(KeyCode.Mouse1);
            quietFrames = 0;
            return false;
        }
        return ++quietFrames > 60;
    }
}
