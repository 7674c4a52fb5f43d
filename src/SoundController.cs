/*
 * Every public Play method hands one inspector-assigned clip and its delay to the private Play,
 * which is the only place sound is produced. Play first checks the SFXOn preference. It then plays
 * the clip at once, or starts _Play to wait and play it later. All clips share the single source
 * field through PlayOneShot, so several effects can sound together without cutting each other off.
 * Callers reach this through the singleton instance and need no setup beyond the inspector
 * references.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects on one AudioSource, each after an optional delay; silent while
/// the saved SFXOn setting is 0.
/// </summary>
public class SoundController : SingletonBehaviour<SoundController>
{
    #region VARIABLES

    /// <summary>
    /// The one AudioSource behind every effect. Only PlayOneShot is used on it, so its own clip and
    /// play state are never touched here.
    /// </summary>
    [SerializeField]
    AudioSource source;
    [SerializeField]
    AudioClip arrowCrackClip;
    [SerializeField]
    AudioClip arrowPenetrateClip;
    [SerializeField]
    AudioClip arrowThrowFlamedClip;
    [SerializeField]
    AudioClip arrowThrowClip;
    [SerializeField]
    AudioClip arrowThrowStrongClip;
    [SerializeField]
    AudioClip batBiteClip;
    [SerializeField]
    AudioClip batHitClip;
    [SerializeField]
    AudioClip bloodSquirtClip;
    [SerializeField]
    AudioClip buttonClickClip;
    [SerializeField]
    AudioClip buyItemClip;
    [SerializeField]
    AudioClip campaignDefeatClip;
    [SerializeField]
    AudioClip coinCaseHitClip;
    [SerializeField]
    AudioClip countDownClip;
    [SerializeField]
    AudioClip deathPlayerClip;
    [SerializeField]
    AudioClip defeatClip;
    [SerializeField]
    AudioClip diamondBuyClip;
    [SerializeField]
    AudioClip diamondSpendClip;
    [SerializeField]
    AudioClip helmetDownClip;
    [SerializeField]
    AudioClip hitBodyClip;
    [SerializeField]
    AudioClip hitHeadClip;
    [SerializeField]
    AudioClip hitLegClip;
    [SerializeField]
    AudioClip mapCollectCoinClip;
    [SerializeField]
    AudioClip notHaveEnoughCoin4ItemClip;
    [SerializeField]
    AudioClip potionShatterClip;
    [SerializeField]
    AudioClip shieldActiveClip;
    [SerializeField]
    AudioClip yayGerme1Clip;
    [SerializeField]
    AudioClip yayGerme2Clip;
    [SerializeField]
    AudioClip yayGerme3Clip;
    [SerializeField]
    AudioClip yayGerme4Clip;

    #endregion

    #region METHODS

    /// <summary>
    /// The delay is in seconds, and all the Play wrappers below treat it the same way: 0 or less
    /// plays in the same frame, and a positive value defers playback through a coroutine.
    /// </summary>
    public void PlayArrowCrackSound(float delay = 0f)
    {
        Play(arrowCrackClip, delay);
    }

    public void PlayArrowPenetrateSound(float delay = 0f)
    {
        Play(arrowPenetrateClip, delay);
    }

    public void PlayArrowThrowFlamedSound(float delay = 0f)
    {
        Play(arrowThrowFlamedClip, delay);
    }

    public void PlayArrowThrowSound(float delay = 0f)
    {
        Play(arrowThrowClip, delay);
    }

    public void PlayArrowThrowStrongSound(float delay = 0f)
    {
        Play(arrowThrowStrongClip, delay);
    }

    public void PlayBatBiteSound(float delay = 0f)
    {
        Play(batBiteClip, delay);
    }

    public void PlayBatHitSound(float delay = 0f)
    {
        Play(batHitClip, delay);
    }

    public void PlayBloodSquirtSound(float delay = 0f)
    {
        Play(bloodSquirtClip, delay);
    }

    public void PlayButtonClickSound(float delay = 0f)
    {
        Play(buttonClickClip, delay);
    }

    public void PlayBuyItemSound(float delay = 0f)
    {
        Play(buyItemClip, delay);
    }

    public void PlayCampaignDefeatSound(float delay = 0f)
    {
        Play(campaignDefeatClip, delay);
    }

    public void PlayCoinCaseHitSound(float delay = 0f)
    {
        Play(coinCaseHitClip, delay);
    }

    public void PlayCountDownSound(float delay = 0f)
    {
        Play(countDownClip, delay);
    }

    public void PlayDeathPlayerSound(float delay = 0f)
    {
        Play(deathPlayerClip, delay);
    }

    public void PlayDefeatSound(float delay = 0f)
    {
        Play(defeatClip, delay);
    }

    public void PlayDiamondBuy(float delay = 0f)
    {
        Play(diamondBuyClip, delay);
    }

    public void PlayDiamondSpend(float delay = 0f)
    {
        Play(diamondSpendClip, delay);
    }

    public void PlayHelmetDownSound(float delay = 0f)
    {
        Play(helmetDownClip, delay);
    }

    public void PlayHitBodySound(float delay = 0f)
    {
        Play(hitBodyClip, delay);
    }

    public void PlayHitHeadSound(float delay = 0f)
    {
        Play(hitHeadClip, delay);
    }

    public void PlayHitLegSound(float delay = 0f)
    {
        Play(hitLegClip, delay);
    }

    public void PlayMapCollectCoin(float delay = 0f)
    {
        Play(mapCollectCoinClip, delay);
    }

    public void PlayNotHaveEnoughCoin4ItemSound(float delay = 0f)
    {
        Play(notHaveEnoughCoin4ItemClip, delay);
    }

    public void PlayPotionShatterSound(float delay = 0f)
    {
        Play(potionShatterClip, delay);
    }

    public void PlayShieldActiveSound(float delay = 0f)
    {
        Play(shieldActiveClip, delay);
    }

    public void PlayYayGerme1Sound(float delay = 0f)
    {
        Play(yayGerme1Clip, delay);
    }

    public void PlayYayGerme2Sound(float delay = 0f)
    {
        Play(yayGerme2Clip, delay);
    }

    public void PlayYayGerme3Sound(float delay = 0f)
    {
        Play(yayGerme3Clip, delay);
    }

    public void PlayYayGerme4Sound(float delay = 0f)
    {
        Play(yayGerme4Clip, delay);
    }

    /// <summary>
    /// Every wrapper funnels into this method, so the settings check and the choice between delay
    /// and no delay live in one place.
    /// </summary>
    void Play(AudioClip clip, float delay)
    {
        // Read on every call, so turning effects off in settings takes effect at once.
        if (EncryptedPlayerPrefs.GetInt("SFXOn", 1) == 0)
        {
            // The setting is read only when the call is made. A delayed sound that was already
            // scheduled before effects were turned off still plays, because _Play does not check
            // again.
            return;
        }
        // A negative delay fails this test and plays immediately, the same as zero.
        if (delay > 0f)
        {
            // The coroutine runs on this component, so disabling or destroying it drops any sound
            // still waiting.
            StartCoroutine(_Play(clip, delay));
        }
        else
        {
            source.PlayOneShot(clip);
        }
    }

    IEnumerator _Play(AudioClip clip, float delay)
    {
        // WaitForSeconds counts scaled time. While Time.timeScale is 0, as in TrainingManager's
        // pause, a delayed sound waits until the game resumes.
        yield return new WaitForSeconds(delay);
        source.PlayOneShot(clip);
    }

    #endregion
}
