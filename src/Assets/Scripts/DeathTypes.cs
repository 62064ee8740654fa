//The ways the player (and anything else with a Death(DeathTypes) receiver) can die
public enum DeathTypes
{
    ACID,
    CRUSH,
    ELEC,
    EXPLODE,
    FIRE,
    LASER,
    SAW
}
