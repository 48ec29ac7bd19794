/*
 * Declares a seedable random source yielding Unity vectors, rotations, floats and integers, plus
 * reseeding and ranged values.
 */
using UnityEngine;

namespace RalriLio.Util
{
	public interface IRandom
	{
		int Seed { get; }

		Vector3 InsideUnitSphere { get; }

		Vector2 InsideUnitCircle { get; }

		Vector3 OnUnitSphere { get; }

		float Value { get; }

		Quaternion Rotation { get; }

		float Float { get; }

		int Int { get; }

		void NewSeed(int seed);

		float Range(float min, float max);

		int Range(int min, int max);
	}
}
