/*
 * Gives the target a shield that soaks up hits. After an optional delay, a shield object is
 * spawned at a start position, flown to an offset on the target and parented there, and only then
 * starts answering the target's immunity checks. Every check counts as a hit; on reaching
 * shieldStrenght hits the shield object is destroyed and both listeners are removed. The target's
 * death also destroys the shield and unsubscribes.
 */
using System.Collections;

using UnityEngine;

public class BuggerflyBShieldModifier : Modifier
    {
        /// <summary>
        /// The constructor does not set this, so two immunity checks use up the shield.
        /// </summary>
        protected int shieldStrenght = 2;
        private int hitCount;
        protected GameObject shieldPrefab;
        protected float duration = .5f;
        protected float preDelay;
        protected GameObject shieldGo;
        protected AnimationCurve flyToHeightCurve;
        protected Quaternion startRot;
        protected Vector3 startPos;
        protected Vector3 offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuggerflyBShieldModifier"/> class.
        /// </summary>
        public BuggerflyBShieldModifier(float preDelay, float duration, GameObject shieldPrefab, Vector3 position, Vector3 offset)
        {
            this.preDelay = preDelay;
            this.duration = duration;
            this.shieldPrefab = shieldPrefab;
            this.startPos = position;
            this.offset = offset;
        }

        /// <summary>
        /// Applies the modifier.
        /// </summary>
        public override bool Apply()
        {
            if (base.Apply() == false)
            {
                return false;
            }
            target.StartCoroutine(ApplyCoroutine());

            return true;
        }

        private IEnumerator ApplyCoroutine()
        {
            if (target == null)
            {
                yield break;
            }
            // The death listener is attached before the delay and the flight, so a death during
            // either still cleans up.
            target.OnCharacterDeath += CharacterDeathListener;
            if (preDelay >= 0.0f)
            {
                yield return new WaitForSeconds(preDelay);
            }

            if (target == null || target.Is(Character.State.Dead))
            {
                yield break;
            }
            shieldGo = Object.Instantiate(shieldPrefab, startPos, Quaternion.identity);
            if (shieldGo == null)
            {
                yield break;
            }
            yield return target.StartCoroutine(Utils.TranslateGameObject(shieldGo, target.gameObject, offset, null, AnimationCurve.Linear(0f, 0f, 1f, 1f), duration));
            // The target may have died during the flight, in which case the shield is destroyed
            // instead of attached.
            if (target == null || target.Is(Character.State.Dead))
            {
                Object.Destroy(shieldGo);
                yield break;
            }
            shieldGo.transform.parent = target.transform;
            shieldGo.transform.localPosition = offset;
            // Hits during the delay or the flight are not absorbed, because the immunity listener
            // is added only after arrival.
            target.OnImmunityCheck += ImmunityCheckListener;
        }

        private void CharacterDeathListener()
        {
            if (shieldGo != null)
            {
                Object.Destroy(shieldGo);
            }
            if (target != null)
            {
                target.OnCharacterDeath -= CharacterDeathListener;
                target.OnImmunityCheck -= ImmunityCheckListener;
            }
        }

        /// <summary>
        /// Returns true for every check while the target exists, including the one that uses up the
        /// shield, and false only when the target is gone.
        /// </summary>
        private bool ImmunityCheckListener()
        {
            if (target == null)
            {
                if (shieldGo != null)
                {
                    Object.Destroy(shieldGo);
                }
                return false;
            }
            hitCount++;
            if (hitCount >= shieldStrenght)
            {
                if (shieldGo != null)
                {
                    Object.Destroy(shieldGo);
                }
                if (target != null)
                {
                    target.OnCharacterDeath -= CharacterDeathListener;
                    target.OnImmunityCheck -= ImmunityCheckListener;
                }
                return true;
            }
            return true;
        }
    }
