/*
 * Turns an item into a random potion. Awake builds a positive and a negative list of Modifier
 * instances from the serialized settings. Using the item on a character picks one list by
 * positiveChance and applies one random entry from it. The instances are created once per potion
 * in Awake. The item is marked deleted only when a modifier was actually applied.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Extensions;
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(InteractiveObject))]
public class RandomPotionBehaviour : MonoBehaviour 
{
	private InteractiveObject obj;
	[SerializeField]
	private ScaleModifier uberHero;
	[SerializeField]
	private ScaleModifier miniHero;
	[SerializeField] 
	private float regenRate = 1f;
	[SerializeField] 
	private float regenAmount = 2f;
	[SerializeField] 
	private float regenDuration = 5f;
	[SerializeField]
	private int xpBoost = 25;
	[SerializeField]
	private float chickenDuration;
    [SerializeField]
    private int chickenSpeed = 3;
    [SerializeField]
	private GameObject chickenPrefab;
    [SerializeField]
	private GameObject chickenInEffectPrefab;
    [SerializeField]
	private GameObject chickenOutEffectPrefab;
	[SerializeField] 
	private float slowDuration = 10f;
	[SerializeField] 
	private float slowAmount = 2f;
	[SerializeField] 
	private float hasteDuration = 10f;
	[SerializeField] 
	private float hasteAmount = 2f;
	public GameObject healthRegenEffect;
	public GameObject manaRegenEffect;
	public GameObject poisonedRegenEffect;
	public GameObject gainXpEffect;
	[Range (0f, 1f)]
	public float positiveChance = 0.75f;
	private List<Modifier> negative;
	private List<Modifier> positive;
	public List<PotionModifier> positivePermaModifiers;
	public AudioParameters audioParameter = AudioParameters.None;

	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if(obj == null)
		{
			Debug.LogError("No interactive object component found!");
		}
	
		if (obj != null) {
			obj.OnUseWith += new InteractiveObject.OnDropHandler (OnUseWithListener);
		}

		// regenRate, regenAmount and regenDuration are shared by health regen, mana regen and the
		// poison entry below. Changing any of them affects all three.
		positive = new List<Modifier> () { new RegenModifier (regenRate, regenAmount, regenDuration, RegenType.Health), new RegenModifier (regenRate, regenAmount, regenDuration, RegenType.Mana), new XPBoostModifier () { 
				value = xpBoost, 
				message = I2.Loc.ScriptLocalization.phrases.xp_boost, 
				effectPrefab = gainXpEffect 
			}, 
			new HasteModifier (hasteDuration, hasteAmount),
			new UberModifier (uberHero.effectPrefab, uberHero.duration, uberHero.scale, uberHero.targetCurveDuration, uberHero.restoreCurveDuration, uberHero.targetCurve, uberHero.restoreCurve, uberHero.audio),
			new MiniModifier (miniHero.effectPrefab, miniHero.duration, miniHero.scale, miniHero.targetCurveDuration, miniHero.restoreCurveDuration, miniHero.targetCurve, miniHero.restoreCurve, miniHero.audio)
		};

		// Each inspector PotionModifier adds one permanent stat boost to the positive pool.
		foreach (var item in positivePermaModifiers)
		{
			positive.Add(new PermaStatsModifier(){
				modifier = item.modifier, 
				message = item.message, 
				effectPrefab = item.effect,
				audio = item.audio
			});
		}
			

		negative = new List<Modifier>() {
			new PoisonModifier(regenRate, regenAmount, regenDuration),
			new SlowModifier(slowDuration, slowAmount, true),
			new ChickenModifier(chickenDuration, chickenSpeed, chickenPrefab, chickenInEffectPrefab, chickenOutEffectPrefab)
		};
		
	}
	
	void OnDestroy()
	{
		if (obj != null) {
			obj.OnUseWith -= new InteractiveObject.OnDropHandler (OnUseWithListener);
		}
	}

	bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target)
	{
		Character chr = target.asCharacter();
		if (chr == null)
		{
			return false;
		}
		// A character in any state covered by Character.State.All cannot drink. The message is
		// shown and the potion stays.
		if (chr.IsAny(Character.State.All))
		{
			UIManager.Show(WindowType.TopInfo, I2.Loc.ScriptLocalization.phrases.cant_drink);
			return false;
		}

		// Float Random.Range includes both ends. With positiveChance 0.75, a draw of 0.6 picks the
		// positive list and 0.8 picks the negative one. Even at positiveChance 1, a draw of
		// exactly 1 picks the negative list.
		var collection = Random.Range (0f, 1f) < positiveChance ? positive : negative;
		var mod = collection.TakeOneRandom();
		// A null pick is logged and counts as a failed use, so the potion is not consumed.
		if (mod == null)
		{
			Debug.LogError("null modifier received from listing");
			return false;
		}
		chr.ApplyModifier(mod);

		MasterAudio.PlaySound3DAtVector3 (audioParameter, chr.transform.position);

		obj.deleted = true;
		return true;
	}

	/// <summary>
	/// An inspector entry for one permanent boost. PermaStatsModifier looks up message as a
	/// localization term name.
	/// </summary>
	[System.Serializable]
	public class PotionModifier
	{
		public AttributeModifier modifier;
		public string message;
		public GameObject effect;
		public AudioParameters audio;
	}

	/// <summary>
	/// Holds the curve shapes, durations, scale, effect and sound for a size change. These are
	/// passed field by field to UberModifier and MiniModifier.
	/// </summary>
	[System.Serializable]
	public class ScaleModifier
	{
		public AnimationCurve targetCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float targetCurveDuration;
		public AnimationCurve restoreCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float restoreCurveDuration;
		public float scale;
		public float duration;
		public GameObject effectPrefab;
		public AudioParameters audio;
	}
}
