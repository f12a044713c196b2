using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Extensions
{
	public static class EnumerableExtensions
	{
		// one random element (default when empty); the dungeon generation passes its seeded rng
		public static T TakeOneRandom<T>( this IEnumerable<T> source, PseudoRandom rng = null )
		{
			// Lists are indexed directly; other sequences are copied once.
			var list = source as IList<T> ?? source.ToList();
			if( list.Count == 0 )
				return default(T);

			// Without rng this uses Unity's global Random, so the pick does not follow the dungeon
			// seed.
			int index = rng != null ? rng.Next(list.Count) : Random.Range(0, list.Count);
			return list[index];
		}

		public static bool IsNullOrEmpty<T>( this IEnumerable<T> source )
		{
			// An extension method, so it can be called on a null reference and reports true.
			return source == null || !source.Any();
		}
	}

	public static class UnityExtensions
	{
		public static IEnumerable<T> FindActiveRenderersRecursively<T>( this GameObject go )
			where T : Renderer
		{
			return Utils.FindActiveRenderersRecursively<T>(go);
		}

		// 0 = min, 1 = max; 0,2,6,4 the bottom face and 3,5,1,7 the top face above them
		public static void Corners( this Bounds bounds, out Vector3[] corners )
		{
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			corners = new Vector3[] {
				new Vector3(min.x, min.y, min.z),
				new Vector3(max.x, max.y, max.z),
				new Vector3(min.x, min.y, max.z),
				new Vector3(min.x, max.y, min.z),
				new Vector3(max.x, min.y, min.z),
				new Vector3(min.x, max.y, max.z),
				new Vector3(max.x, min.y, max.z),
				new Vector3(max.x, max.y, min.z)
			};
		}

		/// <summary>
		/// Component-wise multiply: v.Scale(2, 1, 1) doubles x only.
		/// </summary>
		public static Vector3 Scale( this Vector3 v, float x, float y, float z )
		{
			return new Vector3(v.x * x, v.y * y, v.z * z);
		}
	}
}

// Global (no using needed): AI actions and skills call these without importing Extensions.
public static class AnimatorExtensions
{
	public static void Set( this Animator animator, AnimationParameters parameter )
	{
		// Animator parameters are named exactly like the enum members; renaming a member breaks
		// the link.
		animator.SetTrigger(parameter.ToString());
	}

	public static void Set( this Animator animator, AnimationParameters parameter, bool value )
	{
		animator.SetBool(parameter.ToString(), value);
	}

	public static bool GetBool( this Animator animator, AnimationParameters parameter )
	{
		return animator.GetBool(parameter.ToString());
	}
}

public static class RandomEnumerableExtensions
{
	// count distinct elements in random order (all of them when there are fewer)
	public static IEnumerable<T> TakeRandom<T>( this IEnumerable<T> source, int count )
	{
		// Partial Fisher-Yates on a copy; only the first n places are shuffled and the source is
		// left unchanged.
		var list = source.ToList();
		int n = Mathf.Min(count, list.Count);
		for( int i = 0; i < n; i++ )
		{
			int j = Random.Range(i, list.Count);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
		// A negative count gives an empty result.
		return list.GetRange(0, Mathf.Max(n, 0));
	}
}
