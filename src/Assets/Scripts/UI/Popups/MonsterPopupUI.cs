/*
 * Fills a monster info popup. Init places it at the Vector2 in Data[0] and clamps it inside
 * UIManager.RectTrasform's rect. Start then looks up the enemy type in Data[1] in the Enemy_cnf
 * configuration and writes its name, description, damage range, health and level range, plus the
 * gem count from Data[2], into the labels.
 */
using TMPro;
using UnityEngine;
using I2.Loc;

public class MonsterPopupUI : UIPanel
{
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private TextMeshProUGUI damage;
    [SerializeField] private TextMeshProUGUI health;
    [SerializeField] private TextMeshProUGUI level;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private TextMeshProUGUI reward;

    #region MonoBehaviour Callbacks

    private void Start()
    {
        string type = Data[1] as string;
        // Unboxing needs Data[2] to hold an int; any other boxed type throws.
        int gems = (int)Data[2];

        Query query = Query.Create("Enemy_cnf", type);
        // Stripping the type suffix gives the id used to build the enemies/{id}_name and
        // enemies/{id}_description localization terms.
        string enemyId = type.Replace("__setA_001_rig_pre", string.Empty);
        string enemyName = ScriptLocalization.Get(string.Format("enemies/{0}_name", enemyId));
        string description = ScriptLocalization.Get(string.Format("enemies/{0}_description", enemyId));

        int health = Configurations.FindValue<int>(query.Get("health"));
        Dice dice = Dice.Parse(Configurations.FindValue<string>(query.Get("damage")), 0);

        int min = 0;
        int max = 0;
        int from = 0;
        int to = 0;

        // min and max receive the damage bounds, which are shown below as "min-max".
        Dice.GetMinMax(dice, out min, out max);

        // A range such as "3-5" sets from to 3 and to to 5, and a single value such as "4" sets
        // both to 4. An empty or missing value leaves both at 0, and any part that fails to parse
        // becomes 0.
        string lvlRange = Configurations.FindValue<string>(query.Get("lvl_range"));
        if (!string.IsNullOrEmpty(lvlRange))
        {
            string[] lvlRanges = lvlRange.Split('-');
            if (lvlRanges.Length > 1)
            {
                int.TryParse(lvlRanges[0], out from);
                int.TryParse(lvlRanges[1], out to);
            }
            else
            {
                int.TryParse(lvlRanges[0], out from);
                to = from;
            }
        }

        // Update ui
        this.name.text = enemyName;
        this.damage.text = string.Format("{0:D}-{1:D}", min, max);
        this.health.text = string.Format("{0:D}", health);
        // Equal bounds print a single number, so the label reads "4" rather than "4-4".
        if (from == to)
        {
            this.level.text = string.Format("{0:D}", from);
        }
        else
        {
            this.level.text = string.Format("{0:D}-{1:D}", from, to);
        }
        this.reward.text = string.Format("{0:D}", gems);

        this.description.text = description ?? "MISSING DESCRIPTION";
    }

    #endregion

    #region UIPanel

    public override void Init()
    {
        RectTransform rect = GetComponent<RectTransform>();
        if (!rect)
        {
            return;
        }
            
        Vector2 position = (Vector2)Data[0];             // Anchor position to set to rect
        rect.anchoredPosition = position;

        Vector3 pos = rect.localPosition;                                               // Localposition to rect
        // The container's rect corners minus this rect's corners bound localPosition, so the
        // popup's edges stay within the container rect.
        Vector3 min = UIManager.RectTrasform.rect.min - rect.rect.min;                  // Minimum limits
        Vector3 max = UIManager.RectTrasform.rect.max - rect.rect.max;                  // Maximum limits

        pos.x = Mathf.Clamp(rect.localPosition.x, min.x, max.x);
        pos.y = Mathf.Clamp(rect.localPosition.y, min.y, max.y);
        rect.localPosition = pos;
    }

    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null)
        {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }

    #endregion
}
