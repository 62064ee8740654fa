//Achievement indices passed to SocialMan.ProgressAchievement by the death manager
public static class Achievement
{
    /// <summary>
    /// Each constant copies a SocialMan index, so renumbering SocialMan's achievements carries
    /// through here; as consts, they are fixed into the calling code when that code is compiled.
    /// </summary>
    public const int TIMES_DIED     = SocialMan.MIGRAINE_INDEX;
    public const int DEATH_LASER    = SocialMan.PEW_PEW_INDEX;
    public const int DEATH_FLAME    = SocialMan.FLAME_GRILLED_INDEX;
    public const int DEATH_EXPLODE  = SocialMan.PREMATURE_DETONATION_INDEX;
    public const int DEATH_ELEC     = SocialMan.ELECTROSHOCK_THERAPY_INDEX;
    public const int DEATH_CRUNCH   = SocialMan.UNREQUITED_CRUSH_INDEX;
    public const int DEATH_ACID     = SocialMan.ACID_TRIP_INDEX;
    public const int DEATH_SAW      = SocialMan.SUPER_MEAT_BRAIN_INDEX;
}
