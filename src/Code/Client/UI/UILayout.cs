// Where a panel sits; a Screen covers the game and takes the input (UIManager.ControlOverUI).
public enum UILayout
{
    Popup,
    Screen,
    Slider,
    Top,
}
