/*
 * Polls on a timer and calls a callback once when a supervisor process is found gone. TryStart
 * reads the supervisor pid from command-line overrides. On each tick, Poll checks whether the
 * supervisor is alive; on the first failed check it stops the timer and calls the callback. Off
 * Windows, the check compares the parent pid read through libc; on Windows, it looks the process
 * up by id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObneFen.Cloud.Client.Bootstrap
{
   internal sealed class ClientSupervisorWatch : IDisposable
   {
      public const string SUPERVISOR_PID_ARG = "--supervisor-pid";

      private static readonly TimeSpan DEFAULT_INTERVAL = TimeSpan.FromSeconds(5);

      private readonly int          m_supervisorPid;
      private readonly Action       m_onGone;
      private readonly Timer        m_timer;
      /// <summary>
      /// 0 until the callback fires, then 1, swapped atomically so overlapping ticks call m_onGone
      /// at most once.
      /// </summary>
      private          int          m_fired;

      private ClientSupervisorWatch(int supervisorPid, Action onGone, TimeSpan interval)
      {
         m_supervisorPid = supervisorPid;
         m_onGone        = onGone;
         m_timer         = new Timer(Poll, null, interval, interval);
      }

      public static ClientSupervisorWatch? TryStart(IReadOnlyDictionary<string, string> cliOverrides, Action onSupervisorGone)
      {
         // A missing, non-numeric, zero or negative value such as "abc" or "-3" yields null and
         // starts no watch.
         if (!cliOverrides.TryGetValue(SUPERVISOR_PID_ARG, out var raw) ||
             !int.TryParse(raw, out var pid) ||
             pid <= 0)
            return null;

         return new ClientSupervisorWatch(pid, onSupervisorGone, DEFAULT_INTERVAL);
      }

      internal static ClientSupervisorWatch StartForTesting(int supervisorPid, Action onSupervisorGone, TimeSpan interval)
      {
         return new ClientSupervisorWatch(supervisorPid, onSupervisorGone, interval);
      }

      public static bool IsSupervisorAlive(int supervisorPid)
      {
         if (!OperatingSystem.IsWindows())
            return getppid() == supervisorPid;

         try
         {
            using var process = Process.GetProcessById(supervisorPid);
            return !process.HasExited;
         }
         catch (ArgumentException)
         {
            // GetProcessById throws this when no process has that id.
            return false;
         }
         catch (InvalidOperationException)
         {
            return false;
         }
      }

      public static int CurrentParentPid()
      {
         // -1 on Windows, where no parent pid is read.
         return OperatingSystem.IsWindows() ? -1 : getppid();
      }

      private void Poll(object? _)
      {
         if (IsSupervisorAlive(m_supervisorPid))
            return;

         if (Interlocked.Exchange(ref m_fired, 1) != 0)
            return;

         // Stops further ticks before the callback runs.
         m_timer.Change(Timeout.Infinite, Timeout.Infinite);
         m_onGone();
      }

      public void Dispose()
      {
         m_timer.Dispose();
      }

      public int SupervisorPid => m_supervisorPid;

      [DllImport("libc", EntryPoint = "getppid")]
      private static extern int getppid();
   }
}
