/*
 * Holds a consumable-type tag and lets listeners decide whether an item can be used on this
 * object; UseWithItem asks every subscribed handler and reports success if any of them accepted.
 */
using UnityEngine;

public class UsableObject : MonoBehaviour
{
    #region Events

    public delegate bool OnUseWithItemHandler(UsableObject obj, InteractiveObject item);
    public event OnUseWithItemHandler OnUseWithItem;

    #endregion

    #region Fields

    private ConsumableType usableTypes = ConsumableType.None;

    #endregion

	#region Properties

	private Transform _transform_cached;
	public Transform transform_cached
	{
		get
		{
			if (_transform_cached == null)
			{
				_transform_cached = transform;
			}
			return _transform_cached;
		}
	}

	#endregion

	#region Logic

	public void SetUsableType(ConsumableType type)
    {
        usableTypes = type;
    }

    public ConsumableType GetUsableTypes()
    {
        return usableTypes;
    }

    public bool UseWithItem(InteractiveObject item)
    {
        bool result = false;
        if (OnUseWithItem != null)
        {
            foreach (OnUseWithItemHandler handler in OnUseWithItem.GetInvocationList())
            {
                // The handler is called before the OR, so every subscriber runs even after one has
                // returned true; the result is true if at least one accepted.
                result = handler(this, item) || result;
            }
        }
        return result;
    }

    #endregion
}
