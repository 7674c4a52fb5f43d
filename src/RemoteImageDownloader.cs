/*
 * Downloads a fixed list of image files into the app's persistent data folder so they can be found
 * there by index. Start launches GetImageList, which waits for network reachability. It then
 * starts one DownloadFile coroutine for each file not yet marked as saved in EncryptedPlayerPrefs,
 * all running at once. A successful download sets the file's saved flag; a failed one waits five
 * seconds and retries without limit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

public class RemoteImageDownloader : SingletonBehaviour<RemoteImageDownloader> 
{
    /// <summary>
    /// Each request appends a file name to this base directly, so it must end with a separator.
    /// </summary>
    [SerializeField] string ImageURL = "http://cdn.archergame.example/archer/";
    string playerprefskey;
    /// <summary>
    /// Files are saved and flagged under these exact names, and their positions are the indexes
    /// used by GetFileName and IsImagedSavedToPlayerPrefs.
    /// </summary>
    string[] imagesToDownload = { "Island1_Pg1_bg72.png",
        "Island1_Pg2_bg72.png",
        "Island1_Pg3_bg72.png",
        "Island1_Pg4_bg72.png",
        "Island1_Pg5_bg72.png",
        "Island1_Pg1_lvl1_72.png",
        "Island1_Pg1_lvl2_72.png",
        "Island1_Pg1_lvl3_72.png",
        "Island1_Pg1_lvl4_72.png",
        "Island1_Pg1_lvl5_72.png",
        "Island1_Pg1_lvl6_72.png",
        "Island1_Pg2_lvl7_72.png",
        "Island1_Pg2_lvl8_72.png",
        "Island1_Pg2_kumes_72.png",
        "Island1_Pg2_lvl9_72.png",
        "Island1_Pg2_lvl10_72.png",
        "Island1_Pg2_lvl11_72.png",
        "Island1_Pg2_lvl12_72.png",
        "Island1_Pg3_lvl13_72.png",
        "Island1_Pg3_lvl14_72.png",
        "Island1_Pg3_lvl15_72.png",
        "Island1_Pg3_lvl16_72.png",
        "Island1_Pg3_lvl17_72.png",
        "Island1_Pg3_lvl18_72.png",
        "Island1_Pg4_lvl19_72.png",
        "Island1_Pg4_lvl20_72.png",
        "Island1_Pg4_lvl21_72.png",
        "Island1_Pg4_lvl22_72.png",
        "Island1_Pg4_lvl23_72.png",
        "Island1_Pg4_lvl24_72.png",
        "Island1_Pg5_lvl25_72.png",
        "Island1_Pg5_lvl26_72.png",
        "Island1_Pg5_lvl27_72.png",
        "Island1_Pg5_lvl28_72.png",
        "Island1_Pg5_lvl29_72.png",
        "Island1_Pg5_lvl30_72.png",
        "Island2_Pg1_Bg72.png",
        "Island2_Pg2_Bg72.png",
        "Island2_Pg3_Bg72.png",
        "Island2_Pg4_Bg_72.png",
        "Island2_Pg5_Bg_72.png",
        "Island2_Pg1_lvl1_72.png",
        "Island2_Pg1_lvl2_72.png",
        "Island2_Pg1_lvl3_72.png",
        "Island2_Pg1_lvl4_72.png",
        "Island2_Pg1_lvl5_72.png",
        "Island2_Pg1_lvl6_72.png",
        "Island2_Pg2_lvl1_72.png",
        "Island2_Pg2_lvl2_72.png",
        "Island2_Pg2_lvl3_72.png",
        "Island2_Pg2_lvl4_72.png",
        "Island2_Pg2_lvl5_72.png",
        "Island2_Pg2_lvl6_72.png",
        "Island2_Pg3_lvl1_72.png",
        "Island2_Pg3_lvl2_72.png",
        "Island2_Pg3_lvl3_72.png",
        "Island2_Pg3_lvl4_72.png",
        "Island2_Pg3_lvl5_72.png",
        "Island2_Pg3_lvl6_72.png",
        "Island2_Pg4_lvl1_72.png",
        "Island2_Pg4_lvl2_72.png",
        "Island2_Pg4_lvl3_72.png",
        "Island2_Pg4_lvl4_72.png",
        "Island2_Pg4_lvl5_72.png",
        "Island2_Pg4_lvl6_72.png",
        "Island2_Pg5_lvl1_72.png",
        "Island2_Pg5_lvl2_72.png",
        "Island2_Pg5_lvl3_72.png",
        "Island2_Pg5_lvl4_72.png",
        "Island2_Pg5_lvl5_72.png",
        "Island2_Pg5_lvl6_72.png",
        "Island2_Pg5_lvl6_yukselti_72.png",
        "Island3_Pg1_BG.png",
        "Island3_Pg2_BG.png",
        "Island3_Pg3_BG.png",
        "Island3_Pg4_BG.png",
        "Island3_Pg5_BG.png",
        "Island3_Pg1_lvl_1.png",
        "Island3_Pg1_lvl_2.png",
        "Island3_Pg1_lvl_3.png",
        "Island3_Pg1_lvl_4.png",
        "Island3_Pg1_lvl_5.png",
        "Island3_Pg1_lvl_6.png",
        "Island3_Pg2_lvl_1.png",
        "Island3_Pg2_lvl_2.png",
        "Island3_Pg2_lvl_3.png",
        "Island3_Pg2_lvl_4.png",
        "Island3_Pg2_lvl_5.png",
        "Island3_Pg2_lvl_6.png",
        "Island3_Pg3_lvl_1.png",
        "Island3_Pg3_lvl_2.png",
        "Island3_Pg3_lvl_3.png",
        "Island3_Pg3_lvl_4.png",
        "Island3_Pg3_lvl_5.png",
        "Island3_Pg3_lvl_6.png",
        "Island3_Pg4_lvl_1.png",
        "Island3_Pg4_lvl_2.png",
        "Island3_Pg4_lvl_3.png",
        "Island3_Pg4_lvl_4.png",
        "Island3_Pg4_lvl_5.png",
        "Island3_Pg4_lvl_6.png",
        "Island3_Pg5_lvl_1.png",
        "Island3_Pg5_lvl_2.png",
        "Island3_Pg5_lvl_3.png",
        "Island3_Pg5_lvl_4.png",
        "Island3_Pg5_lvl_5.png",
        "Island3_Pg5_lvl_6.png",
        "Island3_Pg5_onTaraftakiler2_72.png" };
    // Use this for initialization
    void Start ()
    {
        StartCoroutine(GetImageList());
        DontDestroyOnLoad(this.gameObject);        
    }

    IEnumerator GetImageList()
    {
        // Polls once per frame until some network is reachable; it does not check that the server
        // answers.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return null;
        }

        playerprefskey = "-" + Application.platform + "-" + Application.version;
        for (int i = 0; i < imagesToDownload.Length; i++)
        {
            // This path is only logged; DownloadFile builds the same path itself.
            string _path = Path.Combine(Application.persistentDataPath, GetFileName(i));
            
            Debug.Log(_path);
            // A file saved by a finished download is never fetched again, even if the remote copy
            // changes; one left by a cut or failed download is fetched again.
            if (!IsImagedSavedToPlayerPrefs(i))
            {
                StartCoroutine(DownloadFile(i));
            }
        }        
    }

    IEnumerator DownloadFile(int index)
    {
        float startTime = Time.time;
        UnityWebRequest uwr = new UnityWebRequest(ImageURL + imagesToDownload[index], UnityWebRequest.kHttpVerbGET);
        // Timeout is in seconds; a timed-out request reports an error and goes through the retry
        // below.
        uwr.timeout = 20;
        string _path = Path.Combine(Application.persistentDataPath, imagesToDownload[index]);

        DownloadHandlerFile _downloadHandlerFile = new DownloadHandlerFile(_path);
        uwr.chunkedTransfer = false;
        // A failed or aborted download deletes its partial file.
        _downloadHandlerFile.removeFileOnAbort = true;
        uwr.downloadHandler = _downloadHandlerFile; 

        //Send the request then wait here until it returns
        yield return uwr.SendWebRequest();
        // Retries are unbounded: each failure waits 5 seconds and starts a fresh coroutine for the
        // same index, while this one goes on to dispose its request.
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.LogError(uwr.error + " with " + imagesToDownload[index]);
            yield return new WaitForSeconds(5);
            StartCoroutine(DownloadFile(index));
        }
        else
        {
            SetPlayerPrefs(index);
            Debug.Log((Time.time - startTime) + " File successfully downloaded and saved to " + _path);
        }        
        // Disposing releases the request and its file handler on both paths.
        uwr.Dispose();
    }

    void SetPlayerPrefs(int index)
    {
        // The key is SavedImage followed by the file name, so a renamed entry counts as not saved
        // and is fetched again.
        EncryptedPlayerPrefs.SetInt("SavedImage" + imagesToDownload[index], 1);
    }

    public bool IsImagedSavedToPlayerPrefs(int index)
    {
        // Only a stored 1 counts as saved; a missing key reads as 0.
        int _isSaved = EncryptedPlayerPrefs.GetInt("SavedImage" + imagesToDownload[index], 0);
        if(_isSaved == 1)
        {
            return true;
        }
        return false;
    }

    public string GetFileName(int index)
    {
        // Returns only the bare name, under which the file is stored in
        // Application.persistentDataPath.
        return imagesToDownload[index];
    }
}
