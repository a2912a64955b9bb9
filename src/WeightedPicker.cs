/*
 * Provides random selection helpers: Pick and PickMany draw prefab names with replacement from a
 * pool with integer weights. ParseList splits a comma-separated list, and PickUnique draws
 * distinct positions from a list by shuffling a copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RollOfTheScout
{
    public struct WeightedItem
    {
        public string PrefabName;

        public int Weight;

        public WeightedItem(string prefabName, int weight)
        {
            PrefabName = prefabName;
            Weight = weight;
        }
    }

    public static class WeightedPicker
    {
        public static string Pick(IList<WeightedItem> pool)
        {
            if (pool == null || pool.Count == 0)
            {
                return null;
            }

            // Only positive weights count toward the total, so zero or negative entries are never
            // drawn while any weight is positive.
            int total = 0;
            for (int i = 0; i < pool.Count; i++)
            {
                if (pool[i].Weight > 0)
                {
                    total += pool[i].Weight;
                }
            }
            if (total <= 0)
            {
                // When no weight is positive, every entry is equally likely.
                return pool[UnityEngine.Random.Range(0, pool.Count)].PrefabName;
            }
            // Walks the cumulative weights: weights 3, 0 and 1 give a total of 4, so rolls 0 to 2
            // return the first name and roll 3 returns the third.
            int roll = UnityEngine.Random.Range(0, total);
            int acc = 0;
            for (int j = 0; j < pool.Count; j++)
            {
                if (pool[j].Weight <= 0)
                {
                    continue;
                }
                acc += pool[j].Weight;
                if (roll < acc)
                {
                    return pool[j].PrefabName;
                }
            }
            return pool[pool.Count - 1].PrefabName;
        }

        public static List<string> PickMany(IList<WeightedItem> pool, int count)
        {
            List<string> list = new List<string>();
            if (pool == null || pool.Count == 0 || count <= 0)
            {
                return list;
            }
            for (int i = 0; i < count; i++)
            {
                string pick = Pick(pool);
                if (pick == null)
                {
                    // A null name ends the batch early, so the returned list may be shorter than
                    // count.
                    break;
                }
                list.Add(pick);
            }
            return list;
        }

        public static List<string> ParseList(string raw)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return list;
            }
            // An input of "a, ,b" yields ["a","b"], because parts are trimmed and empty ones are
            // dropped.
            foreach (string part in raw.Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.Length > 0)
                {
                    list.Add(trimmed);
                }
            }
            return list;
        }

        public static List<string> PickUnique(IList<string> names, int count)
        {
            List<string> list = new List<string>();
            if (names == null || names.Count == 0 || count <= 0)
            {
                return list;
            }
            List<string> pool = new List<string>(names);
            // Runs a Fisher–Yates shuffle on a copy, so the caller's list is untouched; Range's
            // exclusive upper bound makes i+1 include i itself.
            for (int i = pool.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                string swap = pool[i];
                pool[i] = pool[j];
                pool[j] = swap;
            }
            // Takes the first min(count, size) shuffled entries; duplicate strings in the input
            // occupy distinct positions, so both can be returned.
            int take = count < pool.Count ? count : pool.Count;
            for (int k = 0; k < take; k++)
            {
                list.Add(pool[k]);
            }
            return list;
        }
    }
}
