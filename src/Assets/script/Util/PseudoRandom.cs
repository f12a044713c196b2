/*
 * Adapts a TinyMT32 generator to the System.Random interface, so code that takes a Random can draw
 * from it, and adds float and raw 32-bit helpers. Each instance is built from a seed and an index
 * into a fixed table of parameter triples, and the same seed and index reproduce the same
 * sequence. The static constructor creates one shared, clock-seeded instance. Sample, Next,
 * NextDouble and NextFloat all scale GetRandDouble, while NextUInt, NextSInt and NextBytes read
 * the generator directly.
 */
using UnityEngine;
using System;
using TinyMTCS;

public class PseudoRandom : System.Random
{
	/// <summary>
	/// Immutable holder for one parameter triple; the three values go unchanged to the TinyMT32
	/// constructor along with the seed.
	/// </summary>
	private sealed class TinyMT32Parameter
	{
		private readonly uint _mat1;

		private readonly uint _mat2;

		private readonly uint _tmat;

		public uint mat1
		{
			get
			{
				return _mat1;
			}
		}

		public uint mat2
		{
			get
			{
				return _mat2;
			}
		}

		public uint tmat
		{
			get
			{
				return _tmat;
			}
		}

		public TinyMT32Parameter( uint mat1, uint mat2, uint tmat )
		{
			_mat1 = mat1;
			_mat2 = mat2;
			_tmat = tmat;
		}
	}

	/// <summary>
	/// Parameter sets chosen by the constructor's param argument; an index outside the array throws
	/// IndexOutOfRangeException during construction. Editing or reordering entries changes the
	/// sequence a given seed and index produce.
	/// </summary>
	static readonly TinyMT32Parameter[] initializationParameters = new TinyMT32Parameter[] {
		new TinyMT32Parameter( 2406486510u, 4235788063u, 932445695u ),
		new TinyMT32Parameter( 2272792815u, 4231593743u, 3355148287u ),
		new TinyMT32Parameter( 2205945967u, 4229496583u, 4005150207u ),
		new TinyMT32Parameter( 1905135153u, 4220059363u, 299630591u ),
		new TinyMT32Parameter( 1353648661u, 4202757793u, 2648480255u ),
		new TinyMT32Parameter( 350945949u, 4171300393u, 1190390783u ),
		new TinyMT32Parameter( 200540542u, 4166581783u, 3905940733u ),
		new TinyMT32Parameter( 167117118u, 4165533203u, 1386280447u ),
		new TinyMT32Parameter( 3843759267u, 4146134473u, 4176216063u ),
		new TinyMT32Parameter( 2874479978u, 4115725653u, 1865661823u ),
		new TinyMT32Parameter( 2489979533u, 4104715563u, 4272715775u ),
		new TinyMT32Parameter( 2172588079u, 4093705473u, 2430321663u ),
		new TinyMT32Parameter( 1353583125u, 4069063843u, 3710678015u ),
		new TinyMT32Parameter( 434570044u, 4039179313u, 1441267069u ),
		new TinyMT32Parameter( 250610142u, 4034460703u, 1020195839u ),
		new TinyMT32Parameter( 3910409506u, 4015586263u, 4282334943u ),
		new TinyMT32Parameter( 3526302277u, 4001430433u, 2426798079u ),
		new TinyMT32Parameter( 3008239209u, 3985177443u, 1869510143u ),
		new TinyMT32Parameter( 2356220302u, 3966827293u, 2549022591u ),
		new TinyMT32Parameter( 1704463539u, 3946379983u, 3426448895u ),
		new TinyMT32Parameter( 902301369u, 3921214063u, 2505521151u ),
		new TinyMT32Parameter( 2757235851u, 3845716303u, 1342142975u ),
		new TinyMT32Parameter( 2172457007u, 3826317573u, 2352742271u ),
		new TinyMT32Parameter( 401277693u, 3768645673u, 3427811197u ),
		new TinyMT32Parameter( 3793296451u, 3744528333u, 2076033021u ),
		new TinyMT32Parameter( 2874152298u, 3715692383u, 1802956799u ),
		new TinyMT32Parameter( 2723746891u, 3710973773u, 2087313407u ),
		new TinyMT32Parameter( 2774406315u, 3708352323u, 3705602047u ),
		new TinyMT32Parameter( 2657424332u, 3704682293u, 1668216319u ),
		new TinyMT32Parameter( 2473071213u, 3703109423u, 2436816767u ),
		new TinyMT32Parameter( 1871973874u, 3680040663u, 2109701119u ),
		new TinyMT32Parameter( 1269827958u, 3665360543u, 206601215u ),
		new TinyMT32Parameter( 936118009u, 3650680423u, 3899094527u ),
		new TinyMT32Parameter( 267649534u, 3629708823u, 4055775229u ),
		new TinyMT32Parameter( 3208976360u, 3587241333u, 2789437951u ),
		new TinyMT32Parameter( 2356547982u, 3561551123u, 3211329407u ),
		new TinyMT32Parameter( 2273120495u, 3557881093u, 2830068735u ),
		new TinyMT32Parameter( 2072055664u, 3555783933u, 2483908607u ),
		new TinyMT32Parameter( 1503857460u, 3537958073u, 3758710783u ),
		new TinyMT32Parameter( 1386744405u, 3535336623u, 4189323135u ),
		new TinyMT32Parameter( 651953371u, 3508073543u, 1261451263u ),
		new TinyMT32Parameter( 3158644616u, 3453023093u, 2098567167u ),
		new TinyMT32Parameter( 2690192395u, 3442537293u, 3739234303u ),
		new TinyMT32Parameter( 2490176141u, 3432051493u, 1928338431u ),
		new TinyMT32Parameter( 567804987u, 3375952463u, 680738687u ),
		new TinyMT32Parameter( 3509131813u, 3333484973u, 1684732927u ),
		new TinyMT32Parameter( 3108050728u, 3320902013u, 1517253631u ),
		new TinyMT32Parameter( 2506953389u, 3297833253u, 1759494143u ),
		new TinyMT32Parameter( 2356416910u, 3294163223u, 599619007u ),
		new TinyMT32Parameter( 2406945262u, 3292590353u, 3419126783u ),
		new TinyMT32Parameter( 1637420083u, 3274764493u, 3893343743u ),
		new TinyMT32Parameter( 852100697u, 3249074283u, 3760585727u ),
		new TinyMT32Parameter( 3994623427u, 3207655373u, 1767308543u ),
		new TinyMT32Parameter( 3308394662u, 3194548123u, 2914057215u ),
		new TinyMT32Parameter( 2072776561u, 3147362023u, 2201647871u ),
		new TinyMT32Parameter( 1202718966u, 3128487583u, 356612607u ),
		new TinyMT32Parameter( 918619864u, 3119574653u, 4159040511u ),
		new TinyMT32Parameter( 316998236u, 3100700213u, 3857686525u ),
		new TinyMT32Parameter( 4228521857u, 3081301483u, 1509850495u ),
		new TinyMT32Parameter( 3341883622u, 3060854173u, 799801343u ),
		new TinyMT32Parameter( 2472874604u, 3033591093u, 349093759u ),
		new TinyMT32Parameter( 1538067317u, 2995842213u, 3569317887u ),
		new TinyMT32Parameter( 1102514230u, 2990599313u, 2276058365u ),
		new TinyMT32Parameter( 651166938u, 2977492063u, 148107007u ),
		new TinyMT32Parameter( 383779548u, 2969103423u, 2907782527u ),
		new TinyMT32Parameter( 184287583u, 2954423303u, 3607067647u ),
		new TinyMT32Parameter( 3826326658u, 2943413213u, 3215817727u ),
		new TinyMT32Parameter( 3809877090u, 2940791763u, 1171650559u ),
		new TinyMT32Parameter( 3241416742u, 2925063063u, 1696742399u ),
		new TinyMT32Parameter( 3459979719u, 2921393033u, 1084718975u ),
		new TinyMT32Parameter( 1771834675u, 2870536903u, 619444223u ),
		new TinyMT32Parameter( 1202850038u, 2859002523u, 2917842783u ),
		new TinyMT32Parameter( 1220348183u, 2853235333u, 3855873023u ),
		new TinyMT32Parameter( 851904088u, 2847992433u, 867645437u ),
		new TinyMT32Parameter( 1036519353u, 2847468143u, 2112798207u ),
		new TinyMT32Parameter( 1070204921u, 2846419563u, 1160494079u ),
		new TinyMT32Parameter( 735970683u, 2835933763u, 4221960191u ),
		new TinyMT32Parameter( 283443740u, 2832263733u, 3498863999u ),
		new TinyMT32Parameter( 3843103906u, 2809194973u, 2517708671u ),
		new TinyMT32Parameter( 3927842115u, 2802379203u, 3428579327u ),
		new TinyMT32Parameter( 3575716516u, 2800806333u, 3482705791u ),
		new TinyMT32Parameter( 3542555236u, 2797660593u, 2106835967u ),
		new TinyMT32Parameter( 3376224551u, 2786126213u, 3899667455u ),
		new TinyMT32Parameter( 3057784520u, 2783504763u, 2441870687u ),
		new TinyMT32Parameter( 1670843506u, 2738940113u, 25656831u ),
		new TinyMT32Parameter( 1403456116u, 2730551473u, 4016813565u ),
		new TinyMT32Parameter( 1571359669u, 2729502893u, 4121406975u ),
		new TinyMT32Parameter( 818152984u, 2715347063u, 2597190367u ),
		new TinyMT32Parameter( 802883067u, 2703288393u, 1058928639u ),
		new TinyMT32Parameter( 702350651u, 2702239813u, 2881191647u ),
		new TinyMT32Parameter( 468648829u, 2692802593u, 1465842687u ),
		new TinyMT32Parameter( 3694074757u, 2659248033u, 1425796607u ),
		new TinyMT32Parameter( 2841253163u, 2636703563u, 1706143743u ),
		new TinyMT32Parameter( 2891912587u, 2634082113u, 2405892095u ),
		new TinyMT32Parameter( 2557154061u, 2627790633u, 1566309887u ),
		new TinyMT32Parameter( 702154043u, 2569594443u, 2375203327u ),
		new TinyMT32Parameter( 4127465152u, 2547574263u, 510361087u ),
		new TinyMT32Parameter( 3744275429u, 2526078373u, 2379938815u ),
		new TinyMT32Parameter( 3159234441u, 2508776803u, 2073788287u ),
		new TinyMT32Parameter( 2439189036u, 2497766713u, 1272835295u )
	};

	/// <summary>
	/// Shared generator, assigned once by the static constructor; it is clock-seeded, so its
	/// sequence differs between runs.
	/// </summary>
	public static readonly PseudoRandom _instance = null;

	static PseudoRandom()
	{
		_instance = new PseudoRandom();
	}

	/// <summary>
	/// Owned by this instance and advanced by every draw; copies build their own generator instead
	/// of sharing this one.
	/// </summary>
	readonly TinyMT32 tinyMT;

	readonly TinyMT32Parameter init;

	readonly int seed;

	/// <summary>
	/// The long-to-int cast keeps only the low 32 bits of the tick count, and the first parameter
	/// set is used; two instances created at the same tick value share a sequence.
	/// </summary>
	public PseudoRandom() : this((int)DateTime.Now.Ticks,0)
	{
	}

	/// <summary>
	/// The seed is reinterpreted as uint for the generator, so -1 becomes 4294967295.
	/// </summary>
	public PseudoRandom(int seed, int param = 0)
	{
		this.seed = seed;
		init = initializationParameters[param];
		tinyMT = new TinyMT32((uint)seed,init.mat1,init.mat2,init.tmat);
	}

	/// <summary>
	/// Rebuilds a generator from the other's seed and parameters, so the copy starts at the
	/// beginning of that sequence, not at the other's current position; draws on one do not move
	/// the other.
	/// </summary>
	public PseudoRandom(PseudoRandom other)
	{
		seed = other.seed;
		init = other.init;
		tinyMT = new TinyMT32((uint)seed,init.mat1,init.mat2,init.tmat);
	}

	/// <summary>
	/// Overriding Sample routes any inherited Random member that relies on it through the TinyMT32
	/// stream.
	/// </summary>
	protected override double Sample()
	{
		return tinyMT.GetRandDouble ();
	}
	
	public override int Next()
	{
		// Scales by int.MaxValue and truncates toward zero, e.g. a draw of 0.25 gives 536870911.
		return (int)(tinyMT.GetRandDouble ()*int.MaxValue);
	}
	
	public override int Next(int maxValue)
	{
		// A draw of 0.5 with maxValue 10 gives 5; a negative maxValue gives values from 0 down
		// toward maxValue.
		return (int)(tinyMT.GetRandDouble ()*maxValue);
	}

	public override int Next(int minValue, int maxValue)
	{
		// Maps the draw onto the span and offsets it: with 10 and 20 a draw of 0.5 gives 15; with
		// -10 and 0 a draw of 0.25 gives (int)(-7.5) = -7, since truncation goes toward zero.
		return (int)(tinyMT.GetRandDouble ()*(maxValue-minValue)+minValue);
	}

	public override double NextDouble()
	{
		return tinyMT.GetRandDouble ();
	}
	
	/// <summary>
	/// Fills the whole buffer from offset 0; a null buffer throws when Length is read.
	/// </summary>
	public override void NextBytes(byte[] buffer)
	{
		tinyMT.GetRandBytes (buffer, 0, buffer.Length);
	}
	
	public float NextFloat()
	{
		return (float)tinyMT.GetRandDouble ();
	}
	
	public float NextFloat(float maxValue)
	{
		// Narrows to float before multiplying, while the two-argument overload scales in double
		// and narrows the result.
		return (float)tinyMT.GetRandDouble ()*maxValue;
	}
	
	public float NextFloat(float minValue, float maxValue)
	{
		return (float)(tinyMT.GetRandDouble ()*(maxValue-minValue) + minValue);
	}
	
	public int NextSInt()
	{
		// Reinterprets the raw value as signed, so values from 2147483648 upward come out
		// negative, e.g. 4294967295 becomes -1.
		return (int)tinyMT.GetRandInt ();
	}
	
	public uint NextUInt()
	{
		return tinyMT.GetRandInt ();
	}
}
