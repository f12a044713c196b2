/*
 * Implementers report a scale, a height offset and a boolean from OverrideCOG.
 */
using UnityEngine;

public interface IIndicatorOffset
{
    bool OverrideCOG();
    Vector3 GetScale();
    float GetHeightOffset();
}
