/*
 * Declares the game's signals as empty subclasses of the generic Signal classes, so each one is a
 * distinct type that the container binds and injects as its own singleton. This keeps signals with
 * the same argument types apart: AddExpirience and RecipeStudyInProgress both take one argument
 * but never share listeners.
 */
using System;
using Acme.Gui.Controllers;
using Containers.Controllers;
using Containers.Models;
using Survival.Models;
using Things.Models;

namespace Survival.Signals
{
    public enum EventMessageType
    {
        Timer
    }

    public class AddExpirience : Signal<int>
    {
    }

    public class AddItem : Signal<string, int>
    {
    }

    public class AddItemGroup : Signal<InventoryObserver.Data>
    {
    }

    public class InventoryNext : Signal
    {
    }

    public class BackpackClose : Signal
    {
    }

    public class ScreenStateChange : Signal<ScreenState>
    {
    }

    public class OnBackFull : Signal
    {
        /// <summary>
        /// Subscribes CloseAll of the injected WindowsController at construction, so every Fire
        /// calls it.
        /// </summary>
        public OnBackFull(WindowsController windows)
        {
            Listen(windows.CloseAll);
        }
    }

    public class FindConstructionPlace : Signal<string>
    {
    }

    public class CraftBuilding : Signal<Cell, Action, Action>
    {
    }

    public class RecipeSelect : Signal<Recipe>
    {
    }

    public class RecipeStudyInProgress : Signal<bool>
    {
    }

    public class PutInPlayer : Signal
    {
    }

    public class EventMessage : Signal<string, EventMessageType>
    {
    }
}

namespace Survival
{
    /// <summary>
    /// GameTimer fires this with the id of the timer that ran out.
    /// </summary>
    public class EndGameTimer : Signals.Signal<int>
    {
    }
}

namespace Quests.Signals
{
    public class QuestStepStart : Survival.Signals.Signal<string, int>
    {
    }

    public class QuestSignals
    {
        /// <summary>
        /// Holds the same QuestStepStart singleton that QuestManager listens to, so firing through
        /// it reaches QuestManager.
        /// </summary>
        public readonly QuestStepStart QuestStepStart;

        public QuestSignals(QuestStepStart questStepStart)
        {
            QuestStepStart = questStepStart;
        }
    }
}

namespace Statistics.Signals
{
    public class StatisticsInc : Survival.Signals.Signal<string>
    {
    }
}

namespace ItemsPurchase.Signals
{
    public class TryRemoveItems : Survival.Signals.Signal<ItemsPurchaseManager.IngredientData>
    {
    }
}

namespace InteractableInterface.Signals
{
    public class UpdateInterfaceTree : Survival.Signals.Signal
    {
    }
}

namespace Construct.Replace.Signals
{
    /// <summary>
    /// These two signals are created here, not injected, so they are shared only through this
    /// ReplaceSignals instance.
    /// </summary>
    public class ReplaceSignals
    {
        public readonly Survival.Signals.Signal ResetReplace = new Survival.Signals.Signal();
        public readonly Survival.Signals.Signal CraftBuilding = new Survival.Signals.Signal();
    }
}
