/*
 * Fires the frog on the same GameObject when any character that is not sleeping stands near the
 * line the frog faces. Each Update, unless the frog is already firing, it measures each
 * character's squared distance to a segment maxRange long along frog.Direction.
 */
using UnityEngine;

public class WallFrogSensorBehaviour : MonoBehaviour
{
    public float maxRange = 20f;
    public float triggerWidth = 1f;

    private WallFrogBehaviour frog;

    void Awake()
    {
        frog = GetComponent<WallFrogBehaviour>();
        if (frog == null)
        {
            Debug.LogError("No WallFrogBehaviour found!");
        }
    }

    void Update()
    {
        if (frog.Firing)
        {
            return;
        }

        // Trigger activated by character in line
        var pos = transform.position;
        var end = pos + frog.Direction * maxRange;
        foreach (var c in Dungeon.active.Characters)
        {
            if (c.Is(Character.State.Sleeping))
            {
                continue;
            }

            var p = c.transform.position;
            // Heights are dropped so only position on the XZ ground plane counts, and squared
            // distances are compared so no square root is needed: with triggerWidth 1, a character
            // within 1 unit of the segment triggers.
            var dist = Utils.SqDistPointSegment(new Vector2(pos.x, pos.z), new Vector2(end.x, end.z), new Vector2(p.x, p.z));
            if (dist < triggerWidth * triggerWidth)
            {
                frog.Fire();
            }
        }
    }
}
