using UnityEngine;

//Drives the intro animation objects of a level; the player's animation manager skips them
public class TutorialIntroAnimationHelper : MonoBehaviour
{
    Animator anim;
    bool initialised = false;

    void Awake()
    {
        Initialise();
    }

    void Initialise()
    {
        if (!initialised)
        {
            anim = GetComponent<Animator>();
            initialised = true;
        }
    }

    public void SkipLvl25Intro()
    {
        Initialise();
        anim.SetTrigger("SkipLvl25Intro");
    }
}
