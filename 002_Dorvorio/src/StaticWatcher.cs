/*
 * A lazily created stopwatch that lasts across scene loads and times intervals in scaled game
 * time. Each completed interval is kept in memory and saved to a text file in the persistent data
 * folder, one value per line, which is reloaded on Awake. Call StartWatcher, then StopWatcher.
 * Each stop appends one duration, rewrites the whole file, and fires the callback given to the
 * matching start once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Dorvorio
{
    public class StaticWatcher : MonoBehaviour
    {
        private static StaticWatcher _instance;

        public static StaticWatcher Instance
        {
            get
            {
                // AddComponent runs Awake at once, so savePath is set and past times are loaded
                // before the instance is returned.
                if (_instance == null)
                {
                    GameObject go = new GameObject("Watcher");
                    _instance = go.AddComponent<StaticWatcher>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        private float startTime = 0f;
        private bool running = false;

        private List<float> elapsedTimes = new List<float>();
        private Action<float> onStop;
        
        private string savePath;
        
        private void Awake()
        {
            savePath = Path.Combine(Application.persistentDataPath, "watcher_times2.txt");
            LoadTimes();
        }

        /// <summary>
        /// Starts the watcher and optionally provides a callback that will be invoked when the watcher stops.
        /// </summary>
        /// <param name="onStopCallback">Optional callback to be invoked when the watcher stops.</param>
        public void StartWatcher(Action<float> onStopCallback = null)
        {
            // Starting again while running restarts from now and replaces any pending callback.
            startTime = Time.time;
            running = true;
            onStop = onStopCallback;
            Debug.Log("Watcher started at: " + startTime);
        }

        /// <summary>
        /// Stops the watcher and saves the elapsed time to a list.
        /// </summary>
        public void StopWatcher()
        {
            // A stop with no start does nothing, so no zero entry is recorded and no callback
            // fires.
            if (!running) return;

            float elapsed = Time.time - startTime;
            running = false;
            elapsedTimes.Add(elapsed);

            SaveTimes();
            onStop?.Invoke(elapsed);
            // Clearing the callback means it fires at most once per start.
            onStop = null;

            Debug.Log($"Watcher stopped. Elapsed time: {elapsed:F3}s | Average: {GetAverageElapsedTime():F3}s");
        }

        /// <summary>
        /// Gets the current elapsed time of the watcher.
        /// </summary>
        public float GetElapsedTime()
        {
            // While stopped this reports 0, not the last interval; StopWatcher's result goes to
            // the callback instead.
            if (!running) return 0f;
            return Time.time - startTime;
        }
        
        public bool IsRunning => running;
        
        /// <summary>
        /// Gets the average of all saved elapsed times.
        /// </summary>
        public float GetAverageElapsedTime()
        {
            // Returns 0 for an empty list instead of dividing by zero. For example, 1.5 and 2.5
            // give 4.0 / 2 = 2.0.
            if (elapsedTimes.Count == 0) return 0f;
            float sum = 0f;
            foreach (var t in elapsedTimes)
                sum += t;
            return sum / elapsedTimes.Count;
        }
        
        private void SaveTimes()
        {
            try
            {
                // Each value is written with three decimals, and every save rewrites all stored
                // times.
                File.WriteAllLines(savePath, elapsedTimes.ConvertAll(t => t.ToString("F3")));
                Debug.Log("Watcher times saved. In the file: " + savePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to save watcher times: " + ex.Message);
            }
        }
        
        private void LoadTimes()
        {
            // With no file, the list stays as it was.
            if (!File.Exists(savePath)) return;

            try
            {
                string[] lines = File.ReadAllLines(savePath);
                // The list is cleared only after the read succeeds, and lines that don't parse are
                // skipped without error.
                elapsedTimes.Clear();
                foreach (var line in lines)
                {
                    if (float.TryParse(line, out float t))
                        elapsedTimes.Add(t);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to load watcher times: " + ex.Message);
            }
        }

        public void ClearTimes()
        {
            // Removes the times from memory and from disk, so the next load starts empty.
            elapsedTimes.Clear();

            if (File.Exists(savePath))
                File.Delete(savePath);

            Debug.Log("Watcher times cleared.");
        }
    }
}
