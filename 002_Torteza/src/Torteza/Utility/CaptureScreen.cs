/*
 * Takes a PNG screenshot, waits for the file to appear, and then on Android asks the media scanner
 * to index the file so the device's media store lists it. The work runs as a coroutine on the
 * MonoBehaviour passed to CaptureScreenStart, so that object must stay active until the coroutine
 * ends. On Android the file is sent to DCIM/Camera through a relative path four levels above the
 * app's data folder. On other platforms the path polled for it is under the persistent data path.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


namespace Torteza.Utility
{
    public static class CaptureScreen
    {
        /// <summary>
        /// Time the latest capture started: it supplies the file name's ticks and the start of the
        /// 30-second wait.
        /// </summary>
        private static DateTime captureTime;


        public static void CaptureScreenStart(MonoBehaviour mb)
        {
            mb.StartCoroutine(CaptureScreenCoroutine());
        }


        private static IEnumerator CaptureScreenCoroutine()
        {
            captureTime = DateTime.Now;
            // Ticks count 100-nanosecond units, so captures taken at different moments get
            // different names.
            string fileName = "screenshot"+captureTime.Ticks.ToString()+".png";
            string filePath;

            if(Application.platform == RuntimePlatform.Android)
            {
                Application.CaptureScreenshot("../../../../DCIM/Camera/"+fileName);
                filePath = System.IO.Path.Combine(Application.persistentDataPath+"/../../../../DCIM/Camera/", fileName);
            }
            else
            {
                Application.CaptureScreenshot(fileName);
                filePath = System.IO.Path.Combine(Application.persistentDataPath, fileName);
            }

            // The file is written over later frames: the scan waits for it, for 30 seconds at most.
            while (!File.Exists(filePath) && (DateTime.Now - captureTime).TotalSeconds <= 30)
            {
                yield return null;
            }

            // Runs once the file exists or the 30 seconds are up, whichever comes first, so the
            // scan may be requested for a file that isn't there yet.
            SetViewer(fileName);
            yield break;
        }


        private static void SetViewer(string fileName)
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                using(var cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using(var ojc_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using(var ojc_Context = ojc_Activity.Call<AndroidJavaObject>("getApplicationContext"))
                using(var cls_MediaScannerConnection = new AndroidJavaClass("android.media.MediaScannerConnection"))
                using(var cls_Environment = new AndroidJavaClass("android.os.Environment"))
                using(var ojcExternalStorageDirectory = cls_Environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
                {
                    // Rebuilds the path from the external storage root's DCIM/Camera folder, the
                    // folder the coroutine's Android branch writes to.
                    string filePath = ojcExternalStorageDirectory.Call<string>("toString") + "/DCIM/Camera/" + fileName;
                    // Passes the application context, one path and its MIME type, with a null
                    // listener, so no completion is reported; the using blocks release every Java
                    // reference afterwards.
                    cls_MediaScannerConnection.CallStatic(
                        "scanFile", 
                        ojc_Context, 
                        new string[]{ filePath }, 
                        new string[]{ "image/png" }, 
                        null
                        );
                }
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {

            }
        }
    }
}
