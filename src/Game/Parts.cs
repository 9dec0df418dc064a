/*
 * Holds game-side helpers that sit around the inventory. Builder decides whether something is
 * built by finding scene objects by name, and whether a thing lies in a chest by scanning every
 * ContainersFactory storage other than the player's own. Small Unity components handle drags,
 * button clicks, hiding an object and pulsing an icon, and CellContainer wraps a storage for
 * SelectionManager. The rest are standalone calculations and state: per-characteristic totals, a
 * cost from seconds, moving the backpack selection into equipment, finding an item's belt slot and
 * an event end date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Containers.Controllers;
using Containers.Models;
using DG.Tweening;
using Survival.Scales.DataBase;
using Things.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Construct.Controllers
{
    public class Builder
    {
        /// <summary>
        /// Storage uids that IsItemInChest treats as the player's own rather than as chests.
        /// </summary>
        private static readonly string[] PlayerStorages = { "backpack", "belt", "equipment" };

        private readonly ContainersFactory _containers;

        public Builder(ContainersFactory containers)
        {
            _containers = containers;
        }

        /// <summary>
        /// Matches by object name; in Unity, GameObject.Find returns only active objects.
        /// </summary>
        public static bool IsBuildInMainGame(string uid)
        {
            return GameObject.Find(uid) != null;
        }

        public GameObject Find(string uid)
        {
            return GameObject.Find(uid);
        }

        public bool IsItemAlreadyBuilded(string uid)
        {
            return IsBuild(uid, 1);
        }

        /// <summary>
        /// Counts every loaded Transform whose name equals uid, so with count 2 two objects named
        /// uid are needed. In Unity, FindObjectsOfType skips inactive objects by default.
        /// </summary>
        public bool IsBuild(string uid, int count)
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == uid) >= count;
        }

        /// <summary>
        /// Looks in every storage made by ContainersFactory except the backpack, belt and
        /// equipment. A chest holding the thing gives true; the same thing held only in the
        /// backpack gives false.
        /// </summary>
        public bool IsItemInChest(string uid)
        {
            return _containers.Storages.Where(s => !PlayerStorages.Contains(s.Uid))
                .Any(s => s.Cells.Any(c => c.Thing != null && c.Thing.Uid.Uid == uid));
        }
    }
}

namespace Construct
{
}

namespace Construct.Model
{
}

namespace Construct.Replace.Controllers
{
}

namespace Spreadsheets.Stepables
{
}

namespace Other
{
    public class Loading : MonoBehaviour
    {
        public void Stop()
        {
            gameObject.SetActive(false);
        }
    }
}

namespace Other.UISupport
{
    public static class UISupport
    {
        public static void SetSprite(Image image, Sprite sprite)
        {
            image.sprite = sprite;
        }
    }
}

namespace Survival.Widgets
{
    public class UIDragItem : MonoBehaviour
    {
    }

    /// <summary>
    /// Begin-drag and drop both call the same callback with no event data, so the callback itself
    /// must tell the first call from the second. Listen replaces any earlier callback and must run
    /// before a drag arrives, since the handlers call _onDrag directly.
    /// </summary>
    public class UIDragCell : MonoBehaviour, IBeginDragHandler, IDropHandler
    {
        private Action _onDrag;

        public void Listen(Action onDrag)
        {
            _onDrag = onDrag;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _onDrag();
        }

        public void OnDrop(PointerEventData eventData)
        {
            _onDrag();
        }
    }

    /// <summary>
    /// Wraps one storage for SelectionManager, whose filters receive it as the target container.
    /// </summary>
    public class CellContainer
    {
        public CellContainer(IStorage storage)
        {
            Storage = storage;
        }

        public IStorage Storage { get; }
    }

    /// <summary>
    /// Scales its transform between 1 and PULSE_SCALE with DOTween. _busy is true while a tween
    /// runs, and _up records where the last finished tween left the scale.
    /// </summary>
    public class PulsingIcon : MonoBehaviour
    {
        private const float PULSE_SCALE = 1.2f;
        private bool _busy;
        private bool _up;

        /// <summary>
        /// Ignored while a tween runs or when already up, so calls during a tween are dropped
        /// rather than queued.
        /// </summary>
        public void Pulse(float duration)
        {
            if (!_busy && !_up) ScaleTo(Vector3.one * PULSE_SCALE, duration, true);
        }

        public void UnPulse(float duration)
        {
            if (!_busy && _up) ScaleTo(Vector3.one, duration, false);
        }

        private void ScaleTo(Vector3 scale, float duration, bool up)
        {
            _busy = true;
            // The flags change only once the tween completes.
            transform.DOScale(scale, duration).OnComplete(() =>
            {
                _busy = false;
                _up = up;
            });
        }

        /// <summary>
        /// Clears the flags itself, because DOKill stops tweens without running their OnComplete by
        /// default; otherwise _busy would stay true and block later pulses.
        /// </summary>
        public void Reset()
        {
            Kill();
            _busy = _up = false;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Used on its own in mid-tween, this leaves _busy true, so Pulse and UnPulse stay ignored
        /// until Reset.
        /// </summary>
        public void Kill()
        {
            transform.DOKill();
        }
    }
}

namespace Survival.Widgets.UI.Button
{
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class UISimpleButton : MonoBehaviour
    {
        /// <summary>
        /// Adds one more listener on each call; earlier ones stay attached.
        /// </summary>
        public void Listen(Action onClick)
        {
            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(onClick);
        }

        /// <summary>
        /// Removes every listener added from code, including ones added elsewhere; Unity keeps
        /// listeners set in the Inspector.
        /// </summary>
        public void Unlisten()
        {
            GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
        }
    }
}

namespace Survival.Scales.DataBase
{
    public enum EffectType
    {
        maxLimit
    }

    public class HealthRegenerationSettings
    {
        public float[] Amounts;

        /// <summary>
        /// The index must lie inside Amounts, or the array throws IndexOutOfRangeException.
        /// </summary>
        public float GetAmountRegeneration(int index)
        {
            return Amounts[index];
        }
    }
}

namespace Survival.Scales
{
    public class ChangesData
    {
        public readonly EffectType Effect;
        public readonly int Value;

        public ChangesData(EffectType effect, int value, int duration, string source)
        {
            Effect = effect;
            Value = value;
        }
    }

    public class PlayerLevels
    {
        public class Level
        {
            public float Expirience;
        }

        public Level[] Levels;
    }

    public class PlayerStatus
    {
        public class Characteristic
        {
            public float Regenerate;
        }

        public readonly Characteristic Health = new Characteristic();
    }

    public class CharacteristicManager : Interfaces.ICharacteristicManager
    {
        private readonly Dictionary<string, int> _limits = new Dictionary<string, int>();

        /// <summary>
        /// Keeps a running total per characteristic, and an unknown name starts from 0. Changes of
        /// +10 and then -3 leave 7.
        /// </summary>
        public void Change(string characteristic, ChangesData data)
        {
            _limits.TryGetValue(characteristic, out var limit);
            _limits[characteristic] = limit + data.Value;
        }
    }
}

namespace Survival.Scales.Interfaces
{
    public interface ICharacteristicManager
    {
        void Change(string characteristic, ChangesData data);
    }
}

namespace Survival.Interfaces
{
    public interface ICrafting : Acme.Gui.Interfaces.IPanel
    {
        bool IsPaused { get; }
        void Step();
    }
}

namespace Survival.Drag
{
    public class DragInventoryManagerExtendable
    {
        public DragInventoryManagerExtendable([Inject(Id = "backpack")] IStorage inventory)
        {
            Inventory = inventory;
        }

        public IStorage Inventory { get; }

        /// <summary>
        /// Fires the backpack storage's signal.
        /// </summary>
        public void Refresh()
        {
            Inventory.Fire();
        }
    }
}

namespace Survival.Windows.Components
{
    public static class Cost
    {
        private const int SECONDS_PER_DUBLON = 60;

        /// <summary>
        /// Rounds seconds up to whole units of 60, never below 1: 0 and 60 give 1, 61 gives 2 and
        /// 600 gives 10.
        /// </summary>
        public static int GetInt(int seconds)
        {
            return Math.Max(1, (seconds + SECONDS_PER_DUBLON - 1) / SECONDS_PER_DUBLON);
        }
    }
}

namespace Survival.Windows.Panels
{
    public class InventoryInfoManagerNEW
    {
        private readonly IStorage _backpack;
        private readonly IStorage _equipment;

        public InventoryInfoManagerNEW([Inject(Id = "backpack")] IStorage backpack, [Inject(Id = "equipment")] IStorage equipment)
        {
            _backpack = backpack;
            _equipment = equipment;
        }

        /// <summary>
        /// Moves the whole stack selected in the backpack into the first empty equipment cell,
        /// keeping its durability, then empties the selected cell. Without a selected thing or a
        /// free equipment cell nothing changes, and no storage is fired here.
        /// </summary>
        public void PutInPlayer()
        {
            var selected = _backpack.Selected;
            var free = _equipment.Cells.FirstOrDefault(c => c.Thing == null);
            if (selected?.Thing == null || free == null) return;
            free.Set(selected.Thing, selected.Quantity, selected.Durability);
            selected.Reset();
        }
    }

    public class HudBeltManager
    {
        private readonly IStorage _belt;

        public HudBeltManager([Inject(Id = "belt")] IStorage belt)
        {
            _belt = belt;
        }

        /// <summary>
        /// -1 means that no belt cell holds the last item given.
        /// </summary>
        public int Selected { get; private set; } = -1;

        public void OnBelt(Item item)
        {
            // Compares Item references, not Uids. With belt cells [empty, axe, rope], the rope
            // Item gives 2, and an item not on the belt gives -1.
            Selected = Array.FindIndex(_belt.Cells, c => c.Thing == item);
        }
    }
}

namespace Survival.GlobalMap.MapView.MapComplex
{
    public class MapPanelManager
    {
    }
}

namespace Survival.Islands.View
{
    public class Shading : MonoBehaviour
    {
    }
}

namespace Survival.Islands.View.Windows.View
{
    public class SwimIslandWindow : MonoBehaviour
    {
    }
}

namespace DefaultNamespace.NewYear
{
    public class NewYearWindowManager
    {
        private const int END_DAY = 10;

        /// <summary>
        /// Midnight at the start of day END_DAY of January: of the next year when called in
        /// December, otherwise of the current year, which has already passed once that day has
        /// begun.
        /// </summary>
        public static DateTime EndDate()
        {
            var now = DateTime.Now;
            return new DateTime(now.Month == 12 ? now.Year + 1 : now.Year, 1, END_DAY);
        }
    }
}

namespace DefaultNamespace.ModernShop.ShopInCraft
{
    public class ShopInCraftManager
    {
        public void CreateShop(GameObject shop)
        {
            // A null shop is skipped.
            shop?.SetActive(true);
        }
    }
}
