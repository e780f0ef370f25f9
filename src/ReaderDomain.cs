/*
 * Defines reader-specific protocol steps: a measurement marker, a kinetic loop with its own child
 * steps, repeat count, interval and shake flag, and a pause whose mode decides what ends it.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
  public class MeasurementStep : IProtocolStep
  {
  }

  public class KineticLoopStep : IProtocolStep
  {
    public List<IProtocolStep> Steps { get; } = new();
    public uint Count { get; set; }
    public TimeSpan Interval { get; set; }
    public bool BackgroundShake { get; set; }
  }

  public enum PauseMode
  {
    TimeExpired,
    TimeExpiredOrUserAction,
    UserAction
  }

  public class PauseStep : IProtocolStep
  {
    public string Message { get; set; }
    public PauseMode Mode { get; set; }
    public TimeSpan Wait { get; set; }
  }
}
