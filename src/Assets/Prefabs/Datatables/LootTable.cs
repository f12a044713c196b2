/*
 * Holds a weighted list of LTObject entries and draws random selections from it. Both queries
 * first add each enabled, level-eligible entry minCount times. They then build a candidate list
 * with a running probability total and repeatedly take the entry whose cumulative weight first
 * exceeds a value drawn from rng. QueryCost also spends a cost budget; Query adds per-entry wait
 * cooldowns and a name-based exclusion cache. The table is itself an LTObject, so the type allows
 * tables to be entries of other tables.
 */
using Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
public class LootTable<T> : LTObject where T : LTObject
{

    /// <summary>
    /// The live list; GetEntries returns this same instance, so changes made through it affect
    /// later queries.
    /// </summary>
    IList<T> entries;

    public PseudoRandom rng;

    /// <summary>
    /// A negative value disables level filtering; at 0 or more, queries keep only entries with
    /// minLevel &lt;= level &lt;= maxLevel.
    /// </summary>
    public int level = -1;


    public LootTable(PseudoRandom rng = null)
    {
        entries = new List<T>();
        this.rng = rng ?? new PseudoRandom();
    }

    public LootTable(IList<T> entries, PseudoRandom rng = null)
    {
        // Copies the references into a new list, so later changes to the caller's list are not
        // seen here.
        this.entries = new List<T>(entries);
        this.rng = rng ?? new PseudoRandom();
    }

    public void Add(T entry)
    {
        entries.Add(entry);
    }

    public void Add(params T[] entry)
    {
        for (int i = 0; i < entry.Length; i++)
        {
            Add(entry[i]);
        }
    }

    public int Count()
    {
        return entries.Count;
    }

    public IList<T> GetEntries()
    {
        return entries;
    }

    /// <summary>
    /// Returns the forced minCount picks plus weighted random picks until count picks are made or
    /// the budget is spent. Example: candidates A (cost 2, probability 1) and B (cost 5,
    /// probability 3) with cost 6 give a total of 4. A draw of 2.5 passes A's running sum 1 and
    /// lands under B's 4, so B is picked and cost drops to 1. Both are then pruned as too dear, and
    /// later draws add nothing.
    /// </summary>
    public IList<T> QueryCost(float cost, int count = 10)
    {
        if (entries.IsNullOrEmpty())
        {
            return new List<T>();
        }
        List<T> result = new List<T>(count);

        for (int i = 0; i < entries.Count; i++)
        {
            T p = entries[i];
            if (!p.enabled || p.minCount < 1)
            {
                continue;
            }
            if (level >= 0 && (p.minLevel > level || p.maxLevel < level))
            {
                continue;
            }
            // Forced picks ignore the budget, so cost can go to zero or below here, and then the
            // random phase draws nothing.
            for (int j = 0; j < p.minCount; j++)
            {
                result.Add(p);
                count--;
                cost -= p.cost;
            }
        }

        if (count <= 0)
        {
            return result;
        }

        float commulative = 0;
        List<KeyValuePair<T, int>> indices = new List<KeyValuePair<T, int>>(count);

        for (int i = 0; i < entries.Count; i++)
        {
            T p = entries[i];
            if (!p.enabled || p.cost > cost)
            {
                continue;
            }
            if (level >= 0 && (p.minLevel > level || p.maxLevel < level))
            {
                continue;
            }
            // Entries whose minCount already reaches maxCount are not drawn; a maxCount of 0 or
            // less means no cap.
            if (p.maxCount > 0 && p.minCount >= p.maxCount)
            {
                continue;
            }
            commulative += p.probability;
            // The pair's value counts how often this entry has been taken, starting from its
            // forced picks.
            indices.Add(new KeyValuePair<T, int>(p, Mathf.Max(0, p.minCount)));
        }

        for (int j = 0; j < count && cost > 0; j++)
        {
            float step = rng.NextFloat(0, commulative);
            float probability = 0;
            for (int i = 0; i < indices.Count; i++)
            {
                T p = indices[i].Key;
                probability += p.probability;
                if (step < probability)
                {
                    result.Add(p);
                    cost -= p.cost;
                    if (cost <= 0)
                    {
                        return result;
                    }
                    int newCount = indices[i].Value + 1;
                    // Once the entry reaches maxCount it leaves the pool, and its weight comes off
                    // the total so later draws fall only on the remaining entries.
                    if (p.maxCount > 0 && newCount >= p.maxCount)
                    {
                        indices.RemoveAt(i);
                        commulative -= p.probability;
                    }
                    else
                    {
                        indices[i] = new KeyValuePair<T, int>(p, newCount);
                    }
                    // After each pick, every candidate dearer than the remaining budget is dropped
                    // along with its weight; walking backwards keeps indices valid while removing.
                    for (int k = indices.Count - 1; k >= 0; k--)
                    {
                        p = indices[k].Key;
                        if (p.cost > cost)
                        {
                            indices.RemoveAt(k);
                            commulative -= p.probability;
                        }
                    }
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Like QueryCost without a budget, but wait puts each picked entry on cooldown, and cache
    /// excludes game-object entries whose name matches a cached one.
    /// </summary>
    public IList<T> Query(int count, int wait = 0, IList<LTGameObject> cache = null)
    {
        if (entries.IsNullOrEmpty())
        {
            return new List<T>();
        }

        List<T> result = new List<T>(count);

        for (int i = 0; i < entries.Count; i++)
        {
            T p = entries[i];
            if (!p.enabled || p.minCount < 1)
            {
                continue;
            }
            if (level >= 0 && (p.minLevel > level || p.maxLevel < level))
            {
                continue;
            }
            for (int j = 0; j < p.minCount; j++)
            {
                result.Add(p);
                count--;
            }
        }

        if (count <= 0)
        {
            return result;
        }

        float commulative = 0;
        List<KeyValuePair<T, int>> indices = new List<KeyValuePair<T, int>>(count);

        for (int i = 0; i < entries.Count; i++)
        {
            T p = entries[i];
            if (!p.enabled)
            {
                continue;
            }
            if (level >= 0 && (p.minLevel > level || p.maxLevel < level))
            {
                continue;
            }
            if (p.maxCount > 0 && p.minCount >= p.maxCount)
            {
                continue;
            }
            // Cooldown is counted in Query calls. An entry given wait 2 is skipped and decremented
            // on the next two calls and can be drawn on the third; only entries that pass the
            // filters above are decremented.
            if (p.wait > 0)
            {
                p.wait--;
                continue;
            }
            if (cache != null)
            {
                LTGameObject gameObjectEntry = p as LTGameObject;
                if (gameObjectEntry != null && cache.Any(c => c.name.Equals(gameObjectEntry.name)))
                {
                    continue;
                }

            }
            commulative += p.probability;
            indices.Add(new KeyValuePair<T, int>(p, Mathf.Max(0, p.minCount)));
        }

        for (int j = 0; j < count; j++)
        {
            float step = rng.NextFloat(0, commulative);
            float probability = 0;
            for (int i = 0; i < indices.Count; i++)
            {
                T p = indices[i].Key;
                probability += p.probability;
                if (step < probability)
                {
                    result.Add(p);
                    // This is written to the shared entry and only matters on later calls, because
                    // this call's candidate list is already built.
                    p.wait = wait;
                    int newCount = indices[i].Value + 1;
                    if (p.maxCount > 0 && newCount >= p.maxCount)
                    {
                        indices.RemoveAt(i);
                        commulative -= p.probability;
                    }
                    else
                    {
                        indices[i] = new KeyValuePair<T, int>(p, newCount);
                    }
                    break;
                }
            }
        }
        return result;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        foreach (T p in entries)
        {
            sb.AppendLine(p.ToString());
        }

        return sb.ToString();
    }
}
