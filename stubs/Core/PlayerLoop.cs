// Stand-in for the Unity engine: the frame loop the player and the tests drive.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        // Every exception a script method threw (logged to stderr and caught, as Unity does).
        public static List<Exception> Exceptions = new List<Exception>();

        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        internal static bool InFrame;
        static double s_fixedAccumulator;

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Console.Error.WriteLine(e.ToString());
        }

        // Destroys every object and clears scenes, resources, PlayerPrefs (in memory), Time,
        // Input, the listener's pause and volume, invokes and coroutines.
        public static void Reset()
        {
            InFrame = false;
            Lifecycle.DestroyAll();
            Coroutines.Clear();
            Invokes.Clear();
            SceneManager.ResetAll();
            Resources.ResetAll();
            PlayerPrefs.ResetMemory();
            Time.Reset();
            Input.Reset();
            AudioListener.pause = false;
            AudioListener.volume = 1f;
            Debug.unityLogger.logEnabled = true;
            QuitRequested = false;
            s_fixedAccumulator = 0;
            Exceptions.Clear();
        }

        // One frame of dt seconds (unscaled).
        public static void Frame(float dt)
        {
            InFrame = true;
            try
            {
                Time.s_deltaTime = dt * Time.timeScale;
                Time.s_unscaledDeltaTime = dt;
                Lifecycle.RunPendingStarts();

                s_fixedAccumulator += Time.s_deltaTime;
                while (Time.fixedDeltaTime > 0f && s_fixedAccumulator + 1e-7 >= Time.fixedDeltaTime)
                {
                    s_fixedAccumulator -= Time.fixedDeltaTime;
                    Time.s_inFixedStep = true;
                    try
                    {
                        Lifecycle.FixedUpdateAll();
                        Physics.Step();
                        Coroutines.ResumeWaiting(Coroutines.Wait.FixedUpdate);
                    }
                    finally
                    {
                        Time.s_inFixedStep = false;
                    }
                    Time.s_fixedTime += Time.fixedDeltaTime;
                    Lifecycle.RunPendingStarts();
                }

                Lifecycle.UpdateAll();
                SceneManager.StepAsync();
                Coroutines.ResumeFrame();
                Invokes.Process();
                Lifecycle.LateUpdateAll();
                Lifecycle.OnGUIAll();
                Lifecycle.ProcessDestroys();
                SceneManager.ProcessPendingLoads();
                Input.EndFrame();
            }
            finally
            {
                Time.s_time += Time.s_deltaTime;
                Time.s_frameCount++;
                InFrame = false;
            }
        }

        // Frames of dt seconds for the given game time.
        public static void Run(float seconds, float dt = 0.02f)
        {
            int frames = (int)Math.Round(seconds / dt);
            for (int i = 0; i < frames; i++) Frame(dt);
        }
    }
}
