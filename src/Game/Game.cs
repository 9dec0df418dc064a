/*
 * Game-side services for the scene: a tickable timer list, a save manager that keeps one
 * PlayerJson in IDataService, a dublon wallet and other classes that subscribe to signals in their
 * constructors, plus small holders for level, station and quest state. Because subscribing happens
 * in constructors, these classes react only once the container has created them, which is why the
 * installer marks several of them NonLazy. Dublon changes go from signals through DublonWallet
 * into the shared PlayerJson, which is saved after each change and again when the application
 * quits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acme.Cloud.DataService.Interfaces;
using Containers.Controllers;
using Dublons.Signals;
using Observer.Interfaces;
using Quests;
using Quests.Signals;
using Save.Models;
using Statistics.Signals;
using Survival;
using Survival.Models;
using Survival.Signals;
using Things.Models;
using UnityEngine;
using Zenject;
using DefaultNamespace.Survival.StopTraining;

namespace Survival
{
    /// <summary>
    /// Counts down registered timers each frame and fires EndGameTimer with a timer's id once it
    /// runs out; ids start at 1 and are never reused.
    /// </summary>
    public class GameTimer : ITickable
    {
        private class Timer
        {
            public int Id;
            public float Left;
            /// <summary>
            /// Quest timers keep counting while IsPause is set; all other timers stop.
            /// </summary>
            public bool IsQuest;
        }

        private readonly EndGameTimer _endGameTimer;
        private readonly List<Timer> _timers = new List<Timer>();
        private int _nextId;

        public GameTimer(EndGameTimer endGameTimer)
        {
            _endGameTimer = endGameTimer;
        }

        public bool IsPause { get; set; }

        /// <summary>
        /// Returns the new id. A timer started with seconds &lt;= 0 fires on the next Tick.
        /// </summary>
        public int StartWithoutSave(float seconds, bool isTimerQuest = false, bool isSave = false)
        {
            _timers.Add(new Timer { Id = ++_nextId, Left = seconds, IsQuest = isTimerQuest });
            return _nextId;
        }

        public void Tick()
        {
            // ToArray takes a snapshot, so removing timers inside the loop is allowed, and a timer
            // started by a listener is not ticked until the next frame.
            foreach (var timer in _timers.Where(t => t.IsQuest || !IsPause).ToArray())
            {
                // At 30 frames per second, a 1-second timer fires after about 30 ticks.
                timer.Left -= Time.deltaTime;
                if (timer.Left > 0) continue;
                // The timer is removed before Fire, so a listener that checks the list no longer
                // sees it.
                _timers.Remove(timer);
                _endGameTimer.Fire(timer.Id);
            }
        }
    }
}

namespace Survival.Controllers
{
    public class StationManager
    {
        public StationInstance Current { get; set; }
    }

    public class LevelUpManager
    {
        public int Level { get; private set; }

        /// <summary>
        /// The log shows level + 1, so a stored 0 prints as level 1.
        /// </summary>
        public void LevelUp(int level, bool show = true)
        {
            Level = level;
            if (show) Debug.Log($"[LevelUp] level {level + 1}");
        }
    }

    public class Movement : MonoBehaviour
    {
    }
}

namespace Survival.Drawers
{
    public class FishingDrawer : MonoBehaviour
    {
    }
}

namespace Save.Models
{
    [Serializable]
    public class PlayerJson
    {
        public int Level;
        public float CurrentExpirience;
        public int Dublon;
        public List<string> RecipeUids = new List<string>();
        public List<long> RecipeTimers = new List<long>();
    }
}

namespace Save
{
    public class SaveGameManager
    {
        /// <summary>
        /// Key under which the PlayerJson is stored in the data service.
        /// </summary>
        private const string PLAYER_SAVE = "player";

        public static bool SandboxEnabled;

        private readonly IDataService _dataService;
        private readonly PlayerJson _player;

        /// <summary>
        /// Loads the player once and subscribes Save to Application.quitting, so the current state
        /// is written when the application quits.
        /// </summary>
        public SaveGameManager(IDataService dataService)
        {
            _dataService = dataService;
            // A new PlayerJson is used when nothing is stored yet, such as on a first launch.
            _player = dataService.GetObject<PlayerJson>(PLAYER_SAVE) ?? new PlayerJson();
            Application.quitting += Save;
        }

        /// <summary>
        /// Returns the same instance every time, so changes made through it are exactly what Save
        /// writes.
        /// </summary>
        public PlayerJson GetPlayer()
        {
            return _player;
        }

        /// <summary>
        /// Writes the object into the service and then persists the service.
        /// </summary>
        public void Save()
        {
            _dataService.SetObject(PLAYER_SAVE, _player);
            _dataService.Save();
        }
    }

    /// <summary>
    /// Passes calls through to SaveGameManager, so every caller shares one PlayerJson.
    /// </summary>
    public class PlayerManager
    {
        private readonly SaveGameManager _save;

        public PlayerManager(SaveGameManager save)
        {
            _save = save;
        }

        public PlayerJson GetPlayerJson()
        {
            return _save.GetPlayer();
        }

        public void Save()
        {
            _save.Save();
        }
    }
}

namespace Dublons.Signals
{
    public class DublonSubtract : SignalBase<Action<int, Action, Action, string>>
    {
        public void Fire(int amount, Action onEnough, Action onNotEnough = null, string placement = null)
        {
            Invoke(l => l(amount, onEnough, onNotEnough, placement));
        }
    }

    /// <summary>
    /// onEnough receives a callback that performs the real subtraction, so the caller decides when
    /// the charge happens.
    /// </summary>
    public class DublonDelayedSubtract : SignalBase<Action<int, Action<Action>, Action, string>>
    {
        public void Fire(int amount, Action<Action> onEnough, Action onNext, string placement = null)
        {
            Invoke(l => l(amount, onEnough, onNext, placement));
        }
    }

    public class DublonAdd : Signal<int, string>
    {
    }

    public class DublonSignals
    {
        public readonly DublonSubtract DublonSubtract;
        public readonly DublonDelayedSubtract DublonDelayedSubtract;
        public readonly DublonAdd DublonAdd;

        public DublonSignals(DublonSubtract dublonSubtract, DublonDelayedSubtract dublonDelayedSubtract, DublonAdd dublonAdd)
        {
            DublonSubtract = dublonSubtract;
            DublonDelayedSubtract = dublonDelayedSubtract;
            DublonAdd = dublonAdd;
        }
    }

    public class DublonWallet
    {
        private readonly Save.PlayerManager _playerManager;

        /// <summary>
        /// Subscribes in the constructor, so the wallet must be created before any dublon signal
        /// fires.
        /// </summary>
        public DublonWallet(Save.PlayerManager playerManager, DublonSignals signals)
        {
            _playerManager = playerManager;
            signals.DublonSubtract.Listen(OnSubtract);
            signals.DublonDelayedSubtract.Listen(OnDelayedSubtract);
            signals.DublonAdd.Listen(OnAdd);
        }

        /// <summary>
        /// Fetched on each use; it is always the single PlayerJson from SaveGameManager.
        /// </summary>
        private PlayerJson Player => _playerManager.GetPlayerJson();

        /// <summary>
        /// An equal balance is enough: 10 dublons with amount 10 leaves 0. When the balance is
        /// short, only onNotEnough runs and nothing is saved.
        /// </summary>
        private void OnSubtract(int amount, Action onEnough, Action onNotEnough, string placement)
        {
            if (Player.Dublon < amount)
            {
                onNotEnough?.Invoke();
                return;
            }
            OnAdd(-amount, placement);
            onEnough?.Invoke();
        }

        /// <summary>
        /// The balance is checked now and again when the callback runs, since it can change in
        /// between. If it is short now, nothing is called, not even onNext; if it is short later,
        /// OnSubtract runs with a null onNotEnough and does nothing.
        /// </summary>
        private void OnDelayedSubtract(int amount, Action<Action> onEnough, Action onNext, string placement)
        {
            if (Player.Dublon < amount) return;
            onEnough(() => OnSubtract(amount, onNext, null, placement));
        }

        /// <summary>
        /// A negative amount subtracts. Every change is saved at once.
        /// </summary>
        private void OnAdd(int amount, string placement)
        {
            Player.Dublon += amount;
            _playerManager.Save();
        }
    }
}

namespace Statistics
{
    public class StatisticsManager
    {
        public StatisticsManager(StatisticsInc statisticsInc, IDataService dataService)
        {
            // A missing key counts as 0, so the first fire for a key stores 1.
            statisticsInc.Listen(key => dataService.SetInt(key, (dataService.Has(key) ? dataService.GetInt(key) : 0) + 1));
        }
    }
}

namespace ItemsPurchase
{
    public class ItemsPurchaseManager
    {
        public class IngredientData
        {
            public Ingredient[] Ingredients;
            public Action OnEnough;
            public string Placement;
        }

        private readonly StackContainer _container;

        public ItemsPurchaseManager(StackContainer container, ItemsPurchase.Signals.TryRemoveItems tryRemoveItems)
        {
            _container = container;
            tryRemoveItems.Listen(OnTryRemove);
        }

        private void OnTryRemove(IngredientData data)
        {
            // OnEnough runs only when every ingredient's count reaches its amount; an empty
            // ingredient array passes All and also runs it.
            if (data.Ingredients.All(i => _container.Count(i.Thing) >= i.Amount)) data.OnEnough();
        }
    }
}

namespace Observer.Interfaces
{
    public interface IObserverLite<T>
    {
        event Action<T> Update;
        void Set(T value);
    }
}

namespace Observer
{
    public class ObserverManager
    {
        private class ObserverLite<T> : IObserverLite<T>
        {
            public event Action<T> Update;

            public void Set(T value)
            {
                // No value is stored, so a listener added after Set does not see earlier values.
                Update?.Invoke(value);
            }
        }

        private readonly Dictionary<string, object> _observers = new Dictionary<string, object>();

        public IObserverLite<T> GetObserver<T>(string key)
        {
            // One observer per key, created on the first request; asking for an existing key with
            // a different T throws InvalidCastException at the cast.
            if (!_observers.TryGetValue(key, out var observer)) _observers[key] = observer = new ObserverLite<T>();
            return (IObserverLite<T>)observer;
        }
    }
}

namespace Quests
{
    public class Quest
    {
        public string Uid;
    }

    public static class EventQuestStarter
    {
        public static bool TutorialDone;
    }

    public class QuestManager
    {
        public static string TutorialStation = "Workbench";

        private readonly Observer.ObserverManager _observers;
        private readonly StopTrainingManager _stopTraining;

        public QuestManager(QuestStepStart questStepStart, Observer.ObserverManager observers, StopTrainingManager stopTraining)
        {
            _observers = observers;
            _stopTraining = stopTraining;
            questStepStart.Listen(OnQuestStart);
        }

        /// <summary>
        /// First publishes the uid on the "QuestStartUid" observer, then starts stop-training with
        /// a Quest that carries only the uid.
        /// </summary>
        private void OnQuestStart(string uid, int step)
        {
            _observers.GetObserver<string>("QuestStartUid").Set(uid);
            _stopTraining.Start(new Quest { Uid = uid });
        }
    }
}
