// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    /// <summary>A failed assertion.</summary>
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    /// <summary>Assertions that throw AssertionException when they fail.</summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage != null ? "\n" + userMessage : string.Empty));
        }

        /// <summary>
        /// These checks always run here. Unity marks its Assert methods conditional on
        /// UNITY_ASSERTIONS, so without that symbol its calls are compiled out.
        /// </summary>
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? !o : value == null;
            if (!isNull) Fail("Value was not Null", message);
        }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? !o : value == null;
            if (isNull) Fail("Value was Null", message);
        }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, 1E-05f, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, tolerance, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(expected - actual) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }
    }
}

namespace UnityEngine.Playables
{
    /// <summary>Wrap modes of a playable director.</summary>
    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None
    }

    /// <summary>Plays a timeline (kept as set: there is no timeline here).</summary>
    public class PlayableDirector : Behaviour
    {
        public double time { get; set; }
        /// <summary>
        /// This is settable here and never derived; in Unity, duration is read-only and comes from
        /// the playable asset.
        /// </summary>
        public double duration { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Play and Pause do nothing here and time never advances, whereas Unity plays the assigned
        /// timeline.
        /// </summary>
        public void Play() { }
        public void Stop() { time = 0; }
        public void Pause() { }
        public void Evaluate() { }
    }
}
