/*
 * Looks up translated text by category and key. Four Get overloads pass a term straight to
 * LocalizationManager.GetTermTranslation, and nested static classes give one read-only property
 * per term. Each property getter hands a literal "category/key" string to the one-argument Get.
 * That overload fills in the right-to-left flag from LocalizationManager.IsRight2Left, a line
 * length of 0 and ignoreNumbers false. No state is kept here and every read makes a fresh lookup,
 * so no call order is needed within this class. What comes back depends wholly on
 * LocalizationManager at the moment of the read.
 */
namespace I2.Loc
{
	/// <summary>
	/// Holds the lookup overloads and one nested static class per term category. Each nested class
	/// name matches the prefix of every key it requests, so consumables.pebble_name asks for
	/// "consumables/pebble_name". Two properties can share a name across categories, as gear.armor
	/// and terms.armor do, because each lives in its own nested class and requests its own key.
	/// </summary>
	public static class ScriptLocalization
	{
		/// <summary>
		/// This is the overload that every property in this file calls. It reads
		/// LocalizationManager.IsRight2Left at the moment of each call and does not cache it. It
		/// then passes 0 as the maximum line length and false as ignoreNumbers. Tracing
		/// Get("terms/ok"): it becomes GetTermTranslation("terms/ok", IsRight2Left, 0, false). Term
		/// goes through as given, with no null or empty check here, so such input gets whatever
		/// GetTermTranslation does with it.
		/// </summary>
		public static string Get( string Term )
		{
			// The positional 0 and false are the same defaults the two-argument overload passes.
			// If they change here, the other short overloads keep their old values, and the
			// properties would behave differently from direct two-argument calls.
			return LocalizationManager.GetTermTranslation(Term, LocalizationManager.IsRight2Left, 0, false);
		}
		/// <summary>
		/// Lets the caller choose the right-to-left flag instead of taking
		/// LocalizationManager.IsRight2Left. The line length stays 0 and ignoreNumbers stays false.
		/// For example, Get("terms/ok", false) passes false even while IsRight2Left is true, so use
		/// this overload when the flag must not follow that setting.
		/// </summary>
		public static string Get (string Term, bool FixForRTL)
		{
			return LocalizationManager.GetTermTranslation (Term, FixForRTL, 0, false);
		}

		/// <summary>
		/// Adds the maximum line length for the right-to-left path and passes it on without any
		/// range check; the shorter overloads pass 0 in this position. Get(term, true, 30) becomes
		/// GetTermTranslation(term, true, 30, false), with ignoreNumbers still false.
		/// </summary>
		public static string Get( string Term, bool FixForRTL, int maxLineLengthForRTL )
		{
			return LocalizationManager.GetTermTranslation (Term, FixForRTL, maxLineLengthForRTL, false);
		}
		/// <summary>
		/// The full form that the other three overloads amount to: each equals a call to this one
		/// with IsRight2Left or the given flag, 0 and false filled in. Every argument goes straight
		/// through, so any checking or failure handling happens inside GetTermTranslation, not
		/// here.
		/// </summary>
		public static string Get (string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreNumbers)
		{
			return LocalizationManager.GetTermTranslation (Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers);
		}

		/// <summary>
		/// Item texts under "consumables/". Each item has exactly three properties: _name,
		/// _description and _srt_description, all built on the item's stem. Adding an item
		/// therefore means adding three getters whose strings follow
		/// "consumables/&lt;stem&gt;_&lt;suffix&gt;". The string literal alone decides the lookup.
		/// Renaming a property changes only the C# name callers use, while editing the literal
		/// changes which term is requested, and the compiler does not compare it with any term
		/// list.
		/// </summary>
		public static class consumables
		{
			/// <summary>
			/// Reads are not cached: each access runs Get again. A caller that stores the returned
			/// string keeps that value even if a later read would return something else.
			/// </summary>
			public static string bearTrapA_description
			{
				get { return ScriptLocalization.Get("consumables/bearTrapA_description"); }
			}
			public static string bearTrapA_name
			{
				get { return ScriptLocalization.Get("consumables/bearTrapA_name"); }
			}
			public static string bearTrapA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/bearTrapA_srt_description"); }
			}
			public static string bearTrapB_description
			{
				get { return ScriptLocalization.Get("consumables/bearTrapB_description"); }
			}
			public static string bearTrapB_name
			{
				get { return ScriptLocalization.Get("consumables/bearTrapB_name"); }
			}
			public static string bearTrapB_srt_description
			{
				get { return ScriptLocalization.Get("consumables/bearTrapB_srt_description"); }
			}
			/// <summary>
			/// This stem contains an underscore itself, so the key is
			/// "consumables/bomb_poison_description". The stem can only be recovered by removing
			/// one of the known suffixes (_name, _description, _srt_description), not by splitting
			/// at the first underscore.
			/// </summary>
			public static string bomb_poison_description
			{
				get { return ScriptLocalization.Get("consumables/bomb_poison_description"); }
			}
			public static string bomb_poison_name
			{
				get { return ScriptLocalization.Get("consumables/bomb_poison_name"); }
			}
			public static string bomb_poison_srt_description
			{
				get { return ScriptLocalization.Get("consumables/bomb_poison_srt_description"); }
			}
			/// <summary>
			/// The letter belongs to the stem, so consu_bottleA_name and consu_bottleB_name request
			/// separate terms, and nothing in this code relates one variant to another.
			/// </summary>
			public static string consu_bottleA_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleA_description"); }
			}
			public static string consu_bottleA_name
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleA_name"); }
			}
			public static string consu_bottleA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleA_srt_description"); }
			}
			public static string consu_bottleB_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleB_description"); }
			}
			public static string consu_bottleB_name
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleB_name"); }
			}
			public static string consu_bottleB_srt_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleB_srt_description"); }
			}
			public static string consu_bottleC_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleC_description"); }
			}
			public static string consu_bottleC_name
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleC_name"); }
			}
			public static string consu_bottleC_srt_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleC_srt_description"); }
			}
			public static string consu_bottleE_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleE_description"); }
			}
			public static string consu_bottleE_name
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleE_name"); }
			}
			public static string consu_bottleE_srt_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleE_srt_description"); }
			}
			public static string consu_bottleF_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleF_description"); }
			}
			public static string consu_bottleF_name
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleF_name"); }
			}
			public static string consu_bottleF_srt_description
			{
				get { return ScriptLocalization.Get("consumables/consu_bottleF_srt_description"); }
			}
			public static string consu_dynamiteA_description
			{
				get { return ScriptLocalization.Get("consumables/consu_dynamiteA_description"); }
			}
			public static string consu_dynamiteA_name
			{
				get { return ScriptLocalization.Get("consumables/consu_dynamiteA_name"); }
			}
			public static string consu_dynamiteA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/consu_dynamiteA_srt_description"); }
			}
			/// <summary>
			/// The four dr stems (drElectro, drFire, drIce, drPoison) follow the same three-suffix
			/// pattern with the capitals exactly as written. Whether keys are matched
			/// case-sensitively is decided by LocalizationManager, not here.
			/// </summary>
			public static string drElectro_description
			{
				get { return ScriptLocalization.Get("consumables/drElectro_description"); }
			}
			public static string drElectro_name
			{
				get { return ScriptLocalization.Get("consumables/drElectro_name"); }
			}
			public static string drElectro_srt_description
			{
				get { return ScriptLocalization.Get("consumables/drElectro_srt_description"); }
			}
			public static string drFire_description
			{
				get { return ScriptLocalization.Get("consumables/drFire_description"); }
			}
			public static string drFire_name
			{
				get { return ScriptLocalization.Get("consumables/drFire_name"); }
			}
			public static string drFire_srt_description
			{
				get { return ScriptLocalization.Get("consumables/drFire_srt_description"); }
			}
			public static string drIce_description
			{
				get { return ScriptLocalization.Get("consumables/drIce_description"); }
			}
			public static string drIce_name
			{
				get { return ScriptLocalization.Get("consumables/drIce_name"); }
			}
			public static string drIce_srt_description
			{
				get { return ScriptLocalization.Get("consumables/drIce_srt_description"); }
			}
			public static string drPoison_description
			{
				get { return ScriptLocalization.Get("consumables/drPoison_description"); }
			}
			public static string drPoison_name
			{
				get { return ScriptLocalization.Get("consumables/drPoison_name"); }
			}
			public static string drPoison_srt_description
			{
				get { return ScriptLocalization.Get("consumables/drPoison_srt_description"); }
			}
			/// <summary>
			/// The food stems run from here to foodWatermelonA. The members are in alphabetical
			/// order, which has no effect at run time because each getter works on its own.
			/// </summary>
			public static string foodBananaA_description
			{
				get { return ScriptLocalization.Get("consumables/foodBananaA_description"); }
			}
			public static string foodBananaA_name
			{
				get { return ScriptLocalization.Get("consumables/foodBananaA_name"); }
			}
			public static string foodBananaA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodBananaA_srt_description"); }
			}
			public static string foodBreadA_description
			{
				get { return ScriptLocalization.Get("consumables/foodBreadA_description"); }
			}
			public static string foodBreadA_name
			{
				get { return ScriptLocalization.Get("consumables/foodBreadA_name"); }
			}
			public static string foodBreadA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodBreadA_srt_description"); }
			}
			public static string foodBreadB_description
			{
				get { return ScriptLocalization.Get("consumables/foodBreadB_description"); }
			}
			public static string foodBreadB_name
			{
				get { return ScriptLocalization.Get("consumables/foodBreadB_name"); }
			}
			public static string foodBreadB_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodBreadB_srt_description"); }
			}
			public static string foodCakeA_description
			{
				get { return ScriptLocalization.Get("consumables/foodCakeA_description"); }
			}
			public static string foodCakeA_name
			{
				get { return ScriptLocalization.Get("consumables/foodCakeA_name"); }
			}
			public static string foodCakeA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodCakeA_srt_description"); }
			}
			public static string foodCarrotA_description
			{
				get { return ScriptLocalization.Get("consumables/foodCarrotA_description"); }
			}
			public static string foodCarrotA_name
			{
				get { return ScriptLocalization.Get("consumables/foodCarrotA_name"); }
			}
			public static string foodCarrotA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodCarrotA_srt_description"); }
			}
			public static string foodCheeseA_description
			{
				get { return ScriptLocalization.Get("consumables/foodCheeseA_description"); }
			}
			public static string foodCheeseA_name
			{
				get { return ScriptLocalization.Get("consumables/foodCheeseA_name"); }
			}
			public static string foodCheeseA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodCheeseA_srt_description"); }
			}
			public static string foodCucumberA_description
			{
				get { return ScriptLocalization.Get("consumables/foodCucumberA_description"); }
			}
			public static string foodCucumberA_name
			{
				get { return ScriptLocalization.Get("consumables/foodCucumberA_name"); }
			}
			public static string foodCucumberA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodCucumberA_srt_description"); }
			}
			public static string foodFishA_description
			{
				get { return ScriptLocalization.Get("consumables/foodFishA_description"); }
			}
			public static string foodFishA_name
			{
				get { return ScriptLocalization.Get("consumables/foodFishA_name"); }
			}
			public static string foodFishA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodFishA_srt_description"); }
			}
			public static string foodIceCreamB_description
			{
				get { return ScriptLocalization.Get("consumables/foodIceCreamB_description"); }
			}
			public static string foodIceCreamB_name
			{
				get { return ScriptLocalization.Get("consumables/foodIceCreamB_name"); }
			}
			public static string foodIceCreamB_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodIceCreamB_srt_description"); }
			}
			public static string foodMilkA_description
			{
				get { return ScriptLocalization.Get("consumables/foodMilkA_description"); }
			}
			public static string foodMilkA_name
			{
				get { return ScriptLocalization.Get("consumables/foodMilkA_name"); }
			}
			public static string foodMilkA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodMilkA_srt_description"); }
			}
			public static string foodPineappleA_description
			{
				get { return ScriptLocalization.Get("consumables/foodPineappleA_description"); }
			}
			public static string foodPineappleA_name
			{
				get { return ScriptLocalization.Get("consumables/foodPineappleA_name"); }
			}
			public static string foodPineappleA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodPineappleA_srt_description"); }
			}
			public static string foodSoupA_description
			{
				get { return ScriptLocalization.Get("consumables/foodSoupA_description"); }
			}
			public static string foodSoupA_name
			{
				get { return ScriptLocalization.Get("consumables/foodSoupA_name"); }
			}
			public static string foodSoupA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodSoupA_srt_description"); }
			}
			public static string foodWatermelonA_description
			{
				get { return ScriptLocalization.Get("consumables/foodWatermelonA_description"); }
			}
			public static string foodWatermelonA_name
			{
				get { return ScriptLocalization.Get("consumables/foodWatermelonA_name"); }
			}
			public static string foodWatermelonA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/foodWatermelonA_srt_description"); }
			}
			public static string lightbulp_description
			{
				get { return ScriptLocalization.Get("consumables/lightbulp_description"); }
			}
			public static string lightbulp_name
			{
				get { return ScriptLocalization.Get("consumables/lightbulp_name"); }
			}
			public static string lightbulp_srt_description
			{
				get { return ScriptLocalization.Get("consumables/lightbulp_srt_description"); }
			}
			public static string pebble_description
			{
				get { return ScriptLocalization.Get("consumables/pebble_description"); }
			}
			public static string pebble_name
			{
				get { return ScriptLocalization.Get("consumables/pebble_name"); }
			}
			public static string pebble_srt_description
			{
				get { return ScriptLocalization.Get("consumables/pebble_srt_description"); }
			}
			public static string pickaxe_description
			{
				get { return ScriptLocalization.Get("consumables/pickaxe_description"); }
			}
			public static string pickaxe_name
			{
				get { return ScriptLocalization.Get("consumables/pickaxe_name"); }
			}
			public static string pickaxe_srt_description
			{
				get { return ScriptLocalization.Get("consumables/pickaxe_srt_description"); }
			}
			public static string snowhead_description
			{
				get { return ScriptLocalization.Get("consumables/snowhead_description"); }
			}
			public static string snowhead_name
			{
				get { return ScriptLocalization.Get("consumables/snowhead_name"); }
			}
			public static string snowhead_srt_description
			{
				get { return ScriptLocalization.Get("consumables/snowhead_srt_description"); }
			}
			/// <summary>
			/// Last consumable. A new item added after it needs only its three getters, since
			/// nothing in this file lists or counts the members.
			/// </summary>
			public static string wrenchA_description
			{
				get { return ScriptLocalization.Get("consumables/wrenchA_description"); }
			}
			public static string wrenchA_name
			{
				get { return ScriptLocalization.Get("consumables/wrenchA_name"); }
			}
			public static string wrenchA_srt_description
			{
				get { return ScriptLocalization.Get("consumables/wrenchA_srt_description"); }
			}
		}

		/// <summary>
		/// Enemy texts come in pairs, _description and _name, under "enemies/"; unlike consumables
		/// and runes, there is no _srt_description form. Variant letters belong to the stem, as in
		/// crabbyA and crabbyB or mushyA, mushyB and mushyE, so each variant is a separate term
		/// with its own pair of getters.
		/// </summary>
		public static class enemies
		{
			/// <summary>
			/// Example of the pair layout: this getter asks for "enemies/ballerinaA_description"
			/// and the next for "enemies/ballerinaA_name". Both go through the one-argument Get, so
			/// both use LocalizationManager.IsRight2Left as read at that moment.
			/// </summary>
			public static string ballerinaA_description
			{
				get { return ScriptLocalization.Get("enemies/ballerinaA_description"); }
			}
			public static string ballerinaA_name
			{
				get { return ScriptLocalization.Get("enemies/ballerinaA_name"); }
			}
			public static string battyA_description
			{
				get { return ScriptLocalization.Get("enemies/battyA_description"); }
			}
			public static string battyA_name
			{
				get { return ScriptLocalization.Get("enemies/battyA_name"); }
			}
			public static string birdyA_description
			{
				get { return ScriptLocalization.Get("enemies/birdyA_description"); }
			}
			public static string birdyA_name
			{
				get { return ScriptLocalization.Get("enemies/birdyA_name"); }
			}
			public static string capelingA_description
			{
				get { return ScriptLocalization.Get("enemies/capelingA_description"); }
			}
			public static string capelingA_name
			{
				get { return ScriptLocalization.Get("enemies/capelingA_name"); }
			}
			public static string crabbyA_description
			{
				get { return ScriptLocalization.Get("enemies/crabbyA_description"); }
			}
			public static string crabbyA_name
			{
				get { return ScriptLocalization.Get("enemies/crabbyA_name"); }
			}
			public static string crabbyB_description
			{
				get { return ScriptLocalization.Get("enemies/crabbyB_description"); }
			}
			public static string crabbyB_name
			{
				get { return ScriptLocalization.Get("enemies/crabbyB_name"); }
			}
			public static string dragonA_description
			{
				get { return ScriptLocalization.Get("enemies/dragonA_description"); }
			}
			public static string dragonA_name
			{
				get { return ScriptLocalization.Get("enemies/dragonA_name"); }
			}
			public static string eleFireA_description
			{
				get { return ScriptLocalization.Get("enemies/eleFireA_description"); }
			}
			public static string eleFireA_name
			{
				get { return ScriptLocalization.Get("enemies/eleFireA_name"); }
			}
			/// <summary>
			/// fisterA, fisterB and fisterC share a prefix but are unrelated in code. Each property
			/// hard-codes its own literal rather than building it from the letter.
			/// </summary>
			public static string fisterA_description
			{
				get { return ScriptLocalization.Get("enemies/fisterA_description"); }
			}
			public static string fisterA_name
			{
				get { return ScriptLocalization.Get("enemies/fisterA_name"); }
			}
			public static string fisterB_description
			{
				get { return ScriptLocalization.Get("enemies/fisterB_description"); }
			}
			public static string fisterB_name
			{
				get { return ScriptLocalization.Get("enemies/fisterB_name"); }
			}
			public static string fisterC_description
			{
				get { return ScriptLocalization.Get("enemies/fisterC_description"); }
			}
			public static string fisterC_name
			{
				get { return ScriptLocalization.Get("enemies/fisterC_name"); }
			}
			/// <summary>
			/// Stems are taken exactly as written, so this requests "enemies/forgA_description".
			/// </summary>
			public static string forgA_description
			{
				get { return ScriptLocalization.Get("enemies/forgA_description"); }
			}
			public static string forgA_name
			{
				get { return ScriptLocalization.Get("enemies/forgA_name"); }
			}
			public static string forgB_description
			{
				get { return ScriptLocalization.Get("enemies/forgB_description"); }
			}
			public static string forgB_name
			{
				get { return ScriptLocalization.Get("enemies/forgB_name"); }
			}
			public static string forgD_description
			{
				get { return ScriptLocalization.Get("enemies/forgD_description"); }
			}
			public static string forgD_name
			{
				get { return ScriptLocalization.Get("enemies/forgD_name"); }
			}
			public static string hotdogA_description
			{
				get { return ScriptLocalization.Get("enemies/hotdogA_description"); }
			}
			public static string hotdogA_name
			{
				get { return ScriptLocalization.Get("enemies/hotdogA_name"); }
			}
			public static string lickerA_description
			{
				get { return ScriptLocalization.Get("enemies/lickerA_description"); }
			}
			public static string lickerA_name
			{
				get { return ScriptLocalization.Get("enemies/lickerA_name"); }
			}
			public static string mosskiltoA_description
			{
				get { return ScriptLocalization.Get("enemies/mosskiltoA_description"); }
			}
			public static string mosskiltoA_name
			{
				get { return ScriptLocalization.Get("enemies/mosskiltoA_name"); }
			}
			public static string mosskiltoB_description
			{
				get { return ScriptLocalization.Get("enemies/mosskiltoB_description"); }
			}
			public static string mosskiltoB_name
			{
				get { return ScriptLocalization.Get("enemies/mosskiltoB_name"); }
			}
			public static string mushyA_description
			{
				get { return ScriptLocalization.Get("enemies/mushyA_description"); }
			}
			public static string mushyA_name
			{
				get { return ScriptLocalization.Get("enemies/mushyA_name"); }
			}
			public static string mushyB_description
			{
				get { return ScriptLocalization.Get("enemies/mushyB_description"); }
			}
			public static string mushyB_name
			{
				get { return ScriptLocalization.Get("enemies/mushyB_name"); }
			}
			public static string mushyE_description
			{
				get { return ScriptLocalization.Get("enemies/mushyE_description"); }
			}
			public static string mushyE_name
			{
				get { return ScriptLocalization.Get("enemies/mushyE_name"); }
			}
			public static string octopyA_description
			{
				get { return ScriptLocalization.Get("enemies/octopyA_description"); }
			}
			public static string octopyA_name
			{
				get { return ScriptLocalization.Get("enemies/octopyA_name"); }
			}
			public static string panderpA_description
			{
				get { return ScriptLocalization.Get("enemies/panderpA_description"); }
			}
			public static string panderpA_name
			{
				get { return ScriptLocalization.Get("enemies/panderpA_name"); }
			}
			public static string slashrabbitA_description
			{
				get { return ScriptLocalization.Get("enemies/slashrabbitA_description"); }
			}
			public static string slashrabbitA_name
			{
				get { return ScriptLocalization.Get("enemies/slashrabbitA_name"); }
			}
			/// <summary>
			/// Within each pair, _description comes before _name only because of alphabetical
			/// order. Callers may read them in any order, as neither read depends on the other.
			/// </summary>
			public static string spawnerA_description
			{
				get { return ScriptLocalization.Get("enemies/spawnerA_description"); }
			}
			public static string spawnerA_name
			{
				get { return ScriptLocalization.Get("enemies/spawnerA_name"); }
			}
			public static string tursnailA_description
			{
				get { return ScriptLocalization.Get("enemies/tursnailA_description"); }
			}
			public static string tursnailA_name
			{
				get { return ScriptLocalization.Get("enemies/tursnailA_name"); }
			}
			public static string woodyA_description
			{
				get { return ScriptLocalization.Get("enemies/woodyA_description"); }
			}
			public static string woodyA_name
			{
				get { return ScriptLocalization.Get("enemies/woodyA_name"); }
			}
			public static string woodyB_description
			{
				get { return ScriptLocalization.Get("enemies/woodyB_description"); }
			}
			public static string woodyB_name
			{
				get { return ScriptLocalization.Get("enemies/woodyB_name"); }
			}
			/// <summary>
			/// wormyA and wormyB, like the other lettered enemies, each request their own
			/// _description and _name keys.
			/// </summary>
			public static string wormyA_description
			{
				get { return ScriptLocalization.Get("enemies/wormyA_description"); }
			}
			public static string wormyA_name
			{
				get { return ScriptLocalization.Get("enemies/wormyA_name"); }
			}
			public static string wormyB_description
			{
				get { return ScriptLocalization.Get("enemies/wormyB_description"); }
			}
			public static string wormyB_name
			{
				get { return ScriptLocalization.Get("enemies/wormyB_name"); }
			}
		}

		/// <summary>
		/// Explanation texts under "explanations/", one property per key, each key ending in
		/// _explanation. Unlike the item classes there are no name and description groups; each
		/// property stands alone. So rune_damage_explanation and weapon_damage_explanation are
		/// separate terms even though both names mention damage.
		/// </summary>
		public static class explanations
		{
			public static string armor_explanation
			{
				get { return ScriptLocalization.Get("explanations/armor_explanation"); }
			}
			public static string backpack_explanation
			{
				get { return ScriptLocalization.Get("explanations/backpack_explanation"); }
			}
			public static string block_explanation
			{
				get { return ScriptLocalization.Get("explanations/block_explanation"); }
			}
			public static string critical_explanation
			{
				get { return ScriptLocalization.Get("explanations/critical_explanation"); }
			}
			public static string damage_explanation
			{
				get { return ScriptLocalization.Get("explanations/damage_explanation"); }
			}
			public static string durability_explanation
			{
				get { return ScriptLocalization.Get("explanations/durability_explanation"); }
			}
			public static string health_explanation
			{
				get { return ScriptLocalization.Get("explanations/health_explanation"); }
			}
			/// <summary>
			/// Separate from armor_explanation: the whole property name, underscores included,
			/// becomes the key, so "explanations/helmet_armor_explanation" and
			/// "explanations/armor_explanation" are looked up independently.
			/// </summary>
			public static string helmet_armor_explanation
			{
				get { return ScriptLocalization.Get("explanations/helmet_armor_explanation"); }
			}
			public static string hero_name_explanation
			{
				get { return ScriptLocalization.Get("explanations/hero_name_explanation"); }
			}
			public static string hitpoints_explanation
			{
				get { return ScriptLocalization.Get("explanations/hitpoints_explanation"); }
			}
			public static string level_locked_explanation
			{
				get { return ScriptLocalization.Get("explanations/level_locked_explanation"); }
			}
			public static string mana_explanation
			{
				get { return ScriptLocalization.Get("explanations/mana_explanation"); }
			}
			public static string power_explanation
			{
				get { return ScriptLocalization.Get("explanations/power_explanation"); }
			}
			/// <summary>
			/// The rune_ prefix here is just part of a key in this category. It does not send the
			/// lookup to the runes class, whose keys begin with "runes/".
			/// </summary>
			public static string rune_cooldown_explanation
			{
				get { return ScriptLocalization.Get("explanations/rune_cooldown_explanation"); }
			}
			public static string rune_damage_explanation
			{
				get { return ScriptLocalization.Get("explanations/rune_damage_explanation"); }
			}
			public static string rune_elemental_explanation
			{
				get { return ScriptLocalization.Get("explanations/rune_elemental_explanation"); }
			}
			public static string rune_healing_explanation
			{
				get { return ScriptLocalization.Get("explanations/rune_healing_explanation"); }
			}
			public static string rune_mana_cost_explanation
			{
				get { return ScriptLocalization.Get("explanations/rune_mana_cost_explanation"); }
			}
			public static string speed_explanation
			{
				get { return ScriptLocalization.Get("explanations/speed_explanation"); }
			}
			public static string strength_explanation
			{
				get { return ScriptLocalization.Get("explanations/strength_explanation"); }
			}
			public static string weapon_damage_explanation
			{
				get { return ScriptLocalization.Get("explanations/weapon_damage_explanation"); }
			}
			public static string weapon_elemental_explanation
			{
				get { return ScriptLocalization.Get("explanations/weapon_elemental_explanation"); }
			}
			public static string xp_explanation
			{
				get { return ScriptLocalization.Get("explanations/xp_explanation"); }
			}
		}

		/// <summary>
		/// Six properties under the "extra/" prefix. The getters add no formatting or parameters,
		/// so any detail a caller wants in the message, such as an item or hero, has to be joined
		/// to the returned string by the caller.
		/// </summary>
		public static class extra
		{
			public static string could_not_buy_item
			{
				get { return ScriptLocalization.Get("extra/could_not_buy_item"); }
			}
			/// <summary>
			/// Reading this property only returns text; nothing in this code signals or throws.
			/// error and error_occurred request two different keys.
			/// </summary>
			public static string error
			{
				get { return ScriptLocalization.Get("extra/error"); }
			}
			public static string error_occurred
			{
				get { return ScriptLocalization.Get("extra/error_occurred"); }
			}
			public static string error_sending_hero
			{
				get { return ScriptLocalization.Get("extra/error_sending_hero"); }
			}
			public static string exit_game
			{
				get { return ScriptLocalization.Get("extra/exit_game"); }
			}
			public static string save_error
			{
				get { return ScriptLocalization.Get("extra/save_error"); }
			}
		}

		/// <summary>
		/// Equipment texts in three shapes: bare words (armor, helmet, shield, sword and the
		/// materials cardboard, crystal, heroic, iron, stone and wood), material_slot combinations
		/// such as iron_sword, and lettered descriptions plus ring texts. Each is a separate key
		/// under "gear/". So a combined label like iron_sword is its own term, not the iron and
		/// sword texts joined together by this code.
		/// </summary>
		public static class gear
		{
			/// <summary>
			/// Same property name as terms.armor but a different key, "gear/armor". Callers pick
			/// one by naming the nested class: ScriptLocalization.gear.armor or
			/// ScriptLocalization.terms.armor.
			/// </summary>
			public static string armor
			{
				get { return ScriptLocalization.Get("gear/armor"); }
			}
			/// <summary>
			/// Lettered descriptions run A to F for armor, and likewise for helmet, shield and
			/// sword. Only the _description form has getters for these lettered entries in this
			/// class.
			/// </summary>
			public static string armorA_description
			{
				get { return ScriptLocalization.Get("gear/armorA_description"); }
			}
			public static string armorB_description
			{
				get { return ScriptLocalization.Get("gear/armorB_description"); }
			}
			public static string armorC_description
			{
				get { return ScriptLocalization.Get("gear/armorC_description"); }
			}
			public static string armorD_description
			{
				get { return ScriptLocalization.Get("gear/armorD_description"); }
			}
			public static string armorE_description
			{
				get { return ScriptLocalization.Get("gear/armorE_description"); }
			}
			public static string armorF_description
			{
				get { return ScriptLocalization.Get("gear/armorF_description"); }
			}
			/// <summary>
			/// The material word on its own. The cardboard_armor, cardboard_helmet,
			/// cardboard_shield and cardboard_sword getters that follow request their own keys
			/// rather than joining this text to a slot word.
			/// </summary>
			public static string cardboard
			{
				get { return ScriptLocalization.Get("gear/cardboard"); }
			}
			public static string cardboard_armor
			{
				get { return ScriptLocalization.Get("gear/cardboard_armor"); }
			}
			public static string cardboard_helmet
			{
				get { return ScriptLocalization.Get("gear/cardboard_helmet"); }
			}
			public static string cardboard_shield
			{
				get { return ScriptLocalization.Get("gear/cardboard_shield"); }
			}
			public static string cardboard_sword
			{
				get { return ScriptLocalization.Get("gear/cardboard_sword"); }
			}
			public static string crystal
			{
				get { return ScriptLocalization.Get("gear/crystal"); }
			}
			public static string crystal_armor
			{
				get { return ScriptLocalization.Get("gear/crystal_armor"); }
			}
			public static string crystal_helmet
			{
				get { return ScriptLocalization.Get("gear/crystal_helmet"); }
			}
			public static string crystal_shield
			{
				get { return ScriptLocalization.Get("gear/crystal_shield"); }
			}
			public static string crystal_sword
			{
				get { return ScriptLocalization.Get("gear/crystal_sword"); }
			}
			public static string helmet
			{
				get { return ScriptLocalization.Get("gear/helmet"); }
			}
			public static string helmetA_description
			{
				get { return ScriptLocalization.Get("gear/helmetA_description"); }
			}
			public static string helmetB_description
			{
				get { return ScriptLocalization.Get("gear/helmetB_description"); }
			}
			public static string helmetC_description
			{
				get { return ScriptLocalization.Get("gear/helmetC_description"); }
			}
			public static string helmetD_description
			{
				get { return ScriptLocalization.Get("gear/helmetD_description"); }
			}
			public static string helmetE_description
			{
				get { return ScriptLocalization.Get("gear/helmetE_description"); }
			}
			public static string helmetF_description
			{
				get { return ScriptLocalization.Get("gear/helmetF_description"); }
			}
			/// <summary>
			/// heroic, like the other material words, has its own key and four slot combinations,
			/// each requested with its full literal such as "gear/heroic_sword".
			/// </summary>
			public static string heroic
			{
				get { return ScriptLocalization.Get("gear/heroic"); }
			}
			public static string heroic_armor
			{
				get { return ScriptLocalization.Get("gear/heroic_armor"); }
			}
			public static string heroic_helmet
			{
				get { return ScriptLocalization.Get("gear/heroic_helmet"); }
			}
			public static string heroic_shield
			{
				get { return ScriptLocalization.Get("gear/heroic_shield"); }
			}
			public static string heroic_sword
			{
				get { return ScriptLocalization.Get("gear/heroic_sword"); }
			}
			public static string iron
			{
				get { return ScriptLocalization.Get("gear/iron"); }
			}
			public static string iron_armor
			{
				get { return ScriptLocalization.Get("gear/iron_armor"); }
			}
			public static string iron_helmet
			{
				get { return ScriptLocalization.Get("gear/iron_helmet"); }
			}
			public static string iron_shield
			{
				get { return ScriptLocalization.Get("gear/iron_shield"); }
			}
			public static string iron_sword
			{
				get { return ScriptLocalization.Get("gear/iron_sword"); }
			}
			/// <summary>
			/// Ring texts are keyed by stat: there are ring_armor, ring_critical, ring_damage,
			/// ring_health and ring_mana descriptions, and a single ring_name that is not split by
			/// stat.
			/// </summary>
			public static string ring_armor_description
			{
				get { return ScriptLocalization.Get("gear/ring_armor_description"); }
			}
			public static string ring_critical_description
			{
				get { return ScriptLocalization.Get("gear/ring_critical_description"); }
			}
			public static string ring_damage_description
			{
				get { return ScriptLocalization.Get("gear/ring_damage_description"); }
			}
			public static string ring_health_description
			{
				get { return ScriptLocalization.Get("gear/ring_health_description"); }
			}
			public static string ring_mana_description
			{
				get { return ScriptLocalization.Get("gear/ring_mana_description"); }
			}
			public static string ring_name
			{
				get { return ScriptLocalization.Get("gear/ring_name"); }
			}
			public static string shield
			{
				get { return ScriptLocalization.Get("gear/shield"); }
			}
			public static string shieldA_description
			{
				get { return ScriptLocalization.Get("gear/shieldA_description"); }
			}
			public static string shieldB_description
			{
				get { return ScriptLocalization.Get("gear/shieldB_description"); }
			}
			public static string shieldC_description
			{
				get { return ScriptLocalization.Get("gear/shieldC_description"); }
			}
			public static string shieldD_description
			{
				get { return ScriptLocalization.Get("gear/shieldD_description"); }
			}
			public static string shieldE_description
			{
				get { return ScriptLocalization.Get("gear/shieldE_description"); }
			}
			public static string shieldF_description
			{
				get { return ScriptLocalization.Get("gear/shieldF_description"); }
			}
			/// <summary>
			/// stick and wood_stick are two separate keys; among these getters only wood has a
			/// _stick combination.
			/// </summary>
			public static string stick
			{
				get { return ScriptLocalization.Get("gear/stick"); }
			}
			public static string stone
			{
				get { return ScriptLocalization.Get("gear/stone"); }
			}
			public static string stone_armor
			{
				get { return ScriptLocalization.Get("gear/stone_armor"); }
			}
			public static string stone_helmet
			{
				get { return ScriptLocalization.Get("gear/stone_helmet"); }
			}
			public static string stone_shield
			{
				get { return ScriptLocalization.Get("gear/stone_shield"); }
			}
			public static string stone_sword
			{
				get { return ScriptLocalization.Get("gear/stone_sword"); }
			}
			public static string sword
			{
				get { return ScriptLocalization.Get("gear/sword"); }
			}
			public static string swordA_description
			{
				get { return ScriptLocalization.Get("gear/swordA_description"); }
			}
			public static string swordB_description
			{
				get { return ScriptLocalization.Get("gear/swordB_description"); }
			}
			public static string swordC_description
			{
				get { return ScriptLocalization.Get("gear/swordC_description"); }
			}
			public static string swordD_description
			{
				get { return ScriptLocalization.Get("gear/swordD_description"); }
			}
			public static string swordE_description
			{
				get { return ScriptLocalization.Get("gear/swordE_description"); }
			}
			public static string swordF_description
			{
				get { return ScriptLocalization.Get("gear/swordF_description"); }
			}
			/// <summary>
			/// wood has _armor, _helmet, _shield, _stick and _sword getters; the stick one sits
			/// between shield and sword because of alphabetical order.
			/// </summary>
			public static string wood
			{
				get { return ScriptLocalization.Get("gear/wood"); }
			}
			public static string wood_armor
			{
				get { return ScriptLocalization.Get("gear/wood_armor"); }
			}
			public static string wood_helmet
			{
				get { return ScriptLocalization.Get("gear/wood_helmet"); }
			}
			public static string wood_shield
			{
				get { return ScriptLocalization.Get("gear/wood_shield"); }
			}
			public static string wood_stick
			{
				get { return ScriptLocalization.Get("gear/wood_stick"); }
			}
			public static string wood_sword
			{
				get { return ScriptLocalization.Get("gear/wood_sword"); }
			}
		}

		/// <summary>
		/// Numbered hints hint1 to hint44, each number exactly once, listed in string order (hint1,
		/// hint10 to hint19, hint2, hint20 and so on), so a property's position says nothing about
		/// its number. There is no indexer, so code that picks a hint by number can build the key
		/// itself. For n = 7, "hints/hint" + n gives "hints/hint7", the same key the hint7 property
		/// passes to Get.
		/// </summary>
		public static class hints
		{
			/// <summary>
			/// The numbers are not zero-padded: this requests "hints/hint1", not "hints/hint01".
			/// That matters when a key is built from a number.
			/// </summary>
			public static string hint1
			{
				get { return ScriptLocalization.Get("hints/hint1"); }
			}
			public static string hint10
			{
				get { return ScriptLocalization.Get("hints/hint10"); }
			}
			public static string hint11
			{
				get { return ScriptLocalization.Get("hints/hint11"); }
			}
			public static string hint12
			{
				get { return ScriptLocalization.Get("hints/hint12"); }
			}
			public static string hint13
			{
				get { return ScriptLocalization.Get("hints/hint13"); }
			}
			public static string hint14
			{
				get { return ScriptLocalization.Get("hints/hint14"); }
			}
			public static string hint15
			{
				get { return ScriptLocalization.Get("hints/hint15"); }
			}
			public static string hint16
			{
				get { return ScriptLocalization.Get("hints/hint16"); }
			}
			public static string hint17
			{
				get { return ScriptLocalization.Get("hints/hint17"); }
			}
			public static string hint18
			{
				get { return ScriptLocalization.Get("hints/hint18"); }
			}
			public static string hint19
			{
				get { return ScriptLocalization.Get("hints/hint19"); }
			}
			/// <summary>
			/// hint2 comes after hint19 only because of string ordering; reordering these members
			/// changes nothing at run time.
			/// </summary>
			public static string hint2
			{
				get { return ScriptLocalization.Get("hints/hint2"); }
			}
			public static string hint20
			{
				get { return ScriptLocalization.Get("hints/hint20"); }
			}
			public static string hint21
			{
				get { return ScriptLocalization.Get("hints/hint21"); }
			}
			public static string hint22
			{
				get { return ScriptLocalization.Get("hints/hint22"); }
			}
			public static string hint23
			{
				get { return ScriptLocalization.Get("hints/hint23"); }
			}
			public static string hint24
			{
				get { return ScriptLocalization.Get("hints/hint24"); }
			}
			public static string hint25
			{
				get { return ScriptLocalization.Get("hints/hint25"); }
			}
			public static string hint26
			{
				get { return ScriptLocalization.Get("hints/hint26"); }
			}
			public static string hint27
			{
				get { return ScriptLocalization.Get("hints/hint27"); }
			}
			public static string hint28
			{
				get { return ScriptLocalization.Get("hints/hint28"); }
			}
			public static string hint29
			{
				get { return ScriptLocalization.Get("hints/hint29"); }
			}
			public static string hint3
			{
				get { return ScriptLocalization.Get("hints/hint3"); }
			}
			public static string hint30
			{
				get { return ScriptLocalization.Get("hints/hint30"); }
			}
			public static string hint31
			{
				get { return ScriptLocalization.Get("hints/hint31"); }
			}
			public static string hint32
			{
				get { return ScriptLocalization.Get("hints/hint32"); }
			}
			public static string hint33
			{
				get { return ScriptLocalization.Get("hints/hint33"); }
			}
			public static string hint34
			{
				get { return ScriptLocalization.Get("hints/hint34"); }
			}
			public static string hint35
			{
				get { return ScriptLocalization.Get("hints/hint35"); }
			}
			public static string hint36
			{
				get { return ScriptLocalization.Get("hints/hint36"); }
			}
			public static string hint37
			{
				get { return ScriptLocalization.Get("hints/hint37"); }
			}
			public static string hint38
			{
				get { return ScriptLocalization.Get("hints/hint38"); }
			}
			public static string hint39
			{
				get { return ScriptLocalization.Get("hints/hint39"); }
			}
			public static string hint4
			{
				get { return ScriptLocalization.Get("hints/hint4"); }
			}
			/// <summary>
			/// hint40 to hint44 are the highest numbers with getters. A built key such as
			/// "hints/hint45" passes through Get like any other string, and what comes back is up
			/// to LocalizationManager.
			/// </summary>
			public static string hint40
			{
				get { return ScriptLocalization.Get("hints/hint40"); }
			}
			public static string hint41
			{
				get { return ScriptLocalization.Get("hints/hint41"); }
			}
			public static string hint42
			{
				get { return ScriptLocalization.Get("hints/hint42"); }
			}
			public static string hint43
			{
				get { return ScriptLocalization.Get("hints/hint43"); }
			}
			public static string hint44
			{
				get { return ScriptLocalization.Get("hints/hint44"); }
			}
			public static string hint5
			{
				get { return ScriptLocalization.Get("hints/hint5"); }
			}
			public static string hint6
			{
				get { return ScriptLocalization.Get("hints/hint6"); }
			}
			public static string hint7
			{
				get { return ScriptLocalization.Get("hints/hint7"); }
			}
			public static string hint8
			{
				get { return ScriptLocalization.Get("hints/hint8"); }
			}
			/// <summary>
			/// Last member of hints in string order, though 9 is not the highest number.
			/// </summary>
			public static string hint9
			{
				get { return ScriptLocalization.Get("hints/hint9"); }
			}
		}

		/// <summary>
		/// Sentences and labels under "phrases/". Some keys share a prefix, such as the tap_
		/// prompts, the _upgrade texts and the three death_puhekupla keys. Unlike hints, those
		/// numbered keys are padded to two digits, so building one from n needs n.ToString("00"):
		/// for n = 2 that gives "phrases/death_puhekupla_02".
		/// </summary>
		public static class phrases
		{
			public static string backpack_upgrade
			{
				get { return ScriptLocalization.Get("phrases/backpack_upgrade"); }
			}
			public static string beat_more
			{
				get { return ScriptLocalization.Get("phrases/beat_more"); }
			}
			public static string block_chance
			{
				get { return ScriptLocalization.Get("phrases/block_chance"); }
			}
			public static string blocked_route
			{
				get { return ScriptLocalization.Get("phrases/blocked_route"); }
			}
			public static string boss_level
			{
				get { return ScriptLocalization.Get("phrases/boss_level"); }
			}
			public static string by_ralsato_games
			{
				get { return ScriptLocalization.Get("phrases/by_ralsato_games"); }
			}
			public static string cant_drink
			{
				get { return ScriptLocalization.Get("phrases/cant_drink"); }
			}
			public static string change_language
			{
				get { return ScriptLocalization.Get("phrases/change_language"); }
			}
			public static string critical_chance
			{
				get { return ScriptLocalization.Get("phrases/critical_chance"); }
			}
			/// <summary>
			/// The property names carry the same padding, so death_puhekupla_01 is both the C# name
			/// and the key suffix.
			/// </summary>
			public static string death_puhekupla_01
			{
				get { return ScriptLocalization.Get("phrases/death_puhekupla_01"); }
			}
			public static string death_puhekupla_02
			{
				get { return ScriptLocalization.Get("phrases/death_puhekupla_02"); }
			}
			public static string death_puhekupla_03
			{
				get { return ScriptLocalization.Get("phrases/death_puhekupla_03"); }
			}
			public static string drag_to_drop
			{
				get { return ScriptLocalization.Get("phrases/drag_to_drop"); }
			}
			public static string dungeon_level
			{
				get { return ScriptLocalization.Get("phrases/dungeon_level"); }
			}
			public static string elevator_fee
			{
				get { return ScriptLocalization.Get("phrases/elevator_fee"); }
			}
			public static string elevator_upkeep_dialog
			{
				get { return ScriptLocalization.Get("phrases/elevator_upkeep_dialog"); }
			}
			public static string game_reset
			{
				get { return ScriptLocalization.Get("phrases/game_reset"); }
			}
			public static string health_full
			{
				get { return ScriptLocalization.Get("phrases/health_full"); }
			}
			/// <summary>
			/// health_upgrade and the other _upgrade phrases are separate fixed texts. The getter
			/// takes no amount, so any number shown beside them comes from the caller.
			/// </summary>
			public static string health_upgrade
			{
				get { return ScriptLocalization.Get("phrases/health_upgrade"); }
			}
			public static string hero_info
			{
				get { return ScriptLocalization.Get("phrases/hero_info"); }
			}
			/// <summary>
			/// hero_tails and hero_tails_in_levels are separate terms; this code does not build the
			/// second from the first.
			/// </summary>
			public static string hero_tails
			{
				get { return ScriptLocalization.Get("phrases/hero_tails"); }
			}
			public static string hero_tails_in_levels
			{
				get { return ScriptLocalization.Get("phrases/hero_tails_in_levels"); }
			}
			public static string hero_upgrades
			{
				get { return ScriptLocalization.Get("phrases/hero_upgrades"); }
			}
			public static string horrible_news
			{
				get { return ScriptLocalization.Get("phrases/horrible_news"); }
			}
			public static string last_best_hope
			{
				get { return ScriptLocalization.Get("phrases/last_best_hope"); }
			}
			public static string level_up
			{
				get { return ScriptLocalization.Get("phrases/level_up"); }
			}
			public static string long_press_info
			{
				get { return ScriptLocalization.Get("phrases/long_press_info"); }
			}
			public static string mana_cost
			{
				get { return ScriptLocalization.Get("phrases/mana_cost"); }
			}
			public static string mana_full
			{
				get { return ScriptLocalization.Get("phrases/mana_full"); }
			}
			public static string new_hero
			{
				get { return ScriptLocalization.Get("phrases/new_hero"); }
			}
			public static string next_level_unlocks
			{
				get { return ScriptLocalization.Get("phrases/next_level_unlocks"); }
			}
			public static string next_reward
			{
				get { return ScriptLocalization.Get("phrases/next_reward"); }
			}
			public static string out_of_stock
			{
				get { return ScriptLocalization.Get("phrases/out_of_stock"); }
			}
			public static string pinch_to_zoom
			{
				get { return ScriptLocalization.Get("phrases/pinch_to_zoom"); }
			}
			public static string power_upgrade
			{
				get { return ScriptLocalization.Get("phrases/power_upgrade"); }
			}
			public static string purchase_a_hero_tail
			{
				get { return ScriptLocalization.Get("phrases/purchase_a_hero_tail"); }
			}
			public static string regenerating_health
			{
				get { return ScriptLocalization.Get("phrases/regenerating_health"); }
			}
			public static string regenerating_mana
			{
				get { return ScriptLocalization.Get("phrases/regenerating_mana"); }
			}
			public static string reset_game
			{
				get { return ScriptLocalization.Get("phrases/reset_game"); }
			}
			public static string reset_game_warning
			{
				get { return ScriptLocalization.Get("phrases/reset_game_warning"); }
			}
			public static string reward_unlocked
			{
				get { return ScriptLocalization.Get("phrases/reward_unlocked"); }
			}
			public static string save_us
			{
				get { return ScriptLocalization.Get("phrases/save_us"); }
			}
			public static string select_level
			{
				get { return ScriptLocalization.Get("phrases/select_level"); }
			}
			public static string shop_upgrade_available
			{
				get { return ScriptLocalization.Get("phrases/shop_upgrade_available"); }
			}
			public static string shop_upgrades
			{
				get { return ScriptLocalization.Get("phrases/shop_upgrades"); }
			}
			public static string shop_upgrades_description
			{
				get { return ScriptLocalization.Get("phrases/shop_upgrades_description"); }
			}
			public static string shortcut_unlocked
			{
				get { return ScriptLocalization.Get("phrases/shortcut_unlocked"); }
			}
			public static string sleeping_enemies_immune
			{
				get { return ScriptLocalization.Get("phrases/sleeping_enemies_immune"); }
			}
			public static string speed_upgrade
			{
				get { return ScriptLocalization.Get("phrases/speed_upgrade"); }
			}
			public static string statue_unlocked
			{
				get { return ScriptLocalization.Get("phrases/statue_unlocked"); }
			}
			public static string stingy_shopkeeper
			{
				get { return ScriptLocalization.Get("phrases/stingy_shopkeeper"); }
			}
			/// <summary>
			/// The literal is "phrases/strenth_upgrade", exactly as the property is named. Editing
			/// only the literal would change the requested term while callers keep the same name.
			/// </summary>
			public static string strenth_upgrade
			{
				get { return ScriptLocalization.Get("phrases/strenth_upgrade"); }
			}
			public static string suggested_gear
			{
				get { return ScriptLocalization.Get("phrases/suggested_gear"); }
			}
			/// <summary>
			/// The tap_ prompts run from tap_elevator to tap_weapon, with tap_to_equip and
			/// tap_to_unequip in alphabetical place. Each is a plain lookup with no argument for
			/// the thing to tap.
			/// </summary>
			public static string tap_elevator
			{
				get { return ScriptLocalization.Get("phrases/tap_elevator"); }
			}
			public static string tap_floor
			{
				get { return ScriptLocalization.Get("phrases/tap_floor"); }
			}
			public static string tap_floor_or_trap
			{
				get { return ScriptLocalization.Get("phrases/tap_floor_or_trap"); }
			}
			public static string tap_gear
			{
				get { return ScriptLocalization.Get("phrases/tap_gear"); }
			}
			public static string tap_hero
			{
				get { return ScriptLocalization.Get("phrases/tap_hero"); }
			}
			public static string tap_rock
			{
				get { return ScriptLocalization.Get("phrases/tap_rock"); }
			}
			public static string tap_shop
			{
				get { return ScriptLocalization.Get("phrases/tap_shop"); }
			}
			public static string tap_target
			{
				get { return ScriptLocalization.Get("phrases/tap_target"); }
			}
			public static string tap_to_equip
			{
				get { return ScriptLocalization.Get("phrases/tap_to_equip"); }
			}
			public static string tap_to_unequip
			{
				get { return ScriptLocalization.Get("phrases/tap_to_unequip"); }
			}
			public static string tap_weapon
			{
				get { return ScriptLocalization.Get("phrases/tap_weapon"); }
			}
			/// <summary>
			/// thank_you_for_playing and we_hope_to_see_you are independent keys. Showing them
			/// together is up to the caller; nothing here combines them.
			/// </summary>
			public static string thank_you_for_playing
			{
				get { return ScriptLocalization.Get("phrases/thank_you_for_playing"); }
			}
			public static string try_again
			{
				get { return ScriptLocalization.Get("phrases/try_again"); }
			}
			/// <summary>
			/// No level or hero is passed in; the getter returns the stored text only. Filling in
			/// values is left to the caller, and the one-argument Get sends ignoreNumbers as false.
			/// </summary>
			public static string was_beaten_at_level
			{
				get { return ScriptLocalization.Get("phrases/was_beaten_at_level"); }
			}
			public static string we_hope_to_see_you
			{
				get { return ScriptLocalization.Get("phrases/we_hope_to_see_you"); }
			}
			public static string welcome_hero
			{
				get { return ScriptLocalization.Get("phrases/welcome_hero"); }
			}
			public static string xp_boost
			{
				get { return ScriptLocalization.Get("phrases/xp_boost"); }
			}
			/// <summary>
			/// Last phrase. Like every other getter in this class, it requests a fixed key and
			/// takes no parameters.
			/// </summary>
			public static string you_collected
			{
				get { return ScriptLocalization.Get("phrases/you_collected"); }
			}
		}

		/// <summary>
		/// Rune texts in the same three-suffix layout as consumables: _name, _description and
		/// _srt_description for each rune stem. Stems begin with rune_skill or rune_spell, and that
		/// prefix is simply part of the key, as in "runes/rune_spellHealA_name".
		/// </summary>
		public static class runes
		{
			/// <summary>
			/// The only rune_skill stem. It sorts before the rune_spell stems and, like every
			/// getter here, requests its own key independently.
			/// </summary>
			public static string rune_skillFlashStormA_description
			{
				get { return ScriptLocalization.Get("runes/rune_skillFlashStormA_description"); }
			}
			public static string rune_skillFlashStormA_name
			{
				get { return ScriptLocalization.Get("runes/rune_skillFlashStormA_name"); }
			}
			public static string rune_skillFlashStormA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_skillFlashStormA_srt_description"); }
			}
			public static string rune_spellEarthquakeA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellEarthquakeA_description"); }
			}
			public static string rune_spellEarthquakeA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellEarthquakeA_name"); }
			}
			public static string rune_spellEarthquakeA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellEarthquakeA_srt_description"); }
			}
			public static string rune_spellFireBurstA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellFireBurstA_description"); }
			}
			public static string rune_spellFireBurstA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellFireBurstA_name"); }
			}
			public static string rune_spellFireBurstA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellFireBurstA_srt_description"); }
			}
			public static string rune_spellFireStormA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellFireStormA_description"); }
			}
			public static string rune_spellFireStormA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellFireStormA_name"); }
			}
			public static string rune_spellFireStormA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellFireStormA_srt_description"); }
			}
			/// <summary>
			/// rune_spellFlashA and rune_skillFlashStormA both contain Flash but request unrelated
			/// keys.
			/// </summary>
			public static string rune_spellFlashA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellFlashA_description"); }
			}
			public static string rune_spellFlashA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellFlashA_name"); }
			}
			public static string rune_spellFlashA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellFlashA_srt_description"); }
			}
			public static string rune_spellHealA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellHealA_description"); }
			}
			public static string rune_spellHealA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellHealA_name"); }
			}
			public static string rune_spellHealA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellHealA_srt_description"); }
			}
			public static string rune_spellIceBurstA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellIceBurstA_description"); }
			}
			public static string rune_spellIceBurstA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellIceBurstA_name"); }
			}
			public static string rune_spellIceBurstA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellIceBurstA_srt_description"); }
			}
			/// <summary>
			/// The Bolt and Storm poison runes are distinct stems, each with its own three getters,
			/// so their names and descriptions can differ freely.
			/// </summary>
			public static string rune_spellPoisonBoltA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellPoisonBoltA_description"); }
			}
			public static string rune_spellPoisonBoltA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellPoisonBoltA_name"); }
			}
			public static string rune_spellPoisonBoltA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellPoisonBoltA_srt_description"); }
			}
			/// <summary>
			/// Last rune stem; its three getters complete the three-per-stem pattern used
			/// throughout this class.
			/// </summary>
			public static string rune_spellPoisonStormA_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellPoisonStormA_description"); }
			}
			public static string rune_spellPoisonStormA_name
			{
				get { return ScriptLocalization.Get("runes/rune_spellPoisonStormA_name"); }
			}
			public static string rune_spellPoisonStormA_srt_description
			{
				get { return ScriptLocalization.Get("runes/rune_spellPoisonStormA_srt_description"); }
			}
		}

		/// <summary>
		/// Single words and short labels under "terms/". For every member except sound_fx, the
		/// property name equals the key suffix. Some words also appear elsewhere under other
		/// prefixes, such as armor in gear, but the nested classes keep them apart.
		/// </summary>
		public static class terms
		{
			/// <summary>
			/// Requests "terms/armor", not "gear/armor"; callers must name this class to get this
			/// key.
			/// </summary>
			public static string armor
			{
				get { return ScriptLocalization.Get("terms/armor"); }
			}
			public static string blinded
			{
				get { return ScriptLocalization.Get("terms/blinded"); }
			}
			public static string block
			{
				get { return ScriptLocalization.Get("terms/block"); }
			}
			public static string blocked
			{
				get { return ScriptLocalization.Get("terms/blocked"); }
			}
			public static string bonus
			{
				get { return ScriptLocalization.Get("terms/bonus"); }
			}
			public static string camp
			{
				get { return ScriptLocalization.Get("terms/camp"); }
			}
			public static string close
			{
				get { return ScriptLocalization.Get("terms/close"); }
			}
			public static string contact
			{
				get { return ScriptLocalization.Get("terms/contact"); }
			}
			public static string cooldown
			{
				get { return ScriptLocalization.Get("terms/cooldown"); }
			}
			public static string credits
			{
				get { return ScriptLocalization.Get("terms/credits"); }
			}
			public static string critical
			{
				get { return ScriptLocalization.Get("terms/critical"); }
			}
			public static string damage
			{
				get { return ScriptLocalization.Get("terms/damage"); }
			}
			public static string destroyed
			{
				get { return ScriptLocalization.Get("terms/destroyed"); }
			}
			public static string durability
			{
				get { return ScriptLocalization.Get("terms/durability"); }
			}
			/// <summary>
			/// exp and experience, like hp and hitpoints, are separate keys. This code does not
			/// treat one as short for the other, so each is looked up on its own.
			/// </summary>
			public static string exp
			{
				get { return ScriptLocalization.Get("terms/exp"); }
			}
			public static string experience
			{
				get { return ScriptLocalization.Get("terms/experience"); }
			}
			/// <summary>
			/// Inside terms this property is named gear, like the sibling class
			/// ScriptLocalization.gear. From outside, ScriptLocalization.terms.gear is this string
			/// and ScriptLocalization.gear is the class; inside terms, the bare name gear means
			/// this property.
			/// </summary>
			public static string gear
			{
				get { return ScriptLocalization.Get("terms/gear"); }
			}
			public static string gold
			{
				get { return ScriptLocalization.Get("terms/gold"); }
			}
			public static string haste
			{
				get { return ScriptLocalization.Get("terms/haste"); }
			}
			public static string healing
			{
				get { return ScriptLocalization.Get("terms/healing"); }
			}
			public static string hint
			{
				get { return ScriptLocalization.Get("terms/hint"); }
			}
			public static string hitpoints
			{
				get { return ScriptLocalization.Get("terms/hitpoints"); }
			}
			public static string hp
			{
				get { return ScriptLocalization.Get("terms/hp"); }
			}
			public static string level
			{
				get { return ScriptLocalization.Get("terms/level"); }
			}
			public static string mana
			{
				get { return ScriptLocalization.Get("terms/mana"); }
			}
			public static string max
			{
				get { return ScriptLocalization.Get("terms/max"); }
			}
			public static string miss
			{
				get { return ScriptLocalization.Get("terms/miss"); }
			}
			/// <summary>
			/// music, like sound_fx and options, is only a label lookup; nothing here reads or
			/// changes any setting.
			/// </summary>
			public static string music
			{
				get { return ScriptLocalization.Get("terms/music"); }
			}
			public static string ok
			{
				get { return ScriptLocalization.Get("terms/ok"); }
			}
			public static string options
			{
				get { return ScriptLocalization.Get("terms/options"); }
			}
			public static string poisoned
			{
				get { return ScriptLocalization.Get("terms/poisoned"); }
			}
			public static string resisted
			{
				get { return ScriptLocalization.Get("terms/resisted"); }
			}
			public static string shielded
			{
				get { return ScriptLocalization.Get("terms/shielded"); }
			}
			public static string slowed
			{
				get { return ScriptLocalization.Get("terms/slowed"); }
			}
			/// <summary>
			/// The key is "terms/sound fx" with a space, which a C# identifier cannot contain, so
			/// the property name uses an underscore instead. This is the one member whose name
			/// differs from its key suffix; a key built from the property name would be
			/// "terms/sound_fx", a different string.
			/// </summary>
			public static string sound_fx
			{
				get { return ScriptLocalization.Get("terms/sound fx"); }
			}
			public static string start
			{
				get { return ScriptLocalization.Get("terms/start"); }
			}
			/// <summary>
			/// yes, like ok and close, is a plain label lookup. Reading it repeatedly repeats the
			/// full GetTermTranslation call each time, since nothing here caches results.
			/// </summary>
			public static string yes
			{
				get { return ScriptLocalization.Get("terms/yes"); }
			}
		}

	}
}
