/*
 * Opens the Android share sheet with plain text built from subject, ShareMessage and url, and logs
 * a share event. Share starts the ShareScreenshot coroutine unless isProcessing says one is
 * already running. The coroutine waits for the end of the frame, builds an ACTION_SEND intent,
 * wraps it in a chooser and starts it from the current Unity activity. In the editor the intent
 * step is skipped.
 */
using Evritro.Analytics;
using System.Collections;
using UnityEngine;


public class ShareUtils : MonoBehaviour
{
    public string subject;//subj
    public string ShareMessage;//additional text
    public string url;
    private bool isProcessing;

    public void ShareScreenshotWithText()
    {
    }


    #region Share

    public void Share()
    {
        if(!isProcessing)
            StartCoroutine(ShareScreenshot());

        // The event fires on every press, even when no new coroutine starts.
        FireBaseManager.Instance.TriggerEvent("SHARE_PRESSED");
    }

    public IEnumerator ShareScreenshot()
    {
        isProcessing = true;
        yield return new WaitForEndOfFrame();


        if (!Application.isEditor)
        {
            //      SET UP THE INTENT
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject); // text to preface the sharesheet
            // Message and url are joined with a newline, e.g. "Try it" and a link become two
            // lines.
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), ShareMessage + "\n" + url);
            //SHOW THE SHARESHEET!!!
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Algorythm - Share to");
            unityActivity.Call("startActivity", chooser);
        }

        // The flag clears once startActivity returns, so the guard spans only the frame wait and
        // the intent setup.
        isProcessing = false;
    }
    #endregion
}
