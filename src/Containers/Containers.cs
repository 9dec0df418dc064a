/*
 * Keeps inventory slots and moves stacks between them. A Cell holds one stack (item, count,
 * durability), and a Storage is a growable array of cells that fires its signal when resized;
 * ContainersFactory keeps storages by uid. StackContainer treats the belt and backpack as one
 * pool: it measures free room, puts or takes a thing type across both, and fires both storages
 * after a change. SelectionManager moves whole stacks between registered storages on a click or a
 * two-call drag, subject to its filters. InventoryObserver answers the add-item, add-group and
 * backpack-growth signals through StackContainer and by resizing the backpack to the next
 * ExtendableBackpackSettings step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Containers.Models;
using Survival.Signals;
using Survival.Widgets;
using Things.Models;
using Zenject;

namespace Containers.Models
{
    /// <summary>
    /// One inventory slot. An empty slot has Thing null, and Reset returns every field to null or
    /// 0.
    /// </summary>
    public class Cell
    {
        public Item Thing;
        public int Quantity;
        public int Durability;

        public void Set(Item thing, int quantity, int durability)
        {
            Thing = thing;
            Quantity = quantity;
            Durability = durability;
        }

        /// <summary>
        /// Replaces the item and count but keeps the slot's current Durability.
        /// </summary>
        public void Put(Item thing, int quantity)
        {
            Set(thing, quantity, Durability);
        }

        public void Add(int quantity)
        {
            Quantity += quantity;
        }

        /// <summary>
        /// Reaching zero or below clears the item and durability as well, so a fully taken stack
        /// leaves an empty slot, not an item with no count.
        /// </summary>
        public void Remove(int quantity)
        {
            Quantity -= quantity;
            if (Quantity <= 0) Reset();
        }

        public void Reset()
        {
            Set(null, 0, 0);
        }

        /// <summary>
        /// How many more of thing fit here: a full StackSize when empty, StackSize minus Quantity
        /// when it holds the same thing type (compared by the Uid string), else 0. With StackSize
        /// 20, an empty slot gives 20, a slot with 15 of the same thing gives 5, and a slot with
        /// any other item gives 0.
        /// </summary>
        public int Room(Item thing)
        {
            if (Thing == null) return thing.StackSize;
            return Thing.Uid.Uid == thing.Uid.Uid ? thing.StackSize - Quantity : 0;
        }
    }

    public interface IStorage
    {
        string Uid { get; }
        Cell[] Cells { get; }
        Cell Selected { get; set; }
        void Fire();
    }

    /// <summary>
    /// The Fire that IStorage requires is inherited from Signal.
    /// </summary>
    public class Storage : Signal, IStorage
    {
        public Storage(string uid, int size)
        {
            Uid = uid;
            // Starts empty so that Resize builds the first cells the same way it grows later; this
            // also fires the signal during construction.
            Cells = new Cell[0];
            Resize(size);
        }

        public string Uid { get; }
        public Cell[] Cells { get; private set; }
        public Cell Selected { get; set; }

        /// <summary>
        /// Only grows: it appends size minus the current length new empty cells and keeps the
        /// existing Cell objects, so cells already referenced stay part of the array. A smaller
        /// size adds nothing, though Fire still runs. From 6 cells, Resize(10) adds 4 and Resize(4)
        /// leaves 6.
        /// </summary>
        public void Resize(int size)
        {
            Cells = Cells.Concat(Enumerable.Range(0, Math.Max(0, size - Cells.Length)).Select(i => new Cell())).ToArray();
            Fire();
        }
    }
}

namespace Containers
{
    public class ExtendableBackpackSettings
    {
        public class Step
        {
            public int Size;
            public int Cost;
        }

        /// <summary>
        /// Keyed by storage type (InventoryObserver uses "Backpack"); each list gives the sizes a
        /// storage can grow to and the cost of each size.
        /// </summary>
        public Dictionary<string, List<Step>> Steps;

        /// <summary>
        /// Throws KeyNotFoundException for an unknown type and InvalidOperationException for an
        /// empty list.
        /// </summary>
        public int MaxSize(string type)
        {
            return Steps[type].Max(s => s.Size);
        }

        /// <summary>
        /// Takes the first step in list order whose Size exceeds size, so it yields the next larger
        /// size only when the list is in ascending order. With sizes 10, 15, 20 and size 15 it
        /// gives 20 and that step's cost; with size 20, First throws InvalidOperationException.
        /// </summary>
        public void Next(string type, int size, out int nextSize, out int cost)
        {
            var next = Steps[type].First(s => s.Size > size);
            nextSize = next.Size;
            cost = next.Cost;
        }
    }
}

namespace Containers.Controllers
{
    public class ContainersFactory
    {
        /// <summary>
        /// One storage per uid; Create replaces any earlier storage registered under the same uid.
        /// </summary>
        private readonly Dictionary<string, Storage> _storages = new Dictionary<string, Storage>();

        public IEnumerable<IStorage> Storages => _storages.Values;

        public Storage Create(string uid, int size)
        {
            return _storages[uid] = new Storage(uid, size);
        }

        /// <summary>
        /// The uid must have been created first, or the dictionary throws KeyNotFoundException.
        /// </summary>
        public void ResizeStorage(string uid, int size)
        {
            _storages[uid].Resize(size);
        }
    }

    /// <summary>
    /// Treats the belt and backpack as one pool of cells. Every search goes through the belt cells
    /// first, then the backpack cells, each in array order.
    /// </summary>
    public class StackContainer
    {
        private readonly Items _items;
        private readonly IStorage[] _storages;

        public StackContainer(Items items, [Inject(Id = "belt")] IStorage belt, [Inject(Id = "backpack")] IStorage backpack)
        {
            _items = items;
            _storages = new[] { belt, backpack };
        }

        /// <summary>
        /// Re-enumerated on each use, so it includes cells added by a later Resize.
        /// </summary>
        private IEnumerable<Cell> Cells => _storages.SelectMany(s => s.Cells);

        private Cell[] CellsOf(ThingType thing)
        {
            return Cells.Where(c => c.Thing != null && c.Thing.Uid.Uid == thing.Uid).ToArray();
        }

        /// <summary>
        /// Total free room for the item across all cells, counting each empty cell as a full stack.
        /// With StackSize 20, one cell holding 15 of it and two empty cells give 5 + 20 + 20 = 45,
        /// so any amount up to 45 passes.
        /// </summary>
        public bool IsEnoughSpace(ThingType thing, int amount)
        {
            var item = _items.Get(thing.Uid);
            return Cells.Sum(c => c.Room(item)) >= amount;
        }

        /// <summary>
        /// Checks that a whole group of stacks fits at once; every group cell must hold a thing.
        /// For each thing type, whatever does not fit into the free room of cells already holding
        /// it needs new empty cells, rounded up per StackSize, and those are taken from one shared
        /// count of empty cells.
        /// </summary>
        public bool IsEnoughSpace(Cell[] group)
        {
            var empty = Cells.Count(c => c.Thing == null);
            foreach (var same in group.GroupBy(c => c.Thing.Uid.Uid))
            {
                var item = _items.Get(same.Key);
                var rest = same.Sum(c => c.Quantity) - CellsOf(item.Uid).Sum(c => c.Room(item));
                // Ceiling division: with StackSize 20, 30 in the group and 5 room left in an
                // existing stack, rest is 25 and needs (25 + 19) / 20 = 2 empty cells. A negative
                // rest, meaning more room than needed, counts as 0.
                empty -= (Math.Max(0, rest) + item.StackSize - 1) / item.StackSize;
            }
            return empty >= 0;
        }

        /// <summary>
        /// Does not check room itself; any amount beyond the total room is not stored, so callers
        /// check IsEnoughSpace first.
        /// </summary>
        public void Put(ThingType thing, int amount)
        {
            var item = _items.Get(thing.Uid);
            // Ordering by c.Thing == null puts occupied cells (false) before empty ones and keeps
            // belt-before-backpack order within each group, so existing stacks are topped up
            // first; ToArray fixes the list before any cell changes. With StackSize 20, belt
            // [empty, 15], backpack [empty] and 30 to put: 5 go to the belt's second cell, 20 to
            // its first and 5 to the backpack.
            foreach (var cell in Cells.OrderBy(c => c.Thing == null).Where(c => c.Room(item) > 0).ToArray())
            {
                var put = Math.Min(amount, cell.Room(item));
                // Keeps the cell's durability, which is 0 for a cell that was empty.
                cell.Set(item, cell.Quantity + put, cell.Durability);
                amount -= put;
                if (amount == 0) break;
            }
            // Both storages fire, even when only one of them changed.
            foreach (var storage in _storages)
            {
                storage.Fire();
            }
        }

        public int Count(ThingType thing)
        {
            return CellsOf(thing).Sum(c => c.Quantity);
        }

        public bool Contains(ThingType thing)
        {
            return Count(thing) > 0;
        }

        /// <summary>
        /// Takes from matching cells in belt-then-backpack order, and Cell.Remove clears any cell
        /// that reaches zero. Asking for more than Count empties every matching cell and the
        /// remainder is ignored.
        /// </summary>
        public void Remove(ThingType thing, int amount)
        {
            foreach (var cell in CellsOf(thing))
            {
                var taken = Math.Min(amount, cell.Quantity);
                cell.Remove(taken);
                amount -= taken;
                if (amount == 0) break;
            }
            foreach (var storage in _storages)
            {
                storage.Fire();
            }
        }
    }

    /// <summary>
    /// Moves whole stacks between the storages registered here and fires its own signal after a
    /// move attempt.
    /// </summary>
    public class SelectionManager : Signal
    {
        /// <summary>
        /// Register adds a new wrapper on every call; Unregister drops every wrapper of each
        /// storage it is given.
        /// </summary>
        private readonly List<CellContainer> _containers = new List<CellContainer>();
        /// <summary>
        /// Click filters receive the source cell and put filters the destination cell; both also
        /// get the destination index and container. A move needs every filter in both lists to
        /// return true.
        /// </summary>
        private readonly List<Func<Cell, int, CellContainer, bool>> _clickFilters = new List<Func<Cell, int, CellContainer, bool>>();
        private readonly List<Func<Cell, int, CellContainer, bool>> _putFilters = new List<Func<Cell, int, CellContainer, bool>>();
        /// <summary>
        /// Source cell held between the two OnDrag calls of a drag; null between drags.
        /// </summary>
        private Cell _dragged;

        public void Register(params IStorage[] storages)
        {
            _containers.AddRange(storages.Select(s => new CellContainer(s)));
        }

        public void Unregister(params IStorage[] storages)
        {
            _containers.RemoveAll(c => storages.Contains(c.Storage));
        }

        public void Filter(Func<Cell, int, CellContainer, bool> filter)
        {
            _clickFilters.Add(filter);
        }

        /// <summary>
        /// Removes one entry equal to this delegate, so pass the delegate that was added.
        /// </summary>
        public void Unfilter(Func<Cell, int, CellContainer, bool> filter)
        {
            _clickFilters.Remove(filter);
        }

        public void PutFilter(Func<Cell, int, CellContainer, bool> filter)
        {
            _putFilters.Add(filter);
        }

        public void PutUnfilter(Func<Cell, int, CellContainer, bool> filter)
        {
            _putFilters.Remove(filter);
        }

        public void Refresh()
        {
            Fire();
        }

        /// <summary>
        /// Sends the whole stack to the first cell that accepts it, searching the other registered
        /// storages in registration order and skipping the clicked storage. An empty clicked cell,
        /// or no cell accepting, changes nothing and fires nothing.
        /// </summary>
        public void OnClick(int index, IStorage storage)
        {
            var cell = storage.Cells[index];
            if (cell.Thing == null) return;
            foreach (var target in _containers.Where(c => c.Storage != storage))
            {
                for (int i = 0; i < target.Storage.Cells.Length; i++)
                {
                    if (!Move(cell, i, target)) continue;
                    Refresh();
                    return;
                }
            }
        }

        /// <summary>
        /// Called twice per drag. The first call records the source cell, or null if it is empty,
        /// in which case the next call is again treated as a first call. The second call moves the
        /// recorded stack into the cell at index of storage, which must be registered, then clears
        /// the record and fires whether or not the move happened.
        /// </summary>
        public void OnDrag(int index, IStorage storage)
        {
            if (_dragged == null)
            {
                _dragged = storage.Cells[index].Thing != null ? storage.Cells[index] : null;
                return;
            }
            Move(_dragged, index, _containers.First(c => c.Storage == storage));
            _dragged = null;
            Refresh();
        }

        private bool Move(Cell cell, int index, CellContainer target)
        {
            var to = target.Storage.Cells[index];
            // The source cell is exposed through the target's Selected while the filters run, and
            // Selected is null afterwards, whatever it held before.
            target.Storage.Selected = cell;
            // The whole stack must fit, so there is no partial move or swap, since a cell holding
            // another item has room 0. The filters run only if the room check passes. With
            // StackSize 20, moving 5 onto 15 of the same thing passes, while moving 6 does not.
            var allowed = to != cell && to.Room(cell.Thing) >= cell.Quantity
                && _clickFilters.All(f => f(cell, index, target)) && _putFilters.All(f => f(to, index, target));
            target.Storage.Selected = null;
            if (!allowed) return false;
            // The destination takes the source's durability in place of its own.
            to.Set(cell.Thing, to.Quantity + cell.Quantity, cell.Durability);
            cell.Reset();
            return true;
        }
    }

    public class InventoryObserver
    {
        /// <summary>
        /// Payload of the add-group signal: the stacks to add and a callback that runs only when
        /// they all fit.
        /// </summary>
        public class Data
        {
            public Cell[] Cells;
            public string ContainerId;
            public Action OnSpaceEnough;
        }

        private readonly StackContainer _container;
        private readonly Items _items;
        private readonly ExtendableBackpackSettings _settings;
        private readonly IStorage _backpack;

        /// <summary>
        /// Subscribes the three handlers on construction, so they answer the signals from then on.
        /// </summary>
        public InventoryObserver(StackContainer container, Items items, ExtendableBackpackSettings settings,
            [Inject(Id = "backpack")] IStorage backpack, AddItem addItem, AddItemGroup addItemGroup, InventoryNext inventoryNext)
        {
            _container = container;
            _items = items;
            _settings = settings;
            _backpack = backpack;
            addItem.Listen(OnAddItem);
            addItemGroup.Listen(OnAddItemGroup);
            inventoryNext.Listen(OnInventoryNext);
        }

        private void OnAddItem(string uid, int amount)
        {
            var thing = _items.Get(uid).Uid;
            // All or nothing: without room for the whole amount, nothing is added.
            if (_container.IsEnoughSpace(thing, amount)) _container.Put(thing, amount);
        }

        /// <summary>
        /// Checks the group as a whole, then puts each stack separately, so the storages fire once
        /// per stack.
        /// </summary>
        private void OnAddItemGroup(Data data)
        {
            if (!_container.IsEnoughSpace(data.Cells)) return;
            foreach (var cell in data.Cells)
            {
                _container.Put(cell.Thing.Uid, cell.Quantity);
            }
            data.OnSpaceEnough?.Invoke();
        }

        /// <summary>
        /// Grows the backpack one step. The MaxSize guard means some step exceeds the current
        /// length, so Next finds one. With steps 10, 15, 20 and 15 cells, the backpack grows to 20;
        /// at 20 nothing happens. The step cost is discarded here, and the cast needs the bound
        /// backpack to be a Storage.
        /// </summary>
        private void OnInventoryNext()
        {
            if (_backpack.Cells.Length >= _settings.MaxSize("Backpack")) return;
            _settings.Next("Backpack", _backpack.Cells.Length, out var size, out _);
            ((Storage)_backpack).Resize(size);
        }
    }
}
