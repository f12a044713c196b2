// Names are the Animator parameter names (AnimatorExtensions passes ToString()).
public enum AnimationParameters
{
    /// <summary>
    /// The name is the lookup, so renaming a member breaks its match with the Animator parameter,
    /// while reordering members does not matter to it.
    /// </summary>
    None,
    Undefined,
    AttackATrigger,
    DungeonDropTrigger,
    ElevatorCampDropTrigger,
    ElevatorEnterTrigger,
    ElevatorExitTrigger,
    HitTrigger,
    JumpATrigger,
    JumpBTrigger,
    KOTrigger,
    LookLeftTrigger,
    LookRightTrigger,
    OpenTrigger,
    StunTrigger,
    WakeupTrigger,
    IdleBool,
    KOABool,
    OpenBool,
    ShieldEquippedBool,
    StunBool,
    TurnBool,
    WalkBool
}
