/*
 * Decides when the special-offer window and its icon button appear. The constructor subscribes to
 * quest starts and starts a 2.5-second game timer. When that timer ends, the icon button may be
 * bound, and the window opens if the show limits allow. Limits block the window in sandbox mode,
 * after a purchase, while the stored game-start count is below 1, once ten days have been
 * recorded, or when today is already recorded. BuyOffer stores the purchase and rebinds the icon
 * without the offer callback.
 */
using System;
using System.Collections.Generic;
using Acme.Cloud.DataService.Interfaces;
using Acme.Gui.Controllers;
using Acme.Gui.Signals;
using Acme.Utils;
using DefaultNamespace.NewYear;
using Installers;
using Quests;
using Quests.Signals;
using Save;
using Survival.Windows.Panels;
using UnityEngine;
using Construct.Replace.Signals;
using Adrvertise;
using Statistics;
using Survival.Islands.View;
using Survival.Islands.View.Windows.View;

namespace Survival.SpecialOfferModul
{
    public class SpecialOfferStarter
    {
        [Serializable]
        class DailyShow
        {
            public List<Date> Days = new List<Date>();

            /// <summary>
            /// Compares day and month only, so a record from the same calendar day in another year
            /// also matches.
            /// </summary>
            public bool IsTodayShow()
            {
                var now = new Date();
                return Days != null && Days.Exists(x => x.Day == now.Day && x.Month == now.Month);
            }
        }

        [Serializable]
        class Date
        {
            public int Day;
            public int Month;

            public Date()
            {
                Day = DateTime.Now.Day;
                Month = DateTime.Now.Month;
            }
        }

        public class Transitions
        {
            public readonly OpenSignal<SpecialOfferManager> SpecialOffer;
            public readonly OpenSignal<NewYearWindowManager> NewYear;
            
            public Transitions(WindowsController window)
            {
                SpecialOffer = window.Window<SpecialOfferManager>();
                NewYear = window.Window<NewYearWindowManager>();
            }
        }

        public static string GAME_STARTED_COUNT = "game.started.count";
        public static string OFFER_PURCHASED = "specialoffer.purchased";

        private const float DELAY_BEFORE_SHOW = 2.5f;
        private const int MAX_DAY_SHOW = 10;
        private const string DAILY_SAVE = "daily.specialoffer";
        private const string SHOW_SAVE = "new.year.sequence";

        private readonly GameTimer _gameTimer;
        private readonly EndGameTimer _endGameTimer;
        private readonly IDataService _dataService;
        private readonly Transitions _transitions;
        private readonly SpecialOfferIconManager _specialOfferIconManager;
        private readonly AnalyticsRaft _analyticsRaft;
        private readonly QuestStepStart _questStart;
        private readonly ReplaceSignals _replaceSignals;
        private readonly StatisticsManager _statistics;
        private int _specialOfferTimer;
        /// <summary>
        /// Starts empty and is replaced by the saved copy when CheckNeedShow loads it.
        /// </summary>
        private DailyShow _dailyShow = new DailyShow();

        public SpecialOfferStarter(GameTimer gameTimer, EndGameTimer endGameTimer, IDataService dataService, Transitions transitions,
            SpecialOfferIconManager specialOfferIconManager, AnalyticsRaft analyticsRaft,
            ReplaceSignals replaceSignals, StatisticsManager statistics, QuestStepStart questStart)
        {
            _gameTimer = gameTimer;
            _endGameTimer = endGameTimer;
            _dataService = dataService;
            _transitions = transitions;
            _specialOfferIconManager = specialOfferIconManager;
            _analyticsRaft = analyticsRaft;
            _questStart = questStart;
            _replaceSignals = replaceSignals;
            _statistics = statistics;

            _questStart.Listen(OnQuestStart);
            Run();
            
        }

        private void Run()
        {
            ShowWindow();
        }

        private void ShowWindow()
        {
            // Keeps the timer id because the end-timer signal is shared by all timers.
            _specialOfferTimer = _gameTimer.StartWithoutSave(DELAY_BEFORE_SHOW, isTimerQuest: true, isSave: false);
            _endGameTimer.Listen(EndTimerSpecialOffer);
        }

        private void EndTimerSpecialOffer(int id)
        {
            // Ignores other timers; unsubscribing makes this run once per instance.
            if (id != _specialOfferTimer) return;
            _endGameTimer.Unlisten(EndTimerSpecialOffer);
            // The button is handled before the window check, so daily limits don't hide it.
            ShowButton();
            if (!CheckNeedShow(CheckType.Window)) return;
            if(IsNewYear())
            {
                OpenNewYear();
            }
            else
            {
                OpenSpecialOffer();
            }
            // Records today so the window isn't shown again on the same day.
            SaveEventsShow();
        }

        private void OpenWindow()
        {
            if (!IsNeedOpen()) return;
            _replaceSignals.ResetReplace.Fire();
            if(IsNewYear())
            {
                _transitions.NewYear.Fire();
            }
            else
            {
                _analyticsRaft.OpenSpecialOffer();
                _transitions.SpecialOffer.Fire();
            }
        }

        private void OpenNewYear()
        {
            // No New Year window from its end date onward.
            if (DateTime.Now.Ticks >= NewYearWindowManager.EndDate().Ticks) return;
            _replaceSignals.ResetReplace.Fire();
            _transitions.NewYear.Fire();
        }

        private void OpenSpecialOffer()
        {
            if (!IsNeedOpen()) return;
            _replaceSignals.ResetReplace.Fire();
            _analyticsRaft.OpenSpecialOffer();
            _transitions.SpecialOffer.Fire();
        }

        private bool IsNewYear()
        {
            return DateTime.Now.Ticks < NewYearWindowManager.EndDate().Ticks && false;
        }

        private bool IsNeedOpen()
        {
            // The window is skipped while the game timer is paused or while a swim-island window
            // or shading overlay is active. Both lookups scan the scene on every call.
            var swimIslandWindow = GameObject.FindObjectOfType<SwimIslandWindow>();
            var shading = GameObject.FindObjectOfType<Shading>();
            var enabled = _gameTimer.IsPause || (swimIslandWindow != null && swimIslandWindow.isActiveAndEnabled) || (shading != null && shading.isActiveAndEnabled);
            return !enabled;
        }

        private bool CheckNeedShow(CheckType checkType)
        {
            if (SaveGameManager.SandboxEnabled) return false; 
            if (IsOfferPurchased()) return false;
            // For the button, only the tutorial flag matters after the sandbox and purchase
            // checks. With ten recorded days, a Window check returns false but a Button check can
            // still return true.
            if(checkType == CheckType.Button)
                return EventQuestStarter.TutorialDone;
            if (GetGameStart() < 1) return false;
            // With no saved history, the window is allowed without loading anything.
            if (!_dataService.Has(DAILY_SAVE)) return true;
            LoadEventsShow();
            if (_dailyShow.Days.Count >= MAX_DAY_SHOW) return false;
            return !_dailyShow.IsTodayShow();
        }

        private void SaveEventsShow()
        {
            // Appends today and rewrites the whole history object.
            _dailyShow.Days.Add(new Date());
            _dataService.SetObject(DAILY_SAVE, _dailyShow);
            _dataService.Save();
        }

        private void LoadEventsShow()
        {
            _dailyShow = _dataService.GetObject<DailyShow>(DAILY_SAVE);
        }

        private int GetGameStart()
        {
            // A missing count reads as 0, which blocks the window in CheckNeedShow.
            return !_dataService.Has(GAME_STARTED_COUNT) ? 0 : _dataService.GetInt(GAME_STARTED_COUNT);
        }

        private bool IsOfferPurchased()
        {
            // Only the key's presence counts; the stored value is not read.
            return _dataService.Has(OFFER_PURCHASED);
        }

        private void ShowButton()
        {
            if (CheckNeedShow(CheckType.Button))
            {
                _specialOfferIconManager.ListenButton(OpenSpecialOffer, OpenNewYear);
            }
        }

        private void OnQuestStart(string quest, int index)
        {
            if (EventQuestStarter.TutorialDone && CheckNeedShow(CheckType.Button)) 
            {
                _specialOfferIconManager.ListenButton(OpenSpecialOffer, OpenNewYear);
            }
            
        }

        public void BuyOffer()
        {
            _dataService.SetBool(OFFER_PURCHASED, true);
            // A null offer callback leaves only the New Year action on the icon.
            _specialOfferIconManager.ListenButton(null, OpenNewYear);
        }
        enum CheckType
        {
            Window,
            Button
        }
    }
}
