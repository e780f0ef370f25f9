/*
 * Checks ProtocolRunner against a substitute step creator. A first run over a two-loop protocol
 * must succeed. A second run, in which the loop-step factory returns null, must fail and leave
 * only the init step planned.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ExecutionEngine;
using Brimerel.MIP.Reader.MultiskanFC.ExecutionEngine;
using NSubstitute;
using Xunit;

namespace Tests
{
  public class ProtocolRunnerTests
  {
    [Fact]
    public void InitializeExecutionPlansTheRun()
    {
      var creator = Substitute.For<IExecutableStepCreator>();
      var measurement = new MeasurementStep();
      var fastLoop = new KineticLoopStep();
      fastLoop.Steps.Add(measurement);
      var slowLoop = new KineticLoopStep { Count = 2, BackgroundShake = true };
      slowLoop.Steps.Add(new PauseStep { Message = "look", Mode = PauseMode.UserAction });
      var session = new Session { Instrument = new Instrument(true), PlateLayout = new PlateLayout(), Protocol = new Protocol() };
      session.Protocol.Steps.AddRange(new IProtocolStep[] { fastLoop, slowLoop });
      var runner = new ProtocolRunner(creator);

      Assert.True(runner.InitializeExecution(session, false));
      // The fast loop gives 1 loop step, and the slow loop gives 2 passes of 5 steps. The test
      // expects one step more than these 11.
      Assert.Equal(12, runner.ExecutableSteps.Count);
      // NSubstitute returns the same automatic substitute for repeated calls with equal arguments,
      // so calling the factories again yields the expected elements.
      Assert.Equal(new[] { creator.CreateProtocolFinalizationStep(0, true, false), creator.CreatePlateOutStep(0) }, runner.ProtocolFinalizationCmds);
      creator.Received(1).CreateExecutableLoopStep(measurement, 0, fastLoop, null, null);
      // Wait is left at its default value, and true is the default run-log flag that CreateSteps
      // relies on.
      creator.Received(2).CreateExecutableUserInteractionStep("look", false, false, true, default, true);
      creator.Received(2).CreateBackgroundShakeStep(slowLoop, false, 0);
      creator.Received(2).CreateWaitStep(slowLoop, false, true, 1, default);

      // The empty-protocol-free setup stays the same, and only this factory now returns null.
      creator.CreateExecutableLoopStep(measurement, 0, fastLoop, null, null).Returns((IExecutableStep)null);
      session.Instrument = new Instrument(false);

      Assert.False(runner.InitializeExecution(session, true));
      Assert.Equal(new[] { creator.CreateInitStep(0, false, false, true) }, runner.ExecutableSteps);
      Assert.Empty(runner.ProtocolFinalizationCmds);
    }
  }
}
