/*
 * Reads configuration from CSV tables and holds fixed game tables. Configurations loads each table
 * once through MiniCSV.Parse and caches its Records by name; Query pairs a table with a row key
 * and reads cells of that row; MiniCSV.Convert turns a cell into the requested type. A missing
 * table, row or column never throws; it logs at most once and reads as an empty value. Constants
 * holds elevator levels, hero names and ring modifiers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using DataStore2;

// The configuration tables: CSV TextAssets in Resources (<table>.csv), first row the column names,
// first column the row key. An absent row or column reads like an empty cell (0, 0f, "").
public static class Configurations
{
    public const string PARAMETERS = "Parameters_cnf";

    private static readonly Dictionary<string, MiniCSV.Records> tables = new Dictionary<string, MiniCSV.Records>();

    public static void LoadRecord(string table)
    {
        if (tables.ContainsKey(table))
        {
            return;
        }

        var asset = Resources.Load<TextAsset>(table);
        if (asset == null)
        {
            Debug.LogError("Configuration table " + table + " could not be loaded!");
            // An empty table is cached under the name, so the error is logged once and later reads
            // return defaults.
            tables[table] = MiniCSV.Parse(string.Empty);
            return;
        }

        tables[table] = MiniCSV.Parse(asset.text);
    }

    public static MiniCSV.Records FindRecord(string table)
    {
        LoadRecord(table);
        return tables[table];
    }

    public static T FindValue<T>(string value)
    {
        return MiniCSV.Convert<T>(value);
    }

    /// <summary>
    /// Reads the value column of the row named name in the Parameters_cnf table.
    /// </summary>
    public static T FindParameter<T>(string name)
    {
        return FindRecord(PARAMETERS).Get<T>(name, "value");
    }
}

public class Query
{
    /// <summary>
    /// Rows already warned about, as table/key, so a missing row is reported once however many
    /// Query objects ask for it.
    /// </summary>
    private static readonly HashSet<string> reported = new HashSet<string>();

    private readonly string table;
    private readonly string key;
    private readonly MiniCSV.Records records;

    private Query(string table, string key)
    {
        this.table = table;
        this.key = key;
        records = Configurations.FindRecord(table);

        if (!records.Contains(key) && reported.Add(table + "/" + key))
        {
            Debug.LogWarningFormat("No row {0} in {1}", key, table);
        }
    }

    public static Query Create(string table, string rowKey)
    {
        return new Query(table, rowKey);
    }

    public static Query Create(string table, IItemData item)
    {
        return new Query(table, item.name);
    }

    public static Query Create(string table, EquipBehaviour equip)
    {
        // Unity names an instantiated copy after its prefab plus (Clone), so stripping the suffix
        // gives the row key: Sword(Clone) reads row Sword.
        return new Query(table, equip.name.Replace("(Clone)", string.Empty));
    }

    public static Query Create(IItemData item)
    {
        // The table is named after the item type: type Equipment reads Equipment_cnf.
        return Create(string.Format("{0}_cnf", item.type), item);
    }

    public static Query Create(EquipBehaviour equip)
    {
        return Create(string.Format("{0}_cnf", ItemType.Equipment), equip);
    }

    // The raw cell, for Configurations.FindValue.
    public string Get(string column)
    {
        return records.Get<string>(key, column);
    }

    public override string ToString()
    {
        return table + "/" + key;
    }
}

public static class MiniCSV
{
    public class Records
    {
        /// <summary>
        /// Column name to index from the header row; a repeated header name maps to its last
        /// position.
        /// </summary>
        private readonly Dictionary<string, int> columns = new Dictionary<string, int>();
        private readonly Dictionary<string, string[]> rows = new Dictionary<string, string[]>();
        private readonly List<string> keys = new List<string>();

        internal Records(List<string[]> lines)
        {
            if (lines.Count == 0)
            {
                return;
            }

            string[] header = lines[0];
            for (int i = 0; i < header.Length; i++)
            {
                columns[header[i]] = i;
            }

            for (int n = 1; n < lines.Count; n++)
            {
                string[] cells = lines[n];
                // The first cell is the row key; a later row with the same key replaces the
                // earlier cells but keeps the key's first place in Keys.
                string key = cells[0];
                if (!rows.ContainsKey(key))
                {
                    keys.Add(key);
                }
                rows[key] = cells;
            }
        }

        // Row keys in file order.
        public IEnumerable<string> Keys
        {
            get { return keys; }
        }

        internal bool Contains(string key)
        {
            return key != null && rows.ContainsKey(key);
        }

        public T Get<T>(string key, string column)
        {
            string[] cells;
            int index;
            string cell = string.Empty;
            // The index test covers short rows, so a row with fewer cells than the header reads as
            // empty in the missing columns.
            if (key != null && rows.TryGetValue(key, out cells) && columns.TryGetValue(column, out index) && index < cells.Length)
            {
                cell = cells[index];
            }
            return Convert<T>(cell);
        }
    }

    /// <summary>
    /// Splits the text into rows of cells in one character pass, tracking whether the current cell
    /// is inside quotes.
    /// </summary>
    public static Records Parse(string text)
    {
        var lines = new List<string[]>();
        var cells = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        bool wasQuoted = false;
        int i = 0;

        // A leading byte-order mark is skipped so it does not become part of the first column
        // name.
        if (text.Length > 0 && text[0] == '\uFEFF')
        {
            i = 1;
        }

        // Runs one step past the end and treats that step as a newline, so the last row is kept
        // even without a final line break.
        for (; i <= text.Length; i++)
        {
            char c = i < text.Length ? text[i] : '\n';

            if (quoted)
            {
                // Inside quotes a doubled quote is one literal quote and both are consumed, so a
                // quoted a""b yields a"b.
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else if (i < text.Length)
                {
                    // Only real characters land here, so newlines inside quotes stay in the cell
                    // while the end-of-text newline cannot close an unterminated quoted cell.
                    cell.Append(c);
                }
                continue;
            }

            if (c == '"')
            {
                quoted = true;
                wasQuoted = true;
                // An opening quote discards anything already read into the cell.
                cell.Length = 0;
            }
            else if (c == ',' || c == '\n')
            {
                // Quoted cells keep their inner spaces; unquoted cells are trimmed.
                cells.Add(wasQuoted ? cell.ToString() : cell.ToString().Trim());
                cell.Length = 0;
                wasQuoted = false;

                if (c == '\n')
                {
                    // A blank line, one empty cell, is dropped, while a line of only commas is
                    // kept as a row of empty cells.
                    if (cells.Count > 1 || cells[0].Length > 0)
                    {
                        lines.Add(cells.ToArray());
                    }
                    cells.Clear();
                }
            }
            else if (c != '\r' && !wasQuoted)
            {
                // Carriage returns are dropped so CRLF text parses like LF text, and characters
                // after a closing quote are ignored up to the next comma or newline.
                cell.Append(c);
            }
        }

        return new Records(lines);
    }

    /// <summary>
    /// Strings pass through with null turned into empty; for other types an empty cell gives
    /// default(T), such as 0 or false. Only FormatException is caught, so an out-of-range number
    /// such as 3000000000 read as int throws OverflowException to the caller.
    /// </summary>
    internal static T Convert<T>(string value)
    {
        if (typeof(T) == typeof(string))
        {
            return (T)(object)(value ?? string.Empty);
        }

        if (string.IsNullOrEmpty(value))
        {
            return default(T);
        }

        try
        {
            // Invariant culture makes 1.5 parse the same on every device locale.
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            Debug.LogErrorFormat("Configuration value '{0}' is not a {1}", value, typeof(T).Name);
            return default(T);
        }
    }
}

public static class Constants
{
    public enum QualityLevel
    {
        LOW,
        HIGH
    }

    // The elevator's waypoints: the first level and each level after a boss level.
    public static readonly int[] LEVELS = { 1, 4, 7, 10, 13, 16 };

    public static readonly string[] HERO_NAMES =
    {
        "Aldo", "Bertil", "Cedric", "Dagny", "Edda", "Frode", "Gunnar", "Hilda",
        "Ivar", "Jorun", "Knut", "Liv", "Magnus", "Nora", "Olav", "Ragna", "Sigurd", "Tove"
    };

    /// <summary>
    /// A description key and one attribute bonus of a single type.
    /// </summary>
    public class RingModifier
    {
        public readonly string description_key;
        private readonly Attributes.Type type;
        private readonly int value;

        public RingModifier(string description_key, Attributes.Type type, int value)
        {
            this.description_key = description_key;
            this.type = type;
            this.value = value;
        }

        // A new Attributes each time: the equipment keeps and clears the one it gets.
        public Attributes attribute
        {
            get
            {
                // With the table below, durability 3 gives an Attributes with CriticalChance 10
                // and nothing else set.
                var attributes = new Attributes();
                attributes[type] = value;
                return attributes;
            }
        }
    }

    // Index = the ring's durability value; 0 is no ring (a ring of durability 0 is gone).
    public static readonly RingModifier[] ringModifiers =
    {
        new RingModifier("ring", Attributes.Type.Strength, 0),
        new RingModifier("ring_damage", Attributes.Type.Strength, 2),
        new RingModifier("ring_armor", Attributes.Type.Armor, 2),
        new RingModifier("ring_critical", Attributes.Type.CriticalChance, 10),
        new RingModifier("ring_health", Attributes.Type.Health, 2),
        new RingModifier("ring_mana", Attributes.Type.Mana, 10),
    };
}
