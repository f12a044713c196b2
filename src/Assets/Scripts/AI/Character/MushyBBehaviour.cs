/*
 * Marks the grid cell under the character as blocked while the component is enabled and frees it
 * when the component is disabled. The cell is looked up once in Awake, so it does not follow later
 * movement.
 */
using UnityEngine;


[RequireComponent(typeof(Character))]
public class MushyBBehaviour : MonoBehaviour
{
    Character character;
    Cell cell;

    void Awake()
    {
        character = GetComponent<Character>();
        if (character == null)
        {
            Debug.LogError("No character script attached!");
        }
        cell = Dungeon.active.grid.WorldToCell(transform.position);
    }

    void OnEnable()
    {
        if (cell != null)
        {
            cell.SetBlocked(true);
        }
    }

    void OnDisable()
    {
        if (cell != null)
        {
            cell.SetBlocked(false);
        }
    }
}
