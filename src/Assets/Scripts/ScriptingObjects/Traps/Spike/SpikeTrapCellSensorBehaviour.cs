/*
 * Springs the trap every frame that a reserver stands on its cell, skipping flying reservers when
 * ignoreFlying is set. Spring is ignored while a sequence runs, so a character that stays on the
 * cell is hit again each time the trap re-arms.
 */
using UnityEngine;

[RequireComponent(typeof (SpikeTrapBehaviour))]
public class SpikeTrapCellSensorBehaviour : MonoBehaviour
{
    #region Fields

    public bool ignoreFlying;

    private InteractiveObject obj;
    private SpikeTrapBehaviour spike;

    #endregion

    #region Unity

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object attached!");
        }

        spike = GetComponent<SpikeTrapBehaviour>();
        if (spike == null)
        {
            Debug.LogError("No SpikeTrapBehaviour found!");
        }
    }

    private void Update()
    {
        // No owner cell or an empty cell leaves nothing to trigger.
        if (obj.Owner == null || obj.Owner.Reserver == null)
        {
            return;
        }

        // Skips only reservers that have a Character component and are flying; other reservers
        // still spring the trap.
        if (ignoreFlying)
        {
            Character character = obj.Owner.Reserver.GetComponent<Character>();
            if (character != null && character.IsFlying)
            {
                return;
            }
        }

        if (spike == null || spike.Sprung)
        {
            return;
        }

        spike.Spring();
    }

    #endregion
}
