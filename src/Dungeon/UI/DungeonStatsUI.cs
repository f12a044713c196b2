/*
 * Shows the dungeon's gold and gems counters and its level label, and pops a one-time notice when
 * gold first reaches the next shop upgrade price. Awake finds the inventory and that price,
 * OnEnable subscribes to inventory change events and writes the current amounts, and each change
 * starts a coroutine that counts the label from the last shown value to the new one over one
 * second.
 */
using System.Collections;

using DataStore2;

using I2.Loc;

using TMPro;

using UnityEngine;

public class DungeonStatsUI : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI gems;

	[SerializeField] TextMeshProUGUI gold;

	[SerializeField] TextMeshProUGUI level;

	DungeonInventory inventory;

	/// <summary>
	/// Gold needed for the next shop level; set to 0 after the notice shows, or at enable when gold
	/// already exceeds it, which turns the check off.
	/// </summary>
	int shopThresholdPrice;

	float duration = 1f;

	/// <summary>
	/// Last value written to the label and the start of the next count animation; -1 until the
	/// first write so any real amount differs.
	/// </summary>
	int currentGold = -1;

	int currentGems = -1;

	void Awake()
	{
		if (!level)
		{
			Debug.LogError("No levels text assigned!");
		}

		if (Dungeon.active != null)
		{
			inventory = Dungeon.active.GetComponent<DungeonInventory>();
            IDungeonData ddata = DungeonState.ddata;
            int shopLevel = ddata.resources.upgrade(UpgradeType.Shop);
            // The config row key is the next shop level, e.g. shop level 2 looks up row "3".
            Query q = Query.Create("Shop_cnf", string.Format("{0:D}", (shopLevel + 1)));
            shopThresholdPrice = Configurations.FindValue<int>(q.Get("price"));

            OnLocalizeEventListener();
		}
	}

	void OnEnable()
	{
		if (inventory != null)
		{
			if (inventory.gold > shopThresholdPrice)
			{
				shopThresholdPrice = 0;
			}
			inventory.OnGoldChanged+=OnGoldChangedListener;
			inventory.OnGemsChanged+=OnGemsChangedListener;
			SetGoldLabelText(inventory.gold);
			SetGemsLabelText(inventory.gems);
		}

		LocalizationManager.OnLocalizeEvent+=OnLocalizeEventListener;
	}

	void OnDisable()
	{
		if (inventory != null)
		{
			inventory.OnGemsChanged-=OnGemsChangedListener;
			inventory.OnGoldChanged-=OnGoldChangedListener;
		}

		LocalizationManager.OnLocalizeEvent-=OnLocalizeEventListener;
	}

	void OnLocalizeEventListener()
	{
		if (Dungeon.active == null)
		{
			return;
		}

		int dungeonLevel = DungeonState.ddata.level;
        if (dungeonLevel <= 0)
        {
            this.level.text = ScriptLocalization.terms.camp.ToUpper();
        }
        else
        {
			// Level 3 shows as "3/16"; zero or below shows the localized camp text instead.
			this.level.text = string.Format("{0:D}/{1:D}", dungeonLevel, 16);
        }
	}

	void OnGoldChangedListener(int gold)
	{
		if (shopThresholdPrice > 0 && gold >= shopThresholdPrice)
		{
			UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.shop_upgrade_available);
			shopThresholdPrice = 0;
		}
		StartCoroutine(Animate(currentGold, gold, SetGoldLabelText));
	}

	void OnGemsChangedListener(int gems)
	{
		StartCoroutine(Animate(currentGems, gems, SetGemsLabelText));
	}

	#region Text label utilities

	void SetGoldLabelText(int gold)
	{
		if (gold != currentGold)
		{
			this.gold.text = string.Format("{0:D}", gold);
			currentGold = gold;
		}
	}

	void SetGemsLabelText(int gems)
	{
		if (gems != currentGems)
		{
			this.gems.text = string.Format("{0:D}", gems);
			currentGems = gems;
		}
	}

	#endregion

	#region Helper functions

	IEnumerator Animate(int start, int end, System.Action<int> function)
	{
		float elapsed = 0;
		while (true)
		{
			// t runs from 0 to 1 over duration; counting 10 to 30 shows about 20 after half a
			// second and exactly 30 on the last step, which ends the loop.
			float t = Mathf.Clamp01(elapsed / duration);
			float value = Mathf.Lerp(start, end, t);
			function(Mathf.RoundToInt(value));
			if (t >= 1)
				break;
			yield return null;
			elapsed += Time.deltaTime;
		}
	}
	#endregion
}
