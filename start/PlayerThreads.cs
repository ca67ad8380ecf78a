// The start's stand-in for the player's runtime where .NET here differs on threads: the player's
// runtime stops a thread by Thread.Abort, and logs an exception left unhandled on one of the
// program's threads and runs on; .NET refuses the one and ends the process on the other.
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using HarmonyLib;
using Debug = UnityEngine.Debug;

namespace Studio.Start
{
    public static class PlayerThreads
    {
        private static readonly ConditionalWeakTable<Thread, object> s_Aborted = new ConditionalWeakTable<Thread, object>();
        private static bool s_Installed;

        public static void Install()
        {
            if (s_Installed)
            {
                return;
            }
            s_Installed = true;
            System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(exception =>
            {
                Debug.LogException(exception);
                return true;
            });
            var harmony = new Harmony(typeof(PlayerThreads).FullName);
#pragma warning disable SYSLIB0006
            harmony.Patch(AccessTools.Method(typeof(Thread), nameof(Thread.Abort), System.Type.EmptyTypes), new HarmonyMethod(typeof(PlayerThreads), nameof(Abort)));
#pragma warning restore SYSLIB0006
            harmony.Patch(AccessTools.Method(typeof(UdpClient), nameof(UdpClient.Receive), new[] { typeof(IPEndPoint).MakeByRefType() }), new HarmonyMethod(typeof(PlayerThreads), nameof(Receive)));
        }

        private static bool Abort(Thread __instance)
        {
            s_Aborted.AddOrUpdate(__instance, null);
            return false;
        }

        /// <summary>An aborted thread stops where the program's threads wait, at a socket's receive: it runs no further.</summary>
        private static void Receive()
        {
            if (s_Aborted.TryGetValue(Thread.CurrentThread, out _))
            {
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
