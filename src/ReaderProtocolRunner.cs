/*
 * Flattens a protocol's step tree into an ordered run plan in ExecutableSteps through abstract
 * factory methods that subclasses supply. Each pause becomes one user-interaction step. A kinetic
 * loop holding just one measurement is passed on whole as a single loop step. Any other kinetic
 * loop is unrolled once per pass, with wait steps and optional shake steps around its body. A
 * factory that reports failure stops the walk.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ExecutionEngine
{
  public abstract class ReaderProtocolRunner
  {
    /// <summary>
    /// These are timer numbers passed to the factories, and every kinetic-loop wait step uses
    /// KineticLoopTimer.
    /// </summary>
    protected const uint CommandStepTimer = 0;
    protected const uint KineticLoopTimer = 1;

    public bool LeavePlateInAfterExecution { get; protected set; }
    public LayoutData LayoutData { get; protected set; }
    public LinkedList<IExecutableStep> ExecutableSteps { get; } = new();
    public List<IExecutableStep> PlateInSteps { get; } = new();
    public List<IExecutableStep> PlateOutSteps { get; } = new();
    public Queue<IExecutableStep> ProtocolFinalizationCmds { get; } = new();

    public abstract bool InitializeExecution(Session session, bool leavePlateInAfterExecution, decimal trayZHeight = 0, bool useOpticalResponseCorrection = false, bool checkPlateInserted = false);

    protected abstract bool CreateExecutableStep(IProtocolStep domainStep, uint currentIteration = 0);

    protected abstract bool CreateExecutableLoopStep(IProtocolStep measurementStep, IProtocolStep kineticLoopStep = null, IEnumerable<IProtocolStep> dispenseSteps = null, IProtocolStep wellLoopStep = null);

    protected abstract IExecutableStep CreateExecutableUserInteractionStep(string message, bool timeExpired, bool timeExpiredOrUserAction, bool userAction, TimeSpan wait, bool addEntryToRunLog = true);

    protected abstract IExecutableStep CreateWaitStep(IProtocolStep loopStep, bool start, bool wait, uint timer, TimeSpan time);

    protected abstract IExecutableStep CreateBackGroundShakeStep(IProtocolStep loopStep, bool onOff);

    /// <summary>
    /// Only the four step collections are emptied, while LayoutData and LeavePlateInAfterExecution
    /// keep their values.
    /// </summary>
    protected void ClearCollections()
    {
      ExecutableSteps.Clear();
      PlateInSteps.Clear();
      PlateOutSteps.Clear();
      ProtocolFinalizationCmds.Clear();
    }

    protected bool InitProtocol(Protocol protocol)
    {
      return CreateSteps(protocol.Steps, 0);
    }

    /// <summary>
    /// Recurses into loop bodies with the pass index as currentIteration, while top-level steps get
    /// 0. On failure it returns false at once, and the steps already appended stay in
    /// ExecutableSteps.
    /// </summary>
    private bool CreateSteps(IEnumerable<IProtocolStep> steps, uint currentIteration)
    {
      foreach (var step in steps)
      {
        if (step is PauseStep pause)
        {
          // addEntryToRunLog is left out here, so it takes its default of true.
          ExecutableSteps.AddLast(CreateExecutableUserInteractionStep(pause.Message, pause.Mode == PauseMode.TimeExpired, pause.Mode == PauseMode.TimeExpiredOrUserAction, pause.Mode == PauseMode.UserAction, pause.Wait));
        }
        else if (step is KineticLoopStep loop && loop.Steps.Count == 1 && loop.Steps[0] is MeasurementStep)
        {
          // The loop is handed over whole and not unrolled, so its Count, Interval and shake flag
          // are not read here.
          if (!CreateExecutableLoopStep(loop.Steps[0], loop))
          {
            return false;
          }
        }
        else if (step is KineticLoopStep kineticLoop)
        {
          // If Count is 0, nothing is emitted. For example, Count 2 with BackgroundShake and one
          // child gives, per pass, start wait, child, shake on, closing wait and shake off, which
          // is 10 steps in all.
          for (uint i = 0; i < kineticLoop.Count; i++)
          {
            // The start step (start true, wait false) and the closing step (start false, wait
            // true) use the same timer and bracket the pass.
            ExecutableSteps.AddLast(CreateWaitStep(kineticLoop, true, false, KineticLoopTimer, kineticLoop.Interval));
            if (!CreateSteps(kineticLoop.Steps, i))
            {
              return false;
            }
            if (kineticLoop.BackgroundShake)
            {
              // Shaking is switched on only after the body and off again after the closing wait,
              // so it runs while the interval elapses.
              ExecutableSteps.AddLast(CreateBackGroundShakeStep(kineticLoop, true));
            }
            ExecutableSteps.AddLast(CreateWaitStep(kineticLoop, false, true, KineticLoopTimer, kineticLoop.Interval));
            if (kineticLoop.BackgroundShake)
            {
              ExecutableSteps.AddLast(CreateBackGroundShakeStep(kineticLoop, false));
            }
          }
        }
        else if (!CreateExecutableStep(step, currentIteration))
        {
          // This factory returns only success, not a step, so nothing is appended in this branch.
          return false;
        }
      }

      return true;
    }
  }
}
