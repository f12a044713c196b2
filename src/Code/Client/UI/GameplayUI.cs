/*
 * Namespace holding one empty internal class.
 */
namespace Gameplay.UI
{
    internal class __GameplayUIPlaceholder
    {
    }
}
