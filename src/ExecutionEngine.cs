/*
 * Declares how executable steps are built: a creator interface with one factory method per kind of
 * step, most of them taking a timer number. It also declares layout data, which copies the well
 * names from a plate layout into a list.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.ExecutionEngine
{
  public interface IExecutableStep
  {
  }

  public interface IExecutableStepCreator
  {
    void SetLayout(LayoutData layoutData);
    IExecutableStep CreateInitStep(uint timer, bool quickInit, bool incubatorInstalled, bool homeTray);
    IExecutableStep CreatePlateInStep(uint timer, bool checkPlateInserted);
    IExecutableStep CreatePlateOutStep(uint timer);
    IExecutableStep CreateProtocolFinalizationStep(uint timer, bool incubatorInstalled, bool aborted);
    IExecutableStep CreateExecutableStep(IProtocolStep domainStep, uint timer, uint currentIteration);
    IExecutableStep CreateExecutableLoopStep(IProtocolStep measurementStep, uint timer, IProtocolStep kineticLoopStep, IProtocolStep wellLoopStep, IEnumerable<IProtocolStep> dispenseSteps);
    /// <summary>
    /// The three booleans mirror PauseMode, and the runner sets exactly one of them to true for
    /// each pause.
    /// </summary>
    IExecutableStep CreateExecutableUserInteractionStep(string message, bool timeExpired, bool timeExpiredOrUserAction, bool userAction, TimeSpan wait, bool addEntryToRunLog);
    IExecutableStep CreateWaitStep(IProtocolStep loopStep, bool start, bool wait, uint timer, TimeSpan time);
    IExecutableStep CreateBackgroundShakeStep(IProtocolStep loopStep, bool onOff, uint timer);
  }

  public abstract class LayoutData
  {
    /// <summary>
    /// The list starts empty and cannot be replaced, only changed in place.
    /// </summary>
    public List<string> Wells { get; } = new();

    public abstract void InitializeLayoutData(PlateLayout layout);
  }

  public class PlateLayoutData : LayoutData
  {
    public override void InitializeLayoutData(PlateLayout layout)
    {
      // AddRange appends and does not clear first, so a second call with the same layout lists
      // every well twice.
      Wells.AddRange(layout.Wells);
    }
  }
}
