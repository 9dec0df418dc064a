/*
 * Creates the game objects that a game scene needs at run time, then runs a Zenject SceneContext
 * over them. Load makes a camera, a player, a bobber and one object per view type. Add fills every
 * [SerializeField] field whose type is GameObject or a Component, or an array of them, with newly
 * created child objects, so each view starts with its references set. Field and Set reach private
 * fields by name through Fields, which walks the whole base-type chain. Load must build every view
 * before context.Run, because the installer binds views with FromComponentInHierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acme.Gui.Abstractions;
using Installers;
using Other;
using Survival.Controllers;
using Survival.Drawers;
using Survival.SpecialOfferModul;
using Survival.UIController;
using Survival.Views.Panels;
using Survival.Views.UIPanels;
using Survival.Views.UIView;
using Survival.Widgets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace Host
{
    // What Unity would load: the scene's objects with their serialized values, and its SceneContext.
    public static class GameScene
    {
        /// <summary>
        /// Length given to any serialized array field whose name is not a key in ArrayLengths.
        /// </summary>
        private const int DEFAULT_ARRAY_LENGTH = 2;

        /// <summary>
        /// Array fields whose elements also get a UIDragCell, because the chest and Christmas
        /// panels call GetComponent&lt;UIDragCell&gt;() on each of these cells when they attach
        /// listeners.
        /// </summary>
        private static readonly string[] DragCells = { "_cells", "_inputCells" };

        /// <summary>
        /// Lengths are matched by field name alone, so every view with a field of that name gets
        /// the same length; for example, UIChestPanelExtendable._cells gets 12 buttons.
        /// </summary>
        private static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>
        {
            { "_itemImages", 3 }, { "_itemTexts", 3 }, { "_amountTexts", 3 }, { "_cells", 12 }, { "_cellTexts", 12 }
        };

        /// <summary>
        /// savePath goes to GameInstaller; buildIndex goes to SceneManager.LoadScene before any
        /// object is created.
        /// </summary>
        public static SceneContext Load(string savePath, int buildIndex = 1)
        {
            SceneManager.LoadScene(buildIndex);
            new GameObject("Main Camera").AddComponent<Camera>();
            new GameObject("Player").AddComponent<Movement>();
            new GameObject("Bobber").AddComponent<FishingDrawer>().transform.position = new Vector3(0, 0, 5);
            var quest = Add<AnimatorShow>("QuestStartAnimation");
            Set(quest, "Uids", new[] { "Quest1" });
            // These views stay active, unlike the windows created below.
            foreach (var type in new[] { typeof(UIHudStatusBar), typeof(UIDragItem), typeof(Loading) })
            {
                Add(type, type.Name);
            }
            // The icon's button starts hidden; UISpecialOfferIcon.Show turns it on only when it is
            // given a click handler.
            Field<Component>(Add<UISpecialOfferIcon>("UISpecialOfferIcon"), "_button").gameObject.SetActive(false);
            // Creates every concrete AbstractWindowPrefab type in the assembly that holds UIPopup,
            // plus the two named panels, and leaves each one inactive.
            foreach (var type in typeof(UIPopup).Assembly.GetTypes().Where(t => !t.IsAbstract && (
                         typeof(AbstractWindowPrefab).IsAssignableFrom(t) || t == typeof(UICraftStudiedInfoPanel) ||
                         t == typeof(UIChestPanelExtendable))))
            {
                Add(type, type.Name).gameObject.SetActive(false);
            }
            var christmas = Add<UIChristmasPanel>(nameof(UIChristmasPanel));
            christmas.gameObject.SetActive(false);
            // Moves the gift and craft controls under their window objects, so SetActive on
            // _giftsWindow or _craftWindow also shows or hides them.
            Nest(christmas, "_giftsWindow", "_take", "_giftTexts", "_videoButtons");
            Nest(christmas, "_craftWindow", "_collect", "_inputCells", "_inputTexts", "_needTexts");

            var bobber = Add<UIFishingBobber>("FishingBobber");
            Field<Image>(bobber, "_uiSprite").rectTransform.rect = new Rect(0, 0, 200, 200);
            Field<Image>(bobber, "_buttonSprite").rectTransform.rect = new Rect(0, 0, 100, 100);
            Set(bobber, "_defaultColor", Color.white);
            Set(bobber, "_actionColor", new Color(0, 1, 0));
            Set(bobber, "_curve", new AnimationCurve(new Keyframe(1, 0.8f), new Keyframe(3, 1.5f)));
            // The bobber's sprites and image start hidden.
            foreach (var hidden in new[] { "_buttonSprite", "_uiSprite", "_image" })
            {
                Field<Component>(bobber, hidden).gameObject.SetActive(false);
            }

            // The context is created last, so the FromComponentInHierarchy bindings can find the
            // views built above.
            var context = new GameObject("SceneContext").AddComponent<SceneContext>();
            var installer = context.gameObject.AddComponent<GameInstaller>();
            // Must be set before Run, because InstallBindings reads SavePath.
            installer.SavePath = savePath;
            context.Installers.Add(installer);
            context.Run();
            return context;
        }

        public static T Add<T>(string name) where T : Component => (T)Add(typeof(T), name);

        /// <summary>
        /// Only serialized fields whose type, or array element type, is GameObject or a Component
        /// get a value; others, such as Color, are left for Set. For example, _cells becomes a
        /// UISimpleButton[12]: each button sits on its own "_cells" child under a slot named
        /// "_cells[i]" and also has a UIDragCell.
        /// </summary>
        public static Component Add(Type type, string name)
        {
            var component = new GameObject(name).AddComponent(type);
            // Fields includes base classes, so serialized fields a view inherits are filled as
            // well.
            foreach (var field in Fields(type).Where(f => f.GetCustomAttribute<SerializeField>() != null))
            {
                var element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                if (element != typeof(GameObject) && !typeof(Component).IsAssignableFrom(element)) continue;
                if (!field.FieldType.IsArray)
                {
                    field.SetValue(component, Child(component.transform, element, field.Name));
                    continue;
                }
                var array = Array.CreateInstance(element, ArrayLengths.GetValueOrDefault(field.Name, DEFAULT_ARRAY_LENGTH));
                for (int i = 0; i < array.Length; i++)
                {
                    // Each element lives under its own slot object, so element.transform.parent is
                    // that slot; Program checks the slot's activeSelf to decide whether an offer
                    // item is shown.
                    var slot = new GameObject($"{field.Name}[{i}]");
                    slot.transform.SetParent(component.transform);
                    var cell = Child(slot.transform, element, field.Name);
                    if (DragCells.Contains(field.Name)) ((Component)cell).gameObject.AddComponent<UIDragCell>();
                    array.SetValue(cell, i);
                }
                field.SetValue(component, array);
            }
            return component;
        }

        /// <summary>
        /// Returns the new GameObject itself for GameObject fields; for any other type it returns
        /// the component added to it.
        /// </summary>
        private static object Child(Transform parent, Type type, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            return type == typeof(GameObject) ? child : child.AddComponent(type);
        }

        /// <summary>
        /// Each named field may hold a single Component or a Component array; every component in it
        /// is reparented under the window.
        /// </summary>
        private static void Nest(Component view, string window, params string[] fields)
        {
            var parent = Field<GameObject>(view, window).transform;
            foreach (var value in fields.Select(f => FieldInfo(view, f).GetValue(view)))
            {
                foreach (var component in value as Component[] ?? new[] { (Component)value })
                {
                    component.transform.SetParent(parent);
                }
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no field in the type chain has this name.
        /// </summary>
        public static T Field<T>(object target, string name) => (T)FieldInfo(target, name).GetValue(target);

        public static void Set(object target, string name, object value) => FieldInfo(target, name).SetValue(target, value);

        /// <summary>
        /// Fields yields the most derived type first, so a derived field hides a base field of the
        /// same name.
        /// </summary>
        private static FieldInfo FieldInfo(object target, string name) => Fields(target.GetType()).First(f => f.Name == name);

        /// <summary>
        /// DeclaredOnly on each level yields each field once, and walking BaseType reaches private
        /// base fields, which GetFields on the derived type alone would omit.
        /// </summary>
        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }
    }
}
