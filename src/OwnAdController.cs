/*
 * Downloads a small promo file from serverURL at start: its first line is a promote number and its
 * second an app bundle ID. When the number differs from the one saved in PlayerPrefs, the matching
 * PNG is downloaded into a texture and IsAdLoaded turns true, for other code to read through the
 * getters. The object persists across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

public class OwnAdController : SingletonBehaviour<OwnAdController>
{
    [SerializeField] private string serverURL = "http://data.promo-server.example/promo/android/dialog/";
    private string gameFilename = "archers_en.txt";

    private Texture2D texture;
    private bool isAdLoaded;
    /// <summary>
    /// Read from the promo file's second line; it also names the image file on the server.
    /// </summary>
    private string promoteAppBundleID = string.Empty;

    private string iosAppID = string.Empty;
    private bool isPromoteNumberDifferent = false;

    private bool isAdShown;

    #region Getters

    public bool IsAdLoaded
    {
        get { return isAdLoaded; }
    }

    public Texture2D Texture
    {
        get { return texture; }
    }

    public string PromoteAppBundleID
    {
        get { return promoteAppBundleID; }
    }

    public string IosAppID
    {
        get { return iosAppID; }
    }

    public bool IsPromoteNumberDifferent
    {
        get { return isPromoteNumberDifferent; }
        set { isPromoteNumberDifferent = value; }
    }

    public bool IsAdShown
    {
        get { return isAdShown; }
        set { isAdShown = value; }
    }

    #endregion

    private void Start()
    {
        StartCoroutine(_ReadGameFile());
        DontDestroyOnLoad(gameObject);
    }

    private IEnumerator _ReadGameFile()
    {
        // Start a download of the given URL

        string fullPath = serverURL + gameFilename;

        if (!FileExistsInURL(fullPath))
        {
            fullPath = serverURL + gameFilename;
        }

        WWW w = new WWW(fullPath);

        // Wait for download to complete
        yield return w;

        if (w.error == null)
        {
            // Splitting on both \r and \n with empty entries removed means CRLF files give no
            // blank lines.
            List<string> lines = new List<string>(w.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            // With fewer than two lines, neither the number nor the bundle ID is read.
            if (lines.Count < 2)
            {
                Debug.Log("Error .. unexpected promo data in " + fullPath);
                yield break;
            }
            int promoteNumber;
            // An unparsable number leaves isPromoteNumberDifferent false, so no image loads,
            // though the bundle ID is still stored.
            bool isParsable = Int32.TryParse(lines[0], out promoteNumber);

            isPromoteNumberDifferent = false;

            if (isParsable)
            {
                isPromoteNumberDifferent = checkPromoteNumber(promoteNumber);
            }
            promoteAppBundleID = lines[1];

            if(isPromoteNumberDifferent)
            {
                StartCoroutine(_LoadImageIntoTexture());
            }
        }
        else
        {
            Debug.Log("Error .. " + w.error);
        }
    }

    private IEnumerator _LoadImageIntoTexture()
    {
        if (promoteAppBundleID != string.Empty)
        {
            // The bundle ID is URL-escaped and given a .png extension under the same server path.
            string url = serverURL + Uri.EscapeDataString(promoteAppBundleID) + ".png";

            WWW www = new WWW(url);
            yield return www;

            if (www.error == null)
            {
                // The texture is sized from the download and filled by LoadImageIntoTexture.
                // isAdLoaded turns true only after this succeeds.
                // Each read of www.texture makes a new texture, so it is read once and released.
                Texture2D downloaded = www.texture;
                texture = new Texture2D(downloaded.width, downloaded.height, TextureFormat.DXT1, false);
                Destroy(downloaded);
                www.LoadImageIntoTexture(texture);

                isAdLoaded = true;
            }
            else
            {
                Debug.Log("Error .. " + www.error);
            }
        }
    }

    /// <summary>
    /// Returns true when the promote number is new. Example: none saved and 4 received saves 4,
    /// sets OwnAdInstalled 0, returns true; 4 again sets OwnAdInstalled 1, returns false; then 5
    /// saves 5, sets 0, returns true.
    /// </summary>
    private bool checkPromoteNumber(int promoteNumber)
    {
        var isNewNumber = false;

        if (!PlayerPrefs.HasKey("promoteNumber"))
        {
            PlayerPrefs.SetInt("promoteNumber", promoteNumber);
            EncryptedPlayerPrefs.SetInt("OwnAdInstalled", 0);
            isNewNumber = true;
        }
        else
        {
            if (PlayerPrefs.GetInt("promoteNumber", 1) == promoteNumber)
            {
                EncryptedPlayerPrefs.SetInt("OwnAdInstalled", 1);
                isNewNumber = false;
            }
            else
            {
                PlayerPrefs.SetInt("promoteNumber", promoteNumber);
                EncryptedPlayerPrefs.SetInt("OwnAdInstalled", 0);
                isNewNumber = true;
            }
        }

        return isNewNumber;
    }

    /// <summary>
    /// Sends a HEAD request with a 1200 ms timeout and waits for the answer. Any response gives
    /// true and a WebException gives false; the response is closed in every case.
    /// </summary>
    private bool FileExistsInURL(string url)
    {
        bool result = false;
        WebRequest webRequest = WebRequest.Create(url);
        webRequest.Timeout = 1200;
        webRequest.Method = "HEAD";
        HttpWebResponse response = null;
        try
        {
            response = (HttpWebResponse)webRequest.GetResponse();
            result = true;
        }
        catch (WebException webException)
        {
            Debug.Log(url + " doesn't exist: " + webException.Message);
            result = false;
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }
        }
        return result;
    }
}
