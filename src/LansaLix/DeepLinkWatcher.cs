using LansaLix.Logging;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LansaLix
{
    public sealed class DeepLinkWatcher
    {
        public delegate void DeepLinkEventHandler(DeepLinkData deepLinkData);
        public event DeepLinkEventHandler DeepLinkRequestedEvent;

        private IntPtr _hWnd_Unity;

        [DllImport("user32.dll")]
        static extern uint GetActiveWindow();

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Starts polling at construction and captures the game window so it can be brought forward
        /// when a link arrives.
        /// </summary>
        public DeepLinkWatcher(string rootPath, MonoBehaviour coroutineContainer)
        {
            coroutineContainer.StartCoroutine(DeepLinkFilePoll(rootPath));

            // Beware that this only works when Unity is launched by Explorer
            // It does not work when launched in Unity Editor, Visual Studio, or other programmatic contexts

            try
            {
                _hWnd_Unity = (IntPtr)GetActiveWindow();
            }
            catch (DllNotFoundException)
            {
            }
        }

        private IEnumerator DeepLinkFilePoll(string pathToSearch)
        {
            while(true)
            {
                DeepLinkData deepLinkData = PollDeepLinkFileOnce(pathToSearch);
                if(deepLinkData != null)
                {
                    // Brings the game to the front before raising the event.
                    try
                    {
                        SetForegroundWindow(_hWnd_Unity);
                    }
                    catch (DllNotFoundException)
                    {
                    }
                    DeepLinkRequestedEvent?.Invoke(deepLinkData);
                }

                // Polls every quarter second.
                yield return new WaitForSeconds(0.25f);
            }
        }

        /// <summary>
        /// The console app writes '*.mtdl' files
        /// They need to be remove quickly after
        /// Validate what the file has in it and parse it accordingly
        /// </summary>
        static public DeepLinkData PollDeepLinkFileOnce(string pathToSearch)
        {
            string[] files;
            try
            {
                files = Directory.GetFiles(pathToSearch, "*.mtdl");
            }
            catch
            {
                // This will throw if access rights to directory are invalid
                // This will happen during unit tests
                return null;
            }
            // Only the first matching file is handled per call; the others wait for later polls.
            if (files.Length > 0)
            {
                string link;
                try
                {
                    using (StreamReader sr = new StreamReader(files[0]))
                    {
                        link = sr.ReadToEnd();
                    }
                    // readToEnd might require additional unlocking / a slight delay
                    File.Delete(files[0]);
                }
                catch (IOException ioe)
                {
                    // We don't want to continuously show the error
                    Log.Error(LogGroups.Engine, "IO error on deep link file. " + ioe);
                    return null;
                }

                DeepLinkData deepLinkData;
                // Contents that fail to parse are dropped after the file is deleted.
                if (DeepLinkParser.TryGetDeepLinkData(link, out deepLinkData))
                {
                    return deepLinkData;
                }
            }

            return null;
        }
    }
}
