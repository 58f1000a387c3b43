// The tutorial in play. With the tutorial on (as a new user has it), the messages that open a Safe
// as houses game are read in the order they come and each is clicked away; then the game is
// abandoned from the pause menu and the tutorial is ticked off on the new game's scenario
// selection, which the user data keeps. With it off, the map is watched for a while and no
// message comes.
using System;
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
    private enum Steps { Start, Reading, Pausing, Abandoning, Confirming, MainMenu, ScenarioSelection, Watching }

    private Steps step;
    private int frames, messages;
    private string shown;

    private void Update()
    {
        var state = GameStateManager.GetActiveGameState();
        var settled = !TransitionManager.AreTransitionsRunning && !WorldCamera.IsFading;
        frames++;
        switch (step)
        {
            case Steps.Start:
                Console.WriteLine("Tutorial " + TutorialDirector.IsTutorialEnabled + " in " + DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label);
                step = TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Disabled ? Steps.Watching : Steps.Reading;
                frames = 0;
                break;
            case Steps.Reading:
                // Each message is read once it is on the screen, then clicked away (a right click,
                // which draws no lasso on the map); the next may follow at once or a moment later.
                if (TutorialDirector.IsTutorialMessageVisible)
                {
                    var title = JobSteps.Text(TutorialDirector.Instance, "messageTitle");
                    if (title != shown)
                    {
                        shown = title;
                        messages++;
                        Console.WriteLine("Tutorial message " + messages + ": " + title + " - " + JobSteps.Text(TutorialDirector.Instance, "messageText").Split('\n')[0]);
                    }
                    EngineHost.Press(KeyCode.Mouse1);
                    frames = 0;
                }
                else if (frames > 180)
                {
                    Console.WriteLine("Tutorial messages read and dismissed: " + messages);
                    step = Steps.Pausing;
                }
                break;
            case Steps.Pausing:
                if (MainMenuManager.TryShowGameInProgressMenu())
                    step = Steps.Abandoning;
                break;
            case Steps.Abandoning:
                if (state is MainMenuGameState && settled)
                {
                    MainMenuManager.Instance.OnAbandonGameClick();
                    step = Steps.Confirming;
                }
                break;
            case Steps.Confirming:
                if (settled)
                {
                    MainMenuManager.Instance.OnConfirmationYesMouseDown(JobSteps.LeftClick());
                    step = Steps.MainMenu;
                }
                break;
            case Steps.MainMenu:
                if (state is MainMenuGameState && !DomainGameEntity.IsDomainLoaded && settled && !UserInterfaceManager.IsKeyOverrideProcessingDelayed)
                {
                    MainMenuManager.Instance.OnNewGameClick();
                    step = Steps.ScenarioSelection;
                }
                break;
            case Steps.ScenarioSelection:
                if (settled)
                {
                    MainMenuManager.Instance.OnDisableTutorialCheckboxMouseDown(JobSteps.LeftClick());
                    Console.WriteLine("Tutorial ticked off on the scenario selection: " + TutorialDirector.IsTutorialEnabled);
                    Application.Quit();
                }
                break;
            case Steps.Watching:
                if (TutorialDirector.IsTutorialMessageVisible)
                    messages++;
                if (frames > 600)
                {
                    Console.WriteLine("Frames with a tutorial message while the tutorial is off: " + messages);
                    Application.Quit();
                }
                break;
        }
    }
}
