using System;
using System.Collections.Generic;
using System.IO;
using Host;
using Quests;
using Save;
using Survival.Widgets.UI.Button;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Survival.Tests
{
    /// <summary>
    /// Tests share static flags, log events and one loaded scene, so parallel runs are turned off.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// Frames runs whole 1/30 s steps while the summed time is below the request, so a request
        /// is rounded up to whole frames.
        /// </summary>
        private const float FRAME = 1f / 30;

        protected readonly string SavePath = Path.GetTempFileName();
        protected readonly List<string> Log = new List<string>();
        protected SceneContext Context;

        protected GameTest()
        {
            // GetTempFileName creates the file. It is deleted so the first launch finds no save.
            File.Delete(SavePath);
            SaveGameManager.SandboxEnabled = false;
            EventQuestStarter.TutorialDone = false;
            Application.logMessageReceived += OnLog;
            Launch();
        }

        /// <summary>
        /// Calling this again reloads from the same save file and replaces Context. Get then
        /// resolves from the new scene.
        /// </summary>
        protected void Launch() => Context = GameScene.Load(SavePath);

        protected T Get<T>(string id = null) => Context.Container.Resolve<T>(id);

        protected static T View<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        protected static T Field<T>(object target, string name) => GameScene.Field<T>(target, name);

        protected static string Text(object view, string field) => Field<Text>(view, field).text;

        protected static void Tap(object view, string field) => Tap(Field<UISimpleButton>(view, field));

        protected static void Tap(Component button) => button.GetComponent<Button>().onClick.Invoke();

        protected static void Drop(Component cell) => cell.GetComponent<IDropHandler>().OnDrop(new PointerEventData());

        protected static bool Shown(object view, string field) => Field<Component>(view, field).gameObject.activeInHierarchy;

        protected static void Frames(float seconds)
        {
            for (var time = 0f; time < seconds; time += FRAME) PlayerLoop.Step(FRAME);
        }

        private void OnLog(string message, string stackTrace, LogType type) => Log.Add(message);

        public void Dispose()
        {
            // Unsubscribe so later tests' messages do not land in this Log.
            Application.logMessageReceived -= OnLog;
            Application.Quit();
            File.Delete(SavePath);
        }
    }
}
