using UnityEngine;

public static class Utilities
{
    //build indices, as in MenuMan and GameMan
    private const int TUTORIAL_INDEX = 2;
    private const int FINALE_INDEX = 28;
    private const int NUM_LEVELS = FINALE_INDEX - TUTORIAL_INDEX - 1;

    //levels unlock in batches; each batch asks for this many stars per level that comes before it
    private const int LEVELS_PER_BATCH = 5;
    private const int REQUIRED_STARS_PER_LEVEL = 2;

    //the time star allows this multiple of the dev time, from generous on the first level to tight on the last
    private const float FIRST_LEVEL_STAR_TIME_MULTI = 2f;
    private const float LAST_LEVEL_STAR_TIME_MULTI = 1.25f;
    //star time of a level the dev hasn't timed (same as GameMan's when no star time is saved)
    private const float UNTIMED_STAR_TIME = 1000f;

    //minutes:seconds.hundredths, e.g. 00:00.00
    public static string FormatTime(float time)
    {
        int hundredths = Mathf.RoundToInt(Mathf.Max(time, 0f) * 100f);
        int minutes = hundredths / 6000;
        int seconds = (hundredths / 100) % 60;
        return string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, hundredths % 100);
    }

    //stars needed to play the level at this build index; the tutorial, the first batch and the finale are free
    public static int CalculateRequiredStars(int buildIndex)
    {
        if (buildIndex <= TUTORIAL_INDEX || buildIndex >= FINALE_INDEX)
        {
            return 0;
        }

        int level = buildIndex - TUTORIAL_INDEX;
        int levelsBeforeBatch = ((level - 1) / LEVELS_PER_BATCH) * LEVELS_PER_BATCH;
        return levelsBeforeBatch * REQUIRED_STARS_PER_LEVEL;
    }

    //time to beat for the time star of a level (1 to 25), from the dev time
    public static float CalculateStarTime(int level, float devTime)
    {
        if (devTime <= 0f)
        {
            return UNTIMED_STAR_TIME;
        }

        float t = (float)(level - 1) / (NUM_LEVELS - 1);
        return devTime * Mathf.Lerp(FIRST_LEVEL_STAR_TIME_MULTI, LAST_LEVEL_STAR_TIME_MULTI, t);
    }

    public static bool RandomBool()
    {
        return Random.Range(0, 2) == 0;
    }
}
