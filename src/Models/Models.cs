/*
 * Plain data models: a ScreenState enum, a StationInstance holding a station's storages, recipes,
 * key/value data and current manufacture, and ChristmasGifts, which pairs the gift list with item
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Containers.Models;
using Things.Models;

namespace Survival.Models
{
    public enum ScreenState
    {
        None
    }

    public class StationInstance
    {
        public class Entry
        {
            public string Key;
            public float Value;
        }

        public class Manufacturing
        {
            public Recipe Recipe;
        }

        public string Uid;
        public string Name;
        public IStorage StorageInput;
        public IStorage StorageOutput;
        public Recipe[] Recipes;
        public List<Entry> Data = new List<Entry>();
        /// <summary>
        /// Readonly and created with the station, so Manufacture is never null; only its Recipe
        /// changes.
        /// </summary>
        public readonly Manufacturing Manufacture = new Manufacturing();
    }

    public class ChristmasGifts
    {
        private readonly Items _items;

        public ChristmasGifts(Items items, List<ThingType> list)
        {
            _items = items;
            List = list;
        }

        public List<ThingType> List { get; }

        /// <summary>
        /// Looks up the item by the thing's Uid in the shared Items.
        /// </summary>
        public Item Get(ThingType thing)
        {
            return _items.Get(thing.Uid);
        }
    }
}
