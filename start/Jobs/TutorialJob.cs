// The tutorial in play. With the tutorial on (as a new user has it), the messages that open a Safe
// as houses game are read in the order they come and each is clicked away (a right click, which
// draws no lasso on the map); then the game is abandoned from the pause menu and the tutorial is
// ticked off on the new game's scenario selection, which the user data keeps. With it off, the map
// is watched for a while and no message comes.
using System;
using System.Collections;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;

public class TutorialJob : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Play());
    }

    /// <summary>Until no transition or fade runs.</summary>
    private static IEnumerator Settled()
    {
        while (TransitionManager.AreTransitionsRunning || WorldCamera.IsFading)
            yield return null;
    }

    private IEnumerator Play()
    {
        Console.WriteLine("Tutorial " + TutorialDirector.IsTutorialEnabled + " in " + DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label);
        var messages = 0;
        if (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Disabled)
        {
            for (var frame = 0; frame < 600; frame++)
            {
                if (TutorialDirector.IsTutorialMessageVisible)
                    messages++;
                yield return null;
            }
            Console.WriteLine("Frames with a tutorial message while the tutorial is off: " + messages);
            Application.Quit();
            yield break;
        }

        // Each message is read once it is on the screen; the next may follow at once or a moment
        // after.
        string shown = null;
        for (var quiet = 0; quiet < 180; quiet++)
        {
            if (TutorialDirector.IsTutorialMessageVisible)
            {
                var title = PlayerSteps.Text(TutorialDirector.Instance, "messageTitle");
                if (title != shown)
                {
                    shown = title;
                    Console.WriteLine("Tutorial message " + ++messages + ": " + title + " - " + PlayerSteps.Text(TutorialDirector.Instance, "messageText").Split('\n')[0]);
                }
                EngineHost.Press(KeyCode.Mouse1);
                quiet = 0;
            }
            yield return null;
        }
        Console.WriteLine("Tutorial messages read and dismissed: " + messages);

        while (!MainMenuManager.TryShowGameInProgressMenu())
            yield return null;
        yield return PlayerSteps.Until<MainMenuGameState>();
        MainMenuManager.Instance.OnAbandonGameClick();
        yield return Settled();
        MainMenuManager.Instance.OnConfirmationYesMouseDown(PlayerSteps.LeftClick(null));
        while (DomainGameEntity.IsDomainLoaded || UserInterfaceManager.IsKeyOverrideProcessingDelayed)
            yield return null;
        yield return Settled();
        MainMenuManager.Instance.OnNewGameClick();
        yield return Settled();
        MainMenuManager.Instance.OnDisableTutorialCheckboxMouseDown(PlayerSteps.LeftClick(null));
        Console.WriteLine("Tutorial ticked off on the scenario selection: " + TutorialDirector.IsTutorialEnabled);
        Application.Quit();
    }
}
