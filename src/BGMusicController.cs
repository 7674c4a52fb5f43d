/*
 * Keeps one persistent background music source and picks its clip on each scene change. Start
 * applies the saved MusicOn setting and subscribes SceneChanged to
 * SceneManager.activeSceneChanged; from then on each scene name maps to a clip, and the volume
 * methods let other code mute, restore or set the level.
 */
using UnityEngine;

public class BGMusicController : SingletonBehaviour<BGMusicController> 
{
    [SerializeField]
    AudioSource source;
    [SerializeField]
    AudioClip mainMenuClip;
    [SerializeField]
    AudioClip trainingClip;
    [SerializeField]
    AudioClip singlePlayerClip;
    [SerializeField]
    AudioClip singlePlayerAfterLevel10Clip;
    [SerializeField]
    AudioClip mapClip;
    [SerializeField]
    AudioClip campaignClip;
    [SerializeField]
    AudioClip dragonClip;
    [SerializeField]
    AudioClip japanClip;

    // Use this for initialization
    void Start ()
    {
        // Surviving scene loads lets the same source keep playing across them.
        DontDestroyOnLoad(this.gameObject);

        // MusicOn is read with a default of 1, so music is on unless it was saved as 0.
        if (EncryptedPlayerPrefs.GetInt("MusicOn", 1) == 0)
        {
            VolumeOff();
        }

        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += SceneChanged;
    }

    private void SceneChanged(UnityEngine.SceneManagement.Scene previousScene, UnityEngine.SceneManagement.Scene newScene)
    {
        // Most scenes restart the source only when their clip differs, so moving between scenes
        // that share a clip keeps the music going; scenes not named here leave the current clip
        // playing.
        if (newScene.name == "MainMenu" && source.clip != mainMenuClip)
        {
            source.Stop();
            source.clip = mainMenuClip;
            source.Play();
        }
        else if (newScene.name == "Training" && source.clip != trainingClip)
        {
            source.Stop();
            source.clip = trainingClip;
            source.Play();
        }
        else if (newScene.name == "CampaignIsland" || newScene.name == "CampaignMapA" || newScene.name == "CampaignMapB" || newScene.name == "CampaignMapC")
        {
            if (source.clip != mapClip)
            {
                source.Stop();
                source.clip = mapClip;
                source.Play();
            }
        }
        else if (newScene.name == "SingleMain")
        {
            // In campaign mode the clip is always restarted: dragon music when the current
            // campaign level is in DragonLevels, campaign music otherwise.
            if (InventoryController.instance.CampaignMode)
            {
                source.Stop();
                if (InventoryController.instance.DragonLevels.Contains(InventoryController.instance.CampaignLevel))
                {
                    source.clip = dragonClip;
                }
                else
                {
                    source.clip = campaignClip;
                }
                source.Play();
            }
            else if (source.clip != singlePlayerClip)
            {
                source.Stop();
                source.clip = singlePlayerClip;
                source.Play();
            }
        }
        else if (newScene.name == "MultiMain")
        {
            source.Stop();
            // Each test draws a new Random.value, so the odds are 25% single player, 37.5%
            // training, about 28% main menu and about 9% after-level-10.
            if (Random.value < 0.25f)
            {
                source.clip = singlePlayerClip;
            }
            else if(Random.value < 0.50f)
            {
                source.clip = trainingClip;
            }
            else if (Random.value < 0.75f)
            {
                source.clip = mainMenuClip;
            }
            else
            {
                source.clip = singlePlayerAfterLevel10Clip;
            }            
            source.Play();
        }
        else if (newScene.name == "SingleMainJapan" && source.clip != japanClip)
        {
            source.Stop();
            source.clip = japanClip;
            source.Play();
        }
    }

    public void SinglePlayerAfterLevel10Music()
    {
        // Switches without stopping first; Play starts the new clip from its beginning.
        if (source.clip != singlePlayerAfterLevel10Clip)
        {
            source.clip = singlePlayerAfterLevel10Clip;
            source.Play();
        }
    }

    public void VolumeOff()
    {
        // The null check lets these be called when no source is assigned.
        if (source)
        {
            source.volume = 0.0f;
        }
    }

    public void VolumeOn()
    {
        if(source)
        {
            // 0.8 is the restored level, not full volume.
            source.volume = 0.8f;
        }
    }

    public void SetVolume(float v)
    {
        if(source)
        {
            source.volume = v;
        }   
    }
}
