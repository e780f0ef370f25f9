/*
 * Prepares a Multiskan FC run by turning a session's plate layout and protocol into queued
 * executable steps, with every concrete step built by the injected step creator.
 * InitializeExecution resets the inherited collections, builds layout data and hands it to the
 * creator. It then adds the init, plate-in and plate-out steps and the finalization queue, and
 * last calls the inherited InitProtocol. That base walk calls back into the overrides here, which
 * append what the creator returns to ExecutableSteps, so the creator has the layout before any
 * protocol step is made.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ExecutionEngine;

namespace Brimerel.MIP.Reader.MultiskanFC.ExecutionEngine
{
  public class ProtocolRunner : ReaderProtocolRunner
  {
    private IExecutableStepCreator _stepCreator;

    public ProtocolRunner(IExecutableStepCreator stepCreator)
    {
      _stepCreator = stepCreator;
    }

    public override bool InitializeExecution(Session session, bool leavePlateInAfterExecution, decimal trayZHeight = 0, bool useOpticalResponseCorrection = false, bool checkPlateInserted = false)
    {
      // The flag is stored first because the plate-out decision further down reads it back through
      // the property.
      LeavePlateInAfterExecution = leavePlateInAfterExecution;

      // Clear all
      ClearCollections();

      // Create Layout Data
      LayoutData = CreateLayoutData(session.PlateLayout);
      _stepCreator.SetLayout(LayoutData);

      // Create an Init command step and add it to the ExecutableSteps
      var incubatorInstalled = session.Instrument.IsIncubatorInstalled();
      var initStep = _stepCreator.CreateInitStep(CommandStepTimer, false, incubatorInstalled, true);
      ExecutableSteps.AddLast(initStep);

      // Create PlateIn and PlateOut steps
      var plateInStep = _stepCreator.CreatePlateInStep(CommandStepTimer, false);
      PlateInSteps.Add(plateInStep);

      var plateOutStep = _stepCreator.CreatePlateOutStep(CommandStepTimer);
      PlateOutSteps.Add(plateOutStep);

      // Add close incubator protocol step if needed
      if (incubatorInstalled)
      {
        // The queue runs in insertion order, so with an incubator installed and the plate not left
        // in, it holds close-incubator first and then the plate-out step.
        var closeIncubatorStep = _stepCreator.CreateProtocolFinalizationStep(CommandStepTimer, incubatorInstalled, false);
        ProtocolFinalizationCmds.Enqueue(closeIncubatorStep);
      }

      // add plate out steps, if requested.
      if (!LeavePlateInAfterExecution)
      {
        PlateOutSteps.ForEach(ProtocolFinalizationCmds.Enqueue);
      }

      // go through the protocol and create the executable steps
      return InitProtocol(session.Protocol);
    }

    /// <summary>
    /// Adds nothing and returns false when the creator yields null, so the base walk learns that no
    /// step was created for this domain step.
    /// </summary>
    protected override bool CreateExecutableStep(IProtocolStep domainStep, uint currentIteration = 0)
    {
      var execStep = _stepCreator.CreateExecutableStep(domainStep, CommandStepTimer, currentIteration);

      if (execStep != null)
      {
        ExecutableSteps.AddLast(execStep);
        return true;
      }

      return false;
    }

    protected override bool CreateExecutableLoopStep(IProtocolStep measurementStep, IProtocolStep kineticLoopStep = null, IEnumerable<IProtocolStep> dispenseSteps = null, IProtocolStep wellLoopStep = null)
    {
      // The creator takes wellLoopStep before dispenseSteps, the reverse of this method's
      // parameter order, so keep the arguments matched by name when editing.
      var execStep = _stepCreator.CreateExecutableLoopStep(measurementStep, CommandStepTimer, kineticLoopStep, wellLoopStep, dispenseSteps);

      if (execStep != null)
      {
        ExecutableSteps.AddLast(execStep);
        return true;
      }

      return false;
    }

    protected override IExecutableStep CreateExecutableUserInteractionStep(string message, bool timeExpired, bool timeExpiredOrUserAction, bool userAction, TimeSpan wait, bool addEntryToRunLog = true)
    {
      return _stepCreator.CreateExecutableUserInteractionStep(message, timeExpired, timeExpiredOrUserAction, userAction, wait, addEntryToRunLog);
    }

    protected override IExecutableStep CreateWaitStep(IProtocolStep loopStep, bool start, bool wait, uint timer, TimeSpan time)
    {
      return _stepCreator.CreateWaitStep(loopStep, start, wait, timer, time);
    }

    protected override IExecutableStep CreateBackGroundShakeStep(IProtocolStep loopStep, bool onOff)
    {
      return _stepCreator.CreateBackgroundShakeStep(loopStep, onOff, CommandStepTimer);
    }

    /// <summary>
    /// Builds the concrete PlateLayoutData and fills it from the session's layout before returning
    /// it as its base type.
    /// </summary>
    private LayoutData CreateLayoutData(PlateLayout layout)
    {
      LayoutData layoutData = new PlateLayoutData();

      layoutData.InitializeLayoutData(layout);

      return layoutData;
    }
  }
}
