/*
 * Moves a value one step toward a target as a damped spring, using implicit Euler and updating the
 * caller's velocity through a ref parameter. Frequency in hertz sets the angular stiffness and the
 * damping ratio sets the friction term. The vector overloads run the scalar step on each component
 * separately.
 */
using UnityEngine;

namespace RalriLio.Battlefield.Placement
{
    /// <summary>
    ///     Frame-rate independent critically/under damped spring integration. Unlike any Lerp
    ///     formulation, this model is stable at arbitrarily large delta times.
    /// </summary>
    public static class DampedSpring
    {
        /// <summary>
        /// Keeps the angular frequency above zero so the spring always pulls toward the target.
        /// </summary>
        private const float MinimumFrequency = 0.01f;

        public static float Step(
            float current,
            ref float velocity,
            float target,
            float frequency,
            float dampingRatio,
            float deltaTime)
        {
            // A zero or negative step returns the current value and leaves velocity unchanged.
            if (deltaTime <= 0f)
            {
                return current;
            }

            // A frequency of 1 gives ω = 2π ≈ 6.283; a negative damping ratio is treated as 0,
            // which makes an undamped spring.
            float omega = 2f * Mathf.PI * Mathf.Max(MinimumFrequency, frequency);
            float damping = Mathf.Max(0f, dampingRatio);
            float dampingCoefficient = 1f + (2f * deltaTime * damping * omega);
            float omegaSquared = omega * omega;
            float omegaDelta = deltaTime * omegaSquared;
            // Solving x' = x + dt·v' and v' = v + dt(ω²(target - x') - 2ζω·v') for v' gives this
            // shared denominator. With current 0, velocity 0, target 1, frequency 1, ζ = 1 and dt
            // = 0.1, the denominator is 2.257 + 0.395 ≈ 2.651.
            float inverseDenominator = 1f / (dampingCoefficient + (deltaTime * omegaDelta));

            // Implicit Euler step, solved in closed form.
            float result = (dampingCoefficient * current + deltaTime * velocity + deltaTime * omegaDelta * target) *
                           inverseDenominator;
            // Uses the pre-step current value; in the example velocity becomes 3.948 / 2.651 ≈
            // 1.489, and the returned position 0.1489 equals current + dt·velocity.
            velocity =
                (velocity + (omegaDelta * (target - current))) *
                inverseDenominator;
            return result;
        }

        public static Vector2 Step(
            Vector2 current,
            ref Vector2 velocity,
            Vector2 target,
            float frequency,
            float dampingRatio,
            float deltaTime)
        {
            // The axes do not interact, so a vector spring behaves like separate scalar springs;
            // both velocity components are written back together after stepping.
            float vx = velocity.x;
            float vy = velocity.y;
            float x = Step(current.x, ref vx, target.x, frequency, dampingRatio, deltaTime);
            float y = Step(current.y, ref vy, target.y, frequency, dampingRatio, deltaTime);
            velocity = new Vector2(vx, vy);
            return new Vector2(x, y);
        }

        public static Vector3 Step(
            Vector3 current,
            ref Vector3 velocity,
            Vector3 target,
            float frequency,
            float dampingRatio,
            float deltaTime)
        {
            float vx = velocity.x;
            float vy = velocity.y;
            float vz = velocity.z;
            float x = Step(current.x, ref vx, target.x, frequency, dampingRatio, deltaTime);
            float y = Step(current.y, ref vy, target.y, frequency, dampingRatio, deltaTime);
            float z = Step(current.z, ref vz, target.z, frequency, dampingRatio, deltaTime);
            velocity = new Vector3(vx, vy, vz);
            return new Vector3(x, y, z);
        }
    }
}
