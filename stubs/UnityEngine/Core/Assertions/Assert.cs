// Stand-in for the game engine (UnityEngine.Assertions): Assert, which throws AssertionException on a failed check.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        private readonly string m_UserMessage;

        public AssertionException(string message, string userMessage) : base(message)
        {
            m_UserMessage = userMessage;
        }

        public override string Message => m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage;
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage == null ? string.Empty : "\n" + userMessage));
        }

        /// <summary>
        /// None of these checks carry the engine's Conditional("UNITY_ASSERTIONS") mark, so in this
        /// stub they always run and calls to them are never compiled away.
        /// </summary>
        public static void IsTrue(bool condition) => IsTrue(condition, null);

        public static void IsTrue(bool condition, string message)
        {
            if (!condition) Fail("Assertion failure. Value was False\nExpected: True", message);
        }

        public static void IsFalse(bool condition) => IsFalse(condition, null);

        public static void IsFalse(bool condition, string message)
        {
            if (condition) Fail("Assertion failure. Value was True\nExpected: False", message);
        }

        public static void IsNull<T>(T value) where T : class => IsNull(value, null);

        public static void IsNull<T>(T value, string message) where T : class
        {
            var isNull = value is Object o ? o == null : value == null;
            if (!isNull) Fail("Assertion failure. Value was not Null\nExpected: Null", message);
        }

        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);

        public static void IsNotNull<T>(T value, string message) where T : class
        {
            var isNull = value is Object o ? o == null : value == null;
            if (isNull) Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message);
        }

        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);

        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Assertion failure. Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);

        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Assertion failure. Values are equal.\nExpected: " + expected + " != " + actual, message);
        }

        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, 0.00001f, null);
        public static void AreApproximatelyEqual(float expected, float actual, string message) => AreApproximatelyEqual(expected, actual, 0.00001f, message);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, tolerance, null);

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance) Fail("Assertion failure. Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>The analytics session of this run: a new id each time the program starts.</summary>
    public static class AnalyticsSessionInfo
    {
        private static readonly long s_SessionId = DateTime.UtcNow.Ticks & long.MaxValue;

        public static long sessionId => s_SessionId;
        /// <summary>
        /// sessionCount is always 1 and sessionFirstRun is always false in this stub, while the
        /// engine counts sessions across runs and marks the first one.
        /// </summary>
        public static long sessionCount => 1;
        public static long sessionElapsedTime => (long)(Time.realtimeSinceStartupAsDouble * 1000);
        public static bool sessionFirstRun => false;
        public static string customUserId { get; set; }
        public static string customDeviceId { get; set; }
    }
}
