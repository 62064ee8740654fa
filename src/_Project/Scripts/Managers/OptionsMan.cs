using UnityEngine;

/// <summary>
/// Options singleton. Each field holds its default until a PlayerPrefs key for that setting is
/// found.
/// </summary>
public class OptionsMan : MonoBehaviour {

    public static OptionsMan OM;

    public float masterVol = 0.5f;
    public float musicVol = 0.5f;
    public float sensitivity = 1.0f;
    public float quality = 2.0f; //0 = low, 1 = medium, 2 = high

    public float thoughtBubbleSpeed = 1;

    public bool confRestartLevel = true;
    public bool confMainMenu = true;

    public int energyBarLeft = 0;
    public int energyBarRight = 0;
    public bool energyBarRadial = true;


    private bool initialised = false;

    // constants for default sensitivity setting
    public float minDefSens = 1.0f;
    public float maxDefSens = 1.5f;
    public float minScreenAdjSize = 6;
    public float maxScreenAdjSize = 10;


	// Use this for initialization
	void Awake ()
    {
        Initialise();
	}

    public void Initialise()
    {
        if(!initialised)
        {
            if (OM == null)
            {
                OM = this;
            }

            // LoadOptions ends in UpdateAudio, which needs AudioMan.AM. Initialising it first
            // avoids a tag lookup there.
            if (AudioMan.AM == null)
            {
                // Throws if no object carries the AudioManager tag.
                GameObject.FindGameObjectWithTag("AudioManager").GetComponent<AudioMan>().Initialise();
            }

            LoadOptions();

            // Only the HUD present in the current scene is refreshed.
            if(HUDMan.HM != null)
            {
                HUDMan.HM.SetOptionsGUI();
            }

            if(MenuHUDMan.MHM != null)
            {
                MenuHUDMan.MHM.SetOptionsGUI();
            }
            initialised = true;
        }
    }

    void LoadOptions()
    {
        //--------
        //Default value loading
        //--------

        //The default values set at this level are:
        //[Field] - [Default Value]
        //masterVol - 0.5
        //musicVol - 0.5
        //sensitivity - adjusted for the screen size
        //quality - 2 (high)
        //thoughtBubbleSpeed - 1.0
        //confRestartLevel = true
        //confMainMenu = true
        //energyBarLeft = 0 
        //energyBarRight = 0 
        //energyBarRadial = true
        
        if (PlayerPrefs.HasKey("MasterVolume"))
        {
            masterVol = PlayerPrefs.GetFloat("MasterVolume");
            // Set only when a saved value exists. Otherwise the listener keeps its current volume,
            // not masterVol's default.
            AudioListener.volume = masterVol;
        }
        if (PlayerPrefs.HasKey("MusicVolume"))
        {
            musicVol = PlayerPrefs.GetFloat("MusicVolume");
        }
        if (PlayerPrefs.HasKey("Sensitivity"))
        {
            sensitivity = PlayerPrefs.GetFloat("Sensitivity");
        }
        else // if the player's sensitivity is not set
        {
            // The screen-based default is not saved, so it is recomputed on every load until the
            // player sets a value.
            SetDefaultSensitivityForScreenSize();
        }
        if (PlayerPrefs.HasKey("ThoughtBubbleSpeed"))
        {
            thoughtBubbleSpeed = PlayerPrefs.GetFloat("ThoughtBubbleSpeed");
        }
        if (PlayerPrefs.HasKey("ConfRestartLevel"))
        {
            // Only a stored 1 reads as true; any other number is false.
            confRestartLevel = (PlayerPrefs.GetInt("ConfRestartLevel") == 1) ? true : false;
        }
        if (PlayerPrefs.HasKey("ConfMainMenu"))
        {
            confMainMenu = (PlayerPrefs.GetInt("ConfMainMenu") == 1) ? true : false;
        }
        if (PlayerPrefs.HasKey("EnergyBarLeft"))
        {
            energyBarLeft = PlayerPrefs.GetInt("EnergyBarLeft");
        }
        if (PlayerPrefs.HasKey("EnergyBarRight"))
        {
            energyBarRight = PlayerPrefs.GetInt("EnergyBarRight");
        }
        if (PlayerPrefs.HasKey("EnergyBarRadial"))
        {
            energyBarRadial = (PlayerPrefs.GetInt("EnergyBarRadial") == 1) ? true : false;
        }
       

        UpdateAudio();
    }
    
    public void SetDefaultSensitivityForScreenSize()
    { 
        // Screen.dpi is 0 when Unity cannot determine it, and sensitivity then keeps its current
        // value.
        if(Screen.dpi != 0)
        {
            // Example with the default bounds: 1080x1920 at 240 dpi is 4.5 by 8 inches, a diagonal
            // of about 9.18, which lies within 6 to 10. Sensitivity is then 1 + (3.18 / 4) * 0.5,
            // about 1.40. Diagonals at or below 6 give 1.0 and those at or above 10 give 1.5.
            float phoneScreenWidthInInches = Screen.width / Screen.dpi;
            float phoneScreenHeightInInches = Screen.height / Screen.dpi;
            
            // get the diagonal:
            // c = sqrt(a^2 + b^2)
            float phoneScreenDiagonalInInches = Mathf.Sqrt (Mathf.Pow(phoneScreenWidthInInches, 2) + Mathf.Pow (phoneScreenHeightInInches, 2));

			//Clamp the value between x and y for consistent tinkering
			phoneScreenDiagonalInInches = Mathf.Clamp(phoneScreenDiagonalInInches, minScreenAdjSize, maxScreenAdjSize);

			//Interpret a value between minDefSens and maxDefSens and apply it to our default sensitivity
			sensitivity = (phoneScreenDiagonalInInches - minScreenAdjSize) / (maxScreenAdjSize - minScreenAdjSize) * (maxDefSens - minDefSens) + minDefSens;
        }
    }

    #region GUI ACCESSORS

    //These functions are exposed here to save adding hooks into every slider, etc. 
    //Just plop them in the OnValueChange for whatever GUI element you want to use
    //which is in charge of setting your value
    public void UpdateMasterVol(float val)
    {
        // Each setter stores the value, then reloads every option so the fields and audio match
        // storage.
        PlayerPrefs.SetFloat("MasterVolume", val);
        LoadOptions();
    }

    public void UpdateMusicVol(float val)
    {
        PlayerPrefs.SetFloat("MusicVolume", val);
        LoadOptions();
    }

    public void UpdateSensitivity(float val)
    {
        PlayerPrefs.SetFloat("Sensitivity", val);
        LoadOptions();
    }


    public void UpdateThoughtBubbleSpeed(float val)
    {
        PlayerPrefs.SetFloat("ThoughtBubbleSpeed", val);
        LoadOptions();
    }

    public void UpdateRestartLvlConf(bool val)
    {
        PlayerPrefs.SetInt("ConfRestartLevel", (val) ? 1 : 0);
        LoadOptions();
    }

    public void UpdateMainMenuConf(bool val)
    {
        PlayerPrefs.SetInt("ConfMainMenu", (val) ? 1 : 0);
        LoadOptions();
    }

    public void UpdateEnergyBarLeft(int val)
    {
        PlayerPrefs.SetInt("EnergyBarLeft", val);
        LoadOptions();
    }

    public void UpdateEnergyBarRight(int val)
    {
        PlayerPrefs.SetInt("EnergyBarRight", val);
        LoadOptions();
    }

    public void UpdateEnergyBarRadial(bool val)
    {
        PlayerPrefs.SetInt("EnergyBarRadial", (val) ? 1 : 0);
        LoadOptions();
    }
    #endregion



    private void UpdateAudio()
    {
        if (AudioMan.AM != null)
        {
            AudioMan.AM.VolumeChanged();
        }
        else
        {
            // Initialises the tagged AudioMan on demand, then calls itself again so VolumeChanged
            // runs.
            GameObject.FindGameObjectWithTag("AudioManager").GetComponent<AudioMan>().Initialise();
            UpdateAudio();
        }
    }


}
