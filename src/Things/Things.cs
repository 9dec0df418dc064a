/*
 * Describes the serializable catalogue of things, items and recipes read from JSON. An Item is
 * identified by its ThingType's Uid string, and Items.Get looks one up. Once deserialization
 * finishes, Items links each recipe ingredient and result to its Item, which Recipe.Icon reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Things.Enums;
using UnityEngine;

namespace Things.Enums
{
    public enum ThingClass
    {
        Resource,
        Tools,
        Build
    }
}

namespace Things.Models
{
    [Serializable]
    public class ThingType
    {
        public string Uid;
    }

    [Serializable]
    public class Item
    {
        public ThingType Uid;
        public ThingClass Kind;
        /// <summary>
        /// Defaults to 1 when the data leaves it out, so such an item fills a cell on its own.
        /// </summary>
        public int StackSize = 1;
        public bool Single;
        public Sprite Icon;
    }

    [Serializable]
    public class Ingredient
    {
        public ThingType Thing;
        public int Amount = 1;
        /// <summary>
        /// Not read from JSON; Items.OnDeserialized fills it.
        /// </summary>
        [JsonIgnore] public Item Item;
    }

    [Serializable]
    public class Recipe
    {
        public string Uid;
        public string Type = string.Empty;
        public string Requirement = string.Empty;
        public int Level;
        public int UnlockCost;
        public int Time;
        public int SpeedUpTime;
        public int Exp;
        public Ingredient Result;
        public Ingredient[] Ingredients;

        public Ingredient[] Consume => Ingredients;
        public Sprite Icon => Result.Item.Icon;
    }

    public class Items : IJsonOnDeserialized
    {
        public List<Item> Things;
        public List<Recipe> Recipes;

        /// <summary>
        /// Null for an unknown uid; with duplicates, the first match wins.
        /// </summary>
        public Item Get(string uid)
        {
            return Things.FirstOrDefault(t => t.Uid.Uid == uid);
        }

        /// <summary>
        /// System.Text.Json calls this after reading Items, so each recipe's result and ingredients
        /// get their Item. A uid missing from Things leaves that Item null.
        /// </summary>
        public void OnDeserialized()
        {
            foreach (var ingredient in Recipes.SelectMany(r => r.Ingredients.Append(r.Result)))
            {
                ingredient.Item = Get(ingredient.Thing.Uid);
            }
        }
    }
}
