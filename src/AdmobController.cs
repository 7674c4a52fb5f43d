using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Sets up banner, interstitial and rewarded ads; the object is kept across scene loads.
/// </summary>
public class AdmobController : SingletonBehaviour<AdmobController> {

	private BannerView bannerView;
	private InterstitialAd interstitial;
	private RewardBasedVideoAd rewardBasedVideo;

	private string admobBannerKey = "YOUR_ADMOB_BANNER_UNIT_ID";
	private string admobInterstitialKey = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
	private string admobRewardedKey = "YOUR_ADMOB_REWARDED_UNIT_ID";

	IEnumerator Start () {
		string appId = "YOUR_ADMOB_APP_ID";
		// Initialize the Google Mobile Ads SDK.
		MobileAds.Initialize(appId);

		rewardBasedVideo = RewardBasedVideoAd.Instance;

		// Rewarded video ads
		this.rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
		this.rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
		// The first video is requested here; each later one after the previous closes.
		this.RequestRewardBasedVideo();


		// Waits five seconds before checking the ShowAd flag and the remote banner setting.
		yield return new WaitForSeconds (5.0f);

		if (EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1) {
			if (FirebaseController.instance.GetBannerAdValue ()) {
				BannerSetup ();
			}
			// Initialize an InterstitialAd
			InterstitialSetup ();

		}

		DontDestroyOnLoad (this.gameObject);
	}

	// Banner Ad functions
	public void BannerSetup() {
		// The remote setting is checked here and in BannerShow, so a disabled banner is never
		// created or shown.
		if (!FirebaseController.instance.GetBannerAdValue ()) {
			return;
		}

		if (this.admobBannerKey.Trim().Length != 0)
		{
			if (this.bannerView == null)
			{
				// Create a 320x50 banner at the bottom of the screen.
				this.bannerView = new BannerView(admobBannerKey, AdSize.Banner, AdPosition.Bottom);
				// Create an empty ad request.
				AdRequest request = new AdRequest.Builder().Build();
				// Load the banner with the request.
				this.bannerView.LoadAd(request);

			}
			// A banner stays hidden once loaded until BannerShow is called.
			this.bannerView.Hide();
		}
	}

	public void BannerShow() {
		if (!FirebaseController.instance.GetBannerAdValue ()) {
			return;
		}

		if (this.bannerView != null)
		{

			this.bannerView.Show();
		}
	}

	public void BannerHide() {
		if (this.bannerView != null)
		{
			this.bannerView.Hide();
		}
	}

	// Interstitial Ad functions
	public bool IsInterstitialReady () {
		// If InterstitialSetup has not run, because ShowAd was off or the key is blank,
		// there is no interstitial to show.
		return this.interstitial != null && this.interstitial.IsLoaded ();
	}

	public void InterstitialSetup() {
		if (this.admobInterstitialKey.Trim().Length != 0)
		{
			this.interstitial = new InterstitialAd(admobInterstitialKey);
			AdRequest request = new AdRequest.Builder().Build();
			interstitial.LoadAd(request);
			this.interstitial.OnAdOpening += HandleInterstitialOpening;
			this.interstitial.OnAdClosed += HandleInterstitialClosed;
		}
	}

	public bool InterstitialShow() {
		// only run if it is active
		if (!FirebaseController.instance.GetInterstitialAdValue ()) {
			return false;
		}

		if (this.interstitial != null && this.interstitial.IsLoaded())
		{
			this.interstitial.Show();
			// Each interstitial is shown only once, so the next one starts loading right after
			// Show.
			InterstitialSetup ();
			return true;
		}
		return false;
	}

	public void HandleInterstitialOpening(object sender, System.EventArgs args) {
		// events at ad playing
		if (EncryptedPlayerPrefs.GetInt ("MusicOn", 1) == 1) {
			BGMusicController.instance.VolumeOff();
		}

		// pause the game
		Time.timeScale = 0.0f;
	}

	public void HandleInterstitialClosed(object sender, System.EventArgs args) {
		// The closed ad was replaced by InterstitialSetup at Show, so it is released here.
		((InterstitialAd)sender).Destroy();
		// continue game
		Time.timeScale = 1.0f;

		if (EncryptedPlayerPrefs.GetInt ("MusicOn", 1) == 1) {
			BGMusicController.instance.VolumeOn ();
		}
	}

	// reward based video ad functions
	public bool IsRewardedVideoAvailable () {
		return rewardBasedVideo.IsLoaded ();
	}

	private void RequestRewardBasedVideo()
	{
		AdRequest request = new AdRequest.Builder().Build();
		// Load the rewarded video ad with the request.
		this.rewardBasedVideo.LoadAd(request,
			admobRewardedKey);
	}

	public void ShowRewardBasedVideo()
	{
		if (this.rewardBasedVideo.IsLoaded())
		{
			this.rewardBasedVideo.Show();
		}
	}

	public void HandleRewardBasedVideoRewarded(object sender, Reward args) {
		IronSourceController.instance.RewardUser ();
	}

	public void HandleRewardBasedVideoClosed(object sender, System.EventArgs args) {
		// Request a new video for the user.
		this.RequestRewardBasedVideo();
	}


}
